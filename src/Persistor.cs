using System.IO;
using UnityEngine;

/// <summary>
/// Keeps data across runs: a JSON file per key in the persistent data folder
/// </summary>
public static class Persistor
{
    static string PathFor(string key)
    {
        return Path.Combine(Application.persistentDataPath, key + ".json");
    }

    public static void Persist(string key, object data)
    {
        File.WriteAllText(PathFor(key), JsonUtility.ToJson(data));
    }

    /// <summary>
    /// The data kept for the key, or null when there is none
    /// </summary>
    public static T Restore<T>(string key) where T : class
    {
        string path = PathFor(key);

        if (!File.Exists(path))
            return null;

        return JsonUtility.FromJson<T>(File.ReadAllText(path));
    }

    public static void Delete(string key)
    {
        string path = PathFor(key);

        if (File.Exists(path))
            File.Delete(path);
    }
}
