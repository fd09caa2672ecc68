/*
 * Collects a request body's fields as ordered name and value strings, and copies them into a Unity
 * WWWForm on demand.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The fields of a request's body. Numbers are written in the invariant culture.
/// </summary>
public class APIRequestForm
{
    /// <summary>
    /// A list rather than a dictionary keeps fields in the order they were added and allows a name
    /// to appear more than once.
    /// </summary>
    readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

    public void AddField(string name, string value)
    {
        fields.Add(new KeyValuePair<string, string>(name, value));
    }

    public void AddField(string name, int value)
    {
        AddField(name, value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// For example, 1.5f is written "1.5" even where the current culture would write "1,5".
    /// </summary>
    public void AddField(string name, float value)
    {
        AddField(name, value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Each call builds a new WWWForm from the fields.
    /// </summary>
    public WWWForm ToWWWForm()
    {
        var form = new WWWForm();

        foreach (var field in fields)
            form.AddField(field.Key, field.Value);

        return form;
    }
}
