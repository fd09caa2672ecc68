/*
 * Holds one music kit: its catalog data, its per-player progress and the asset bundle with its
 * level and music. The constructor copies a KitData record. Progress values (king, new flag, best
 * ratio, high score, local purchase) are read and written straight through UserPreferences under
 * keys that start with "kit_" plus Id, so kits sharing an Id share them. IsStoredInStreamingAssets
 * chooses between a bundle shipped with the app and one downloaded to persistent data.
 * LoadLevelData loads the bundle, gives each tile a time, sorts and filters the tiles for the
 * current difficulty, may add coins, then times and sorts them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class Kit
{
	public Color ColorBackground;
	public Color ColorKitName;

	public int Id;
	public string Name;
	public string AuthorName;
	public string MusicTitle;

	public int Price;

    public readonly bool Locked;


    public float Points;
    public int MaxScore;


    public int Difficult;

    public bool ShouldDelete;

    public float BPM;
	public float BPMMetronome;

    public int Coins;


	public bool IsPurchasedRemote;
	public int Order;
	public bool IsPremium;
	public bool IsDeleted;

	public float Speed;

	public bool IsStoredInStreamingAssets;

	public Kit()
	{
	}

	public Kit(KitData data)
	{
		string[] colors = data.colorBackground.Split(';');
		// colorBackground must be "r;g;b" with 0–255 parts, e.g. "255;128;0" gives (1, 0.502, 0,
		// 1); fewer than three parts or a non-number throws. float.Parse uses the current culture.
		ColorBackground = new Color(float.Parse(colors[0]) / 255f, float.Parse(colors[1]) / 255f, float.Parse(colors[2]) / 255f, 1f);
		
		Id = data.id;
		Name = data.name;
		AuthorName = data.authorName;
		MusicTitle = data.musicTitle;
		Price = data.price;
		MaxScore = data.maxScore;
		Difficult = data.difficult;
		// Points always starts at 0 here; nothing in this class raises it.
		Points = 0;

		// ShouldDelete and IsDeleted both take data.isDeleted.
		ShouldDelete = data.isDeleted;

		Coins = data.coins;

		BPM = data.bpm;
		BPMMetronome = data.bpmMetronome;

		Order = data.order;
		IsPremium = data.isPremium;
		IsDeleted = data.isDeleted;

		Speed = data.speed;
	}

	#region King

	/// <summary>
	/// For Id 7 this gives "kit_7_", so the king keys read "kit_7_has_king", "kit_7_king_name" and
	/// so on.
	/// </summary>
	private string storageKeyPrefix { get { return "kit_" + Id + "_"; } }

	public bool HasKing
	{
		// The flag is stored as an int, 1 or 0; a missing key reads as no king.
		get { return UserPreferences.GetInt(storageKeyPrefix + "has_king", 0) != 0; }
		set { UserPreferences.SetInt(storageKeyPrefix + "has_king", value ? 1 : 0); }
	}

	public string KingName
	{
		get { return UserPreferences.GetString(storageKeyPrefix + "king_name", null); }
		set { UserPreferences.SetString(storageKeyPrefix + "king_name", value); }
	}

	public int KingScore
	{
		get { return UserPreferences.GetInt(storageKeyPrefix + "king_score", 0); }
		set { UserPreferences.SetInt(storageKeyPrefix + "king_score", value); }
	}
	
	public string KingImageUrl
	{
		get { return UserPreferences.GetString(storageKeyPrefix + "king_image_url", null); }
		set { UserPreferences.SetString(storageKeyPrefix + "king_image_url", value); }
	}
	#endregion

	#region New

	private string isNewKey { get { return "kit_" + Id + "_isnew"; } }

	public bool IsNew
	{
		get { return UserPreferences.GetInt(isNewKey, 0) != 0; }
		set { UserPreferences.SetInt(isNewKey, value ? 1 : 0); }
	}

	#endregion

	#region Achievements

	/// <summary>
	/// Despite the "_hits" key, this holds the best perfect ratio that Stars treats as 0–1.
	/// </summary>
	private string BestPerfectRatioKey { get { return "kit_" + Id + "_hits"; } }

	public float BestPerfectRatio
	{
		get { return UserPreferences.GetFloat(BestPerfectRatioKey, 0); }
		set { UserPreferences.SetFloat(BestPerfectRatioKey, value); }
	}
	private string HighestScoreKey { get { return "kit_" + Id + "_record"; } }

	public int HighestScore
	{
		get { return UserPreferences.GetInt(HighestScoreKey, 0); }
		set { UserPreferences.SetInt(HighestScoreKey, value); }
	}
		
	#endregion

	#region Locked Status

	private string IsPurchasedLocalKey { get { return "kit_" + Id + "_purchased"; } }

	public bool IsPurchasedLocal
	{
		get { return UserPreferences.GetInt(IsPurchasedLocalKey, 0) != 0; }
		set { UserPreferences.SetInt(IsPurchasedLocalKey, value ? 1 : 0); }
	}
	
	/// <summary>
	/// A kit is open when its price is 0, or it was bought on the server or on this device. KitCard
	/// also opens it for subscribers.
	/// </summary>
	public bool IsLocked { get { return !Free && !IsPurchasedRemote && !IsPurchasedLocal; } }

	#endregion

	#region Score

	public int Stars
	{
		// Maps the ratio 0–1 onto 0–5 stars; Lerp clamps, so a ratio above 1 still gives 5.
		// Example: 0.62 gives 3.1, which rounds to 3.
		get { return Mathf.RoundToInt(Mathf.Lerp(0, 5, BestPerfectRatio)); }
	}

	#endregion

	#region Files Related

	public bool IsDownloaded
	{
		get
		{
			// Kits shipped in streaming assets count as downloaded without a file check.
			if(IsStoredInStreamingAssets)
				return true;

			return System.IO.File.Exists(AssetBundlePath);
		}
	}

	public string DataPath
	{
		get
		{
			if(IsStoredInStreamingAssets)
			{
				return Application.streamingAssetsPath + "/Kits";
			}
			else
			{
				return Application.persistentDataPath + "/Kits";
			}
		}
	}

	public string AssetBundlePath
	{
		get
		{
			if(IsStoredInStreamingAssets)
			{
				// Every platform other than Android uses the "ios" bundle.
				string kitPlatformName = (Application.platform == RuntimePlatform.Android) ? "android" : "ios";
				// Example: Name "Rock" on Android gives streamingAssetsPath +
				// "/Kits/Rock/android.kit"; a downloaded kit with Id 7 gives persistentDataPath +
				// "/Kits/7.kit".
				return DataPath + "/" + Name + "/" + kitPlatformName + ".kit";
			}
			else
			{
				return DataPath + "/" + Id + ".kit";
			}
		}
	}

	public string AssetBundleName
	{
		get
		{
            // Matches the file name in AssetBundlePath for downloaded kits, e.g. "7.kit".
            // LoadAssetBundleFromCache compares it against names of bundles already in memory.
            return ((IsStoredInStreamingAssets) ? Name : Id.ToString()) + ".kit";
		}
	}

	private AssetBundle assetBundle;
	public AssetBundle AssetBundle { get { return assetBundle; } }

	#endregion

	public bool Free
	{
		get { return Price == 0; }
	}

	#region King Methods

	/// <summary>
	/// Writes all four king preferences; RemoveKing writes their empty values back.
	/// </summary>
	public void SetKing(string name, string imageUrl, int score)
	{
		HasKing = true;
		KingName = name;
		KingImageUrl = imageUrl;
		KingScore = score;
	}

	public void RemoveKing()
	{
		HasKing = false;
		KingName = null;
		KingImageUrl = null;
		KingScore = 0;
	}

	#endregion

	#region Asset Bundle Load and Unload

	private AssetBundle LoadAssetBundleFromCache()
	{
		string bundleName = AssetBundleName;

		// Returns null when no loaded bundle has this name.
		return AssetBundle.GetAllLoadedAssetBundles().FirstOrDefault(bundle => bundle.name == bundleName);
	}
	
	public void LoadAssetBundle()
	{
		// A bundle already in memory is reused rather than loaded again from file. When the kit is
		// not downloaded, assetBundle stays null.
		assetBundle = LoadAssetBundleFromCache();
		if(!IsDownloaded || assetBundle != null)
			return;

		// LoadFromFile gives null when the file cannot be read as a bundle; callers check
		// AssetBundle for that.
		assetBundle = AssetBundle.LoadFromFile(AssetBundlePath);
	}

	public IEnumerator LoadAssetBundleAsync()
	{
		assetBundle = LoadAssetBundleFromCache();
		if(!IsDownloaded || assetBundle != null)
			yield break;

		AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(AssetBundlePath);
		yield return request;

		// Same order as LoadAssetBundle, but the file is read without blocking the frame.
		assetBundle = request.assetBundle;
	}

	public static Kit LoadFromStreamingAssets(string kitName)
	{
		// A throwaway Kit with only Name and the flag set is enough to work out the bundle path.
		Kit kit = new Kit();
		kit.Name = kitName;
		kit.IsStoredInStreamingAssets = true;

		// Load kit's info
		kit.LoadAssetBundle();
		TextAsset json = kit.assetBundle.LoadAsset("json") as TextAsset;
		KitData kitData = JsonUtility.FromJson<KitData>(json.text);
		// The kit's name is taken from the folder name, not from the JSON.
		kitData.name = kitName;
		Kit loadedKit = new Kit(kitData);
		loadedKit.IsStoredInStreamingAssets = true;

		// Unload(false) frees the bundle but keeps the TextAsset already read. The returned kit
		// has no bundle loaded.
		kit.UnloadAssetBundle();

		return loadedKit;
	}

	#endregion

	#region Music

	public delegate void LoadMusicDone(AudioClip audioClip);
	public delegate void LoadMusicUpdate(float progress);

	public enum MusicLayer
	{
		Back,
		Front
	}

	/// <summary>
	/// Loads the bundle if needed, then the AudioClip named "back" or "front". When onUpdate is
	/// given it gets the request progress once per frame until the load ends. onDone gets null if
	/// the asset is not an AudioClip.
	/// </summary>
	public IEnumerator LoadMusicAsync(MusicLayer layer, LoadMusicDone onDone, LoadMusicUpdate onUpdate = null)
	{
		yield return LoadAssetBundleAsync();

		string name = (layer == MusicLayer.Back) ? "back" : "front";
		var request = this.assetBundle.LoadAssetAsync<AudioClip>(name);

		if(onUpdate != null)
		{
			while(!request.isDone)
			{
				onUpdate(request.progress);
				yield return null;
			}
		}

		yield return request;

		onDone(request.asset as AudioClip);
	}

	#endregion

	#region Levels

	public void UnloadAssetBundle()
	{
		if(assetBundle != null)
		{
			// Unload(false) keeps assets already taken from the bundle, such as loaded AudioClips.
			assetBundle.Unload(false);
		}

		assetBundle = null;
	}

	/// <summary>
	/// Reads the same "json" asset that LoadFromStreamingAssets reads as KitData, this time as
	/// LevelData. Throws if the bundle cannot be loaded.
	/// </summary>
	public LevelData LoadLevelData(bool autoGenerateCoins = true)
	{
		LoadAssetBundle();
		TextAsset textAsset = this.assetBundle.LoadAsset<TextAsset>("json");

		LevelData levelData = JsonUtility.FromJson<LevelData>(textAsset.text);
		// Times must exist and be sorted before filtering, because the filter works on gaps
		// between neighbouring tiles.
		levelData.tiles.ForEach(x => x.CalculateTime(BPM));
		levelData.tiles = levelData.tiles.OrderBy(x => x.time).ToList();
		levelData.tiles = FilterTilesByDifficulty(levelData.tiles);

		// Generate coins
		if(autoGenerateCoins && !IAPManager.Instance.IsSubscribed)
		{
            GenerateCoins(levelData.tiles);
		}
		// New coin tiles have only a beat, so their time is computed here and the sort puts them
		// among the notes.
		levelData.tiles.ForEach(x => x.CalculateTime(BPM));
		levelData.tiles = levelData.tiles.OrderBy(x => x.time).ToList();
		return levelData;
	}

	/// <summary>
	/// Reads the difficulty from MainManager and sets Speed as a side effect. Easy keeps only tiles
	/// on a whole beat (position 0). Normal drops tiles closer than three eighths of a metronome
	/// beat, e.g. 60/120/8*3 = 0.1875 s at BPMMetronome 120. Hard and Undefined keep every tile.
	/// </summary>
	public List<TileData> FilterTilesByDifficulty(List<TileData> tiles)
	{
		float speed = 1f;
		float minimumDelay = 0f;

		// copy is the same list as tiles, not a copy, so removals change the caller's list. Easy
		// makes a new list with Where.
		List<TileData> copy = tiles;
		List<TileData> remove = new List<TileData>();
		List<float> timeDistance = new List<float>();

		switch(MainManager.Instance.Difficulty)
		{
			case GameDifficulty.Easy:
				speed = 0.6f;
				tiles = tiles.Where(x => x.position == 0).ToList();
				copy = tiles;
				minimumDelay = 0.0001f;
				break;
			case GameDifficulty.Normal:
				speed = 0.8f;
				minimumDelay = (60f / BPMMetronome / 8f) * 3;
				break;
			case GameDifficulty.Hard:
			case GameDifficulty.Undefined:
				break;
		}

		// timeDistance[i] is the gap in seconds from tile i-1 to tile i; tile 0 gets 0.
		timeDistance.Add(0);
		for(int i = 1; i < tiles.Count; i++)
		{
			timeDistance.Add(tiles[i].time - tiles[i - 1].time);
		}

		// A gap below the minimum is added to the next gap and set to 0, so a dense run keeps only
		// the tiles that land at least minimumDelay after the last kept tile. Example with minimum
		// 0.1875 and gaps [0, 0.1, 0.1, 0.3]: gap 1 moves on, gap 2 becomes 0.2 and stays. Three
		// passes are run.
		for(int i = 0; i < 3; i++)
		{
			for(int j = 1; j < tiles.Count - 1; j++)
			{
				if(timeDistance[j] < minimumDelay)
				{
					timeDistance[j + 1] += timeDistance[j];
					timeDistance[j] = 0;
				}
			}
		}

		// Tile 0 is never removed. With minimumDelay 0, sorted times give no gap below 0, so
		// nothing is removed.
		for(int i = 1; i < tiles.Count; i++)
		{
			if(timeDistance[i] < minimumDelay)
			{
				remove.Add(copy[i]);
			}
		}

		foreach(var item in remove)
		{
			// Remove finds by reference, since TileData does not override equality.
			copy.Remove(item);
		}

		Speed = speed;

		return copy;
	}

	/// <summary>
	/// Tries to add Coins coin tiles at position 0. data.First() throws on an empty tile list.
	/// </summary>
	private void GenerateCoins(List<TileData> data)
	{
		int coins = Coins;

		int minBeat = data.First().beat;
		int maxBeat = data.Last().beat;

		List<TileData> newTiles = new List<TileData>();
		// Find best position to create tile
		int retry = 10;

		for(int i = 0; i < coins; i++)
		{
			TileData tile = null;
			// One beat per coin, always even. Example: minBeat 1, maxBeat 40 gives Lerp(0, 20, r)
			// truncated and doubled, so 0 to 40.
			int beat = ((int)Mathf.Lerp(minBeat / 2, maxBeat / 2, UnityEngine.Random.value)) * 2;

			// Only the column changes between retries. After 10 failures that coin is skipped, so
			// fewer than Coins may be added.
			for(int j = 0; tile == null && j < retry; j++)
			{
				// Valid position
				int position = 0;
				// The int overload excludes 3, so the column is 0, 1 or 2.
				int column = UnityEngine.Random.Range(0, 3);

				if(FindTileData(data, beat, column, position) == null && CanPlaceCoinAt(data, newTiles, beat, position))
				{
					// Generate tile
					tile = new TileData
					{
						isCoin = true,
						position = position,
						column = column,
						beat = beat
					};

					newTiles.Add(tile);
				}
			}
		}

		// Coins are added after the loop, so FindTileData only checks the original tiles; clashes
		// between new coins are caught by CanPlaceCoinAt.
		data.AddRange(newTiles);
	}

	/// <summary>
	/// Ignores column. Returns false if a coin already sits at this beat and position, and true
	/// only when at most one original tile is there.
	/// </summary>
	public bool CanPlaceCoinAt(List<TileData> tiles, List<TileData> coins, int beat, int pos)
	{
		// Check if there is already a coin here!
		int coinsInTile = coins.Count(x => x.beat == beat && x.position == pos);
		if(coinsInTile > 0)
			return false;

		int tilesInTile = tiles.Count(x => x.beat == beat && x.position == pos);

		return tilesInTile <= 1;
	}

	public TileData FindTileData(List<TileData> data, int beat, int column, int position)
	{
		return data.Find(x => x.beat == beat && x.column == column && x.position == position);
	}
	#endregion

	public void DeletePersistentData()
	{
		// Deletes only the bundle file at AssetBundlePath, so IsDownloaded turns false for a
		// downloaded kit.
		if(System.IO.File.Exists(AssetBundlePath))
		{
			System.IO.File.Delete(AssetBundlePath);
		}
	}
}
