/*
 * Serializable wrapper whose single error field holds an APIError, matching a JSON object with an
 * error key.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class WrapperAPIError
{
    public APIError error;
}
