using UnityEngine;

/// <summary>
/// A system sound and the source that plays it.
/// </summary>
public class AudioLevel
{
    public AudioSource source;
    /// <summary>
    /// Only a label; nothing here ties it to the clip of source.
    /// </summary>
    public string name;
}
