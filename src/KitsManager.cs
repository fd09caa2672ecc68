/*
 * Keeps the local kit store in step with the server. RefreshKits asks for kits changed since the
 * saved timestamp, merges them into KitsDataContainer and saves the new timestamp. One instance
 * persists across scenes and keeps the new-kits flag in the preferences.
 */
using System.Collections;
using UnityEngine;

public class KitsManager : MonoBehaviour
{
	public static KitsManager Instance;

	private const string hasNewKitsKey = "has_new_kits";

	public bool HasNewKits
	{
		get { return UserPreferences.GetBool(hasNewKitsKey, false); }
		set { UserPreferences.SetBool(hasNewKitsKey, value); }
	}

	void Awake()
	{
		if(Instance != null)
		{
			Destroy(gameObject);
			return;
		}

		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public void ResetTimestamp()
	{
		// A zero timestamp makes the next refresh a first download, which clears the stored list
		// and fetches every kit again.
		KitsDataContainer.Instance.Data.Timestamp = 0;
		KitsDataContainer.Instance.Save();
	}

	public void ClearData()
	{
		KitsDataContainer.Instance.ClearData();
		KitsDataContainer.Instance.Save();
		PurchasesDataContainer.Instance.ClearData();
	}

	#region Refresh

	public Coroutine RefreshKits()
	{
		return StartCoroutine(RefreshKitsRoutine());
	}

	private IEnumerator RefreshKitsRoutine()
	{
		KitsDataContainer container = KitsDataContainer.Instance;
		long timestamp = container.Data.Timestamp;
		GetKitsData result = null;

		yield return API.GetKitsList(timestamp, (int)MainManager.Instance.Difficulty, res => result = res);

		// A failed request leaves the stored kits and the timestamp unchanged.
		if(result == null)
			yield break;

		// The first download brings the whole list
		bool firstDownload = timestamp == 0;
		if(firstDownload)
			container.Data.Kits.Clear();

		foreach(Kit kit in result.kits)
		{
			// For example, on a refresh with saved timestamp 1000, a kit whose id is not stored
			// yet and is not marked for deletion is flagged new. On the first download no kit is
			// flagged, since the list was just cleared.
			if(!firstDownload && !kit.ShouldDelete && container.SearchKitIndexById(kit.Id) == -1)
				kit.IsNew = true;

			container.ProcessKit(kit, firstDownload);
		}

		container.Data.Timestamp = result.timestamp;
		container.Save();
	}

	#endregion
}
