/*
 * Downloads a kit's asset bundle from the API and overwrites the kit's saved bundle file, but only
 * when the server answers 200.
 */
using System.Collections;
using System.IO;
using UnityEngine.Networking;

public static class FilesManager
{
	// Downloads the kit's asset bundle into kit.AssetBundlePath
	public static IEnumerator GetKitResources(Kit kit)
	{
		using UnityWebRequest request = UnityWebRequest.Get($"{APIBase.API_BASE_URL}/kits/{kit.Id}/bundle");
		yield return request.SendWebRequest();

		// Any other status, including 0 when the server is unreachable, writes nothing and keeps
		// any earlier file.
		if(request.responseCode != 200)
			yield break;

		Directory.CreateDirectory(kit.DataPath);
		File.WriteAllBytes(kit.AssetBundlePath, request.downloadHandler.data);
	}
}
