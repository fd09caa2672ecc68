/*
 * A serializable record of a failed API call, holding its status code, code, name and message.
 */
using System;

[Serializable]
public class APIError
{
    public int statusCode;
    public string code;
    public string name;
    public string message;
}
