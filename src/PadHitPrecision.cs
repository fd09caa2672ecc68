/*
 * Defines one hit rating: a satisfaction from 0 to 1, a threshold and a score. A pad counts as bad
 * or perfect when satisfaction is approximately 0 or 1.
 */
using UnityEngine;

[System.Serializable]
public class PadHitPrecision
{
    public string id;
    [HideInInspector] public string text;
    [Range(0, 1)] public float satisfaction;
    public float threshold;
    public int score;

    public bool IsBad { get { return Mathf.Approximately(satisfaction, 0); } }
    public bool IsPerfect { get { return Mathf.Approximately(satisfaction, 1); } }
}
