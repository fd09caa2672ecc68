/*
 * Downloads a kit's files and checks that they load as a bundle, reporting success or failure
 * through a callback.
 */
using System.Collections;
using System;
using UnityEngine;

public class KitDownloader : MonoBehaviour
{
	public static KitDownloader _instance;
	/// <summary>
	/// The first use creates a GameObject to host the instance.
	/// </summary>
	public static KitDownloader Instance { get { return _instance ?? (_instance = CreateInstance()); } }

	private static KitDownloader CreateInstance()
	{
		GameObject go = new GameObject("Kit Downloader");
		return go.AddComponent<KitDownloader>();
	}

	void Awake()
	{
		// Keeps the downloader, and any download still running, alive across scene changes.
		DontDestroyOnLoad(gameObject);
	}

	public void DownloadKit(Kit kit, Action<bool> completion = null)
	{
		StartCoroutine(DownloadKitRoutine(kit, completion));
	}

	private IEnumerator DownloadKitRoutine(Kit kit, Action<bool> completion)
	{
		yield return FilesManager.GetKitResources(kit);

		// Confirm Kit's download
		yield return kit.LoadAssetBundleAsync();

		//There is AssetBundle
		if(kit.AssetBundle != null)
		{
			if(completion != null) completion(true);
            yield break;
		}

		// Delete NOT Compatible Kit
		if(kit.IsDownloaded)
		{
			kit.DeletePersistentData();
		}

		if(completion != null) completion(false);
	}
}
