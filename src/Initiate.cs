/*
 * Loads scenes by name. Both transitions call SceneManager.LoadScene directly, with no visual
 * effect.
 */
using UnityEngine.SceneManagement;

/// <summary>
/// Scene transitions.
/// </summary>
public static class Initiate
{
	public static void Fade(string scene)
	{
		SceneManager.LoadScene(scene);
	}

	public static void TilesTransition(string scene)
	{
		Fade(scene);
	}
}
