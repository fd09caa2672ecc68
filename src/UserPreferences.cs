using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Class adapted from Unity's PlayerPrefs (https://docs.unity3d.com/ScriptReference/PlayerPrefs.html)
public class UserPreferences : MonoBehaviour
{
    /// <summary>
    /// The one instance kept across scenes. The static accessors read it and fail before Awake
    /// runs; only DeleteAll checks for it.
    /// </summary>
    public static UserPreferences Instance;
	/// <summary>
	/// All preferences are stored as one blob under this key; renaming it leaves earlier saves
	/// unread.
	/// </summary>
	private const string DataPersistKey = "user_preferences";

	// Class used to pair a key and a preference (good for serialization)
	[Serializable]
	private class UserPreferencesItem<T>
	{
		public string key;
		public T value;
	}

	/// <summary>
	/// Non-generic subclasses give each list a concrete element type for serialization.
	/// </summary>
	[Serializable]
	private class UserPreferencesItemBool : UserPreferencesItem<bool>{}

	[Serializable]
	private class UserPreferencesItemInt : UserPreferencesItem<int>{}

	[Serializable]
	private class UserPreferencesItemFloat : UserPreferencesItem<float>{}

	[Serializable]
	private class UserPreferencesItemLong : UserPreferencesItem<long>{}

	[Serializable]
	private class UserPreferencesItemString : UserPreferencesItem<string>{}

	/// <summary>
	/// Each type has its own list, so one key can hold separate bool, int, float, long and string
	/// values.
	/// </summary>
	[Serializable]
	private class UserPreferencesData
	{
		// The lists for the preferences in the class. Key is the unique identifier for the preference
		// An existing entry with the same key is removed every time a new preference is set
		public List<UserPreferencesItemBool> booleans = new List<UserPreferencesItemBool>();
		public List<UserPreferencesItemInt> integers = new List<UserPreferencesItemInt>();
		public List<UserPreferencesItemFloat> floats = new List<UserPreferencesItemFloat>();
		public List<UserPreferencesItemLong> longs = new List<UserPreferencesItemLong>();
		public List<UserPreferencesItemString> strings = new List<UserPreferencesItemString>();
	}
	
	// Loal data stored in memory
	private UserPreferencesData data = new UserPreferencesData();


	void Awake()
	{
		// A copy made by reloading a scene destroys itself, so the first instance survives.
		if(Instance != null)
		{
			Destroy(gameObject);
			return;
		}

		Instance = this;
		DontDestroyOnLoad(gameObject);
		// Restore writes through Instance, so Instance must be set first.
		Restore();
	}
	
	#region Properties

    /// <summary>
    /// Sets a local key with the specified value
    /// </summary>
    public static void SetBool(string key, bool value)
    {
		// Remove-then-add keeps at most one entry per key. Changes stay in memory until Save,
		// focus loss or quit.
		Instance.data.booleans.RemoveAll(x => x.key == key);
		Instance.data.booleans.Add(new UserPreferencesItemBool() { key = key, value = value });
    }

    /// <summary>
    /// Sets a local key with the specified value
    /// </summary>
    public static void SetInt(string key, int value)
    {
		Instance.data.integers.RemoveAll(x => x.key == key);
		Instance.data.integers.Add(new UserPreferencesItemInt() { key = key, value = value });
    }

    /// <summary>
    /// Sets a local key with the specified value
    /// </summary>
    public static void SetFloat(string key, float value)
    {
		Instance.data.floats.RemoveAll(x => x.key == key);
		Instance.data.floats.Add(new UserPreferencesItemFloat() { key = key, value = value });
    }

    /// <summary>
    /// Sets a local key with the specified value
    /// </summary>
    public static void SetLong(string key, long value)
    {
		Instance.data.longs.RemoveAll(x => x.key == key);
		Instance.data.longs.Add(new UserPreferencesItemLong() { key = key, value = value });
    }
    
    /// <summary>
    /// Sets a local key with the specified value
    /// </summary>
    public static void SetString(string key, string value)
    {
		Instance.data.strings.RemoveAll(x => x.key == key);
		Instance.data.strings.Add(new UserPreferencesItemString() { key = key, value = value });
    }

    /// <summary>
    /// Returns the local value. If not found, it will return the defaultValue
    /// </summary>
    public static bool GetBool(string key, bool defaultValue = false)
    {
		// FirstOrDefault gives null for a missing key, so the default is returned only when
		// nothing is stored.
		var res = Instance.data.booleans.FirstOrDefault(x => x.key == key);
        return res != null ? res.value : defaultValue;
    }

    /// <summary>
    /// Returns the local value. If not found, it will return the defaultValue
    /// </summary>
    public static int GetInt(string key, int defaultValue = 0)
    {
		var res = Instance.data.integers.FirstOrDefault(x => x.key == key);
        return res != null ? res.value : defaultValue;
    }

