/*
 * Tracks purchased kits in one persistent PurchasesDataContainer stored with SaveGameFree. The
 * first instance loads in Start and survives scene loads. When APIBase has an app token, it asks
 * API.GetPurchasesList for purchases since the stored timestamp, adds each returned kitId and
 * saves the new timestamp. Ids are string keys, so HasPurchasedKit is a dictionary lookup.
 */
using System.Collections.Generic;
using System.Text;
using BayatGames.SaveGameFree;
using BayatGames.SaveGameFree.Encoders;
using BayatGames.SaveGameFree.Serializers;
using UnityEngine;

[System.Serializable]
public class PurchasesData {
    [SerializeField]
    public Dictionary<string, int> KitsPurchased = new Dictionary<string, int>();

    /// <summary>
    /// Server timestamp of the last sync, kept as a string. It starts as "0" and is sent as it is
    /// with the next request.
    /// </summary>
    [SerializeField]
    public string Timestamp = "0";
}

[System.Serializable]
public class PurchaseListData {
    public List<PurchaseListItemData> result;
    public long timestamp;
}

[System.Serializable]
public class PurchaseListItemData {
    public int kitId;
    public string id;
}

public class PurchasesDataContainer : MonoBehaviour
{
	public static PurchasesDataContainer Instance;

	public string PathIdentifier;
	public string EncodePassword;
	public SaveGamePath SavePath;

    [HideInInspector]
    public PurchasesData Data;

    public ISaveGameSerializer Serializer = SaveGame.Serializer;
	public ISaveGameEncoder Encoder = SaveGame.Encoder;
	public Encoding Encoding = SaveGame.DefaultEncoding;

    public void Start() {
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        Load();
    }

    public void AddPurchase(int kitId) {
        // Adding an id that is already present does nothing.
        string key = kitId + string.Empty;
        
        if (Data.KitsPurchased.ContainsKey(key))
            return;

        Data.KitsPurchased.Add(key, kitId);
    }

    public bool HasPurchasedKit(int kitId) {
        return Data.KitsPurchased.ContainsKey(kitId + string.Empty);
    }

    [ContextMenu("Clear Data")]
    public void ClearData() {
        Data.KitsPurchased.Clear();
        Data.Timestamp = "0";

        // Unlike AddPurchase, clearing writes to storage at once.
        Save();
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
			new PurchasesData(), 
			true, 
			EncodePassword, 
			Serializer, 
			Encoder, 
			Encoding, 
			SavePath 
		);

        if (APIBase.getAppToken() != null) {
            UpdateLocalPurchases();
        }
    }

    /// <summary>
    /// Returns the coroutine so callers can yield on it. The last argument is null, so no failure
    /// handler is supplied.
    /// </summary>
    public Coroutine UpdateLocalPurchases() {
        return StartCoroutine(API.GetPurchasesList(
            Data.Timestamp, 
            (PurchaseListData data) => {
                if (data.result != null) {
                    foreach (var item in data.result) {
                        AddPurchase(item.kitId);
                    }
                }

                Data.Timestamp = data.timestamp + string.Empty;
                Save();
            },
            null
        ));
    }
}
