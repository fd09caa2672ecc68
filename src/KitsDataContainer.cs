/*
 * Keeps the kit list and a timestamp in one persistent KitsDataContainer, stored with SaveGameFree
 * under PathIdentifier, encoded with EncodePassword. The first instance loads in Start and
 * survives scene loads, and later ones destroy themselves. ProcessKit merges one downloaded kit
 * into the list, and SearchKitIndexById finds kits by Id. Changes stay in memory until Save is
 * called.
 */
using System.Collections.Generic;
using System.Text;
using BayatGames.SaveGameFree;
using BayatGames.SaveGameFree.Encoders;
using BayatGames.SaveGameFree.Serializers;
using UnityEngine;

/// <summary>
/// Serialized payload. A fresh instance is the default when nothing has been saved yet.
/// </summary>
[System.Serializable]
public class KitsData
{
    [SerializeField]
    public long Timestamp;

    [SerializeField]
    public List<Kit> Kits = new List<Kit>();
}

public class KitsDataContainer : MonoBehaviour
{
	public static KitsDataContainer Instance;

	public string PathIdentifier;
	public string EncodePassword;
	public SaveGamePath SavePath;

    public KitsData Data;

    public ISaveGameSerializer Serializer = SaveGame.Serializer;
	public ISaveGameEncoder Encoder = SaveGame.Encoder;
	public Encoding Encoding = SaveGame.DefaultEncoding;

    /// <summary>
    /// Instance is set in Start, not Awake, so other scripts cannot use it during their own Awake.
    /// </summary>
    public void Start() {
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        Load();
    }

    public void ProcessKit(Kit kit, bool firstDownload) {
        // On a first download, kits are appended without a duplicate check and kits marked for
        // deletion are skipped. Otherwise a kit whose Id is found is removed when marked for
        // deletion, or else replaced in place. A kit whose Id is not found is appended.
        if (firstDownload) {
            // New kit received
            if (kit.ShouldDelete) {
                return;
            }

            Data.Kits.Add(kit);
        }
        else {
            int index = SearchKitIndexById(kit.Id);

            if (kit.ShouldDelete && index != -1) {
                // Delete kit
                Data.Kits.RemoveAt(index);
            }
            else {
                if (index == -1) {
                    // Save new kit
                    Data.Kits.Add(kit);
                }
                else {
                    // Replace kit
                    Data.Kits[index] = kit;
                }
            }
        }
    }

    public int SearchKitIndexById(int kitId) {
        for (int i=0; i<Data.Kits.Count; i++) {
            if (Data.Kits[i].Id == kitId) {
                return i;
            }
        }

        // -1 means no kit has that Id. If Ids repeat, the first match wins.
        return -1;
    }

    [ContextMenu("Clear Data")]
    public void ClearData() {
        Data.Kits.Clear();
        Data.Timestamp = 0;
    }

    [ContextMenu( "Save Data" )]
	public void Save()
	{
		SaveGame.Save( 
			PathIdentifier, 
			Data, 
			true, 
			EncodePassword, 
			Serializer, 
			Encoder, 
			Encoding, 
			SavePath 
		);
	}

	[ContextMenu( "Load Data" )]
	public void Load()
	{
		Data = SaveGame.Load( 
			PathIdentifier, 
			new KitsData(), 
			true, 
			EncodePassword, 
			Serializer, 
			Encoder, 
			Encoding, 
			SavePath 
		);
	}
}