    /// <summary>
    /// Returns the local value. If not found, it will return the defaultValue
    /// </summary>
    public static float GetFloat(string key, float defaultValue = 0)
    {
		var res = Instance.data.floats.FirstOrDefault(x => x.key == key);
        return res != null ? res.value : defaultValue;
    }

    /// <summary>
    /// Returns the local value. If not found, it will return the defaultValue
    /// </summary>
    public static long GetLong(string key, long defaultValue = 0)
    {
		var res = Instance.data.longs.FirstOrDefault(x => x.key == key);
        return res != null ? res.value : defaultValue;
    }
    
    /// <summary>
    /// Returns the local value. If not found, it will return the defaultValue
    /// </summary>
    public static string GetString(string key, string defaultValue = null)
    {
		// A stored null string cannot be told apart from a missing key.
		var res = Instance.data.strings.FirstOrDefault(x => x.key == key);
        return res != null ? res.value : defaultValue;
    }

    /// <summary>
    /// Checks if the key exists in the local Bool collection
    /// </summary>
	public static bool ContainsBool(string key)
    {
		return Instance.data.booleans.Any(x => x.key == key);
    }

    /// <summary>
    /// Checks if the key exists in the local Int collection
    /// </summary>
    public static bool ContainsInt(string key)
    {
		return Instance.data.integers.Any(x => x.key == key);
    }

    /// <summary>
    /// Checks if the key exists in the local Float collection
    /// </summary>
    public static bool ContainsFloat(string key)
    {
		return Instance.data.floats.Any(x => x.key == key);
    }

    /// <summary>
    /// Checks if the key exists in the local Long collection
    /// </summary>
    public static bool ContainsLong(string key)
    {
		return Instance.data.longs.Any(x => x.key == key);
    }
    
    /// <summary>
    /// Checks if the key exists in the local String collection
    /// </summary>
    public static bool ContainsString(string key)
    {
		return Instance.data.strings.Any(x => x.key == key);
    }

    /// <summary>
    /// Resets the user preferences
    /// </summary>
    public static void DeleteAll()
    {
        // Works without an instance and still deletes the saved copy.
        if(Instance != null)
        {
    		Instance.data.booleans.Clear();
    		Instance.data.integers.Clear();
    		Instance.data.floats.Clear();
    		Instance.data.longs.Clear();
    		Instance.data.strings.Clear();
        }

        // The saved copy goes at once, unlike the Set and Delete methods, which wait for the next
        // persist.
        Persistor.Delete(DataPersistKey);
    }

    /// <summary>
    /// Deletes a key from the collections, if found
    /// </summary>
    public static void DeleteBool(string key)
    {
		// Removes from memory only; the saved copy keeps the key until the next persist.
		Instance.data.booleans.RemoveAll(x => x.key == key);
    }

    /// <summary>
    /// Deletes a key from the collections, if found
    /// </summary>
    public static void DeleteInt(string key)
    {
		Instance.data.integers.RemoveAll(x => x.key == key);
    }

    /// <summary>
    /// Deletes a key from the collections, if found
    /// </summary>
    public static void DeleteFloat(string key)
    {
		Instance.data.floats.RemoveAll(x => x.key == key);
    }

    /// <summary>
    /// Deletes a key from the collections, if found
    /// </summary>
    public static void DeleteLong(string key)
    {
		Instance.data.longs.RemoveAll(x => x.key == key);
    }
    
    /// <summary>
    /// Deletes a key from the collections, if found
    /// </summary>
    public static void DeleteString(string key)
    {
		Instance.data.strings.RemoveAll(x => x.key == key);
    }

    #endregion

    #region Other Methods

    /// <summary>
    /// Restores the preferences
    /// </summary>
    private static void Restore()
    {
		// Nothing saved under the key falls back to empty preferences.
		Instance.data = Persistor.Restore<UserPreferencesData>(DataPersistKey) ?? new UserPreferencesData();
    }
    
    /// <summary>
    /// Persists all current user preferences
    /// </summary>
    public static void Save()
    {
    	Instance.PersistData();
    }

    /// <summary>
    /// Persist the local data to disk
    /// </summary>
    private void PersistData()
    {
        Persistor.Persist(DataPersistKey, Instance.data);
    }

    /// <summary>
    /// Save data when application loses focus
    /// </summary>
    private void OnApplicationFocus(bool isFocused)
    {
		// Saves only when focus is lost, not when it returns.
		if(isFocused)
			return;

		PersistData();
	}

    /// <summary>
    /// Save data when application exits
    /// </summary>
    private void OnApplicationQuit()
    {
    	PersistData();
    }
    #endregion
}
