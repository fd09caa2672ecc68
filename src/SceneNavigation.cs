using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Static scene history: a stack of scene names to return to, shared by every caller.
/// </summary>
public class SceneNavigation
{
	private static Stack<string> previousScenes = new Stack<string>(); // The stack with all previous scenes
	private static string lastScene; // The last scene that we visited

	/// <summary>
	/// Returns the name of the current scene
	/// </summary>
	public static string CurrentScene
	{
		get	{ return SceneManager.GetActiveScene().name; }
	}

	public static string PreviousScene
	{
		// Stack.Peek throws InvalidOperationException when there is no previous scene.
		get { return previousScenes.Peek(); }
	}

	/// <summary>
	/// Returns the last scene name that we visited
	/// </summary>
	public static string LastScene
	{
		get { return lastScene; }
	}
	
	/// <summary>
	/// Saves the current scene in the stack
	/// </summary>
	private static void BackupCurrentScene()
	{
		previousScenes.Push(CurrentScene);
	}

	private static void FadeTransition(string scene)
	{
		Initiate.Fade(scene);
	}

	/// <summary>
	/// Changes the scene to the specified path.
	/// You can also overwrite the previous scene stack.
	/// If you don't return to previous scene, you MUST reset previous scene stack.
	/// </summary>
	public static void Show(string scene, bool buttonSound = true, params string[] previousScenes)
	{
		// Records the scene being left before the transition starts.
		lastScene = CurrentScene;

		if(buttonSound)
			AudioManager.Instance.PlayEffect(AudioManager.BUTTON_CLICK, false);

		// The Stack constructor pushes the array in order, so the last name is on top and is
		// popped first. For example, ("A", "B") makes Pop go to "B".
		if (previousScenes.Length > 0)
			SceneNavigation.previousScenes = new Stack<string>(previousScenes);
		else
			SceneNavigation.previousScenes.Clear();

    	FadeTransition(scene);
	}

	/// <summary>
	/// Adds the current scene to the stack and changes to the specified one
	/// </summary>
	public static void Push(string scene)
	{
		lastScene = CurrentScene;
		
		AudioManager.Instance.PlayEffect(AudioManager.BUTTON_CLICK, false);
		BackupCurrentScene();
		FadeTransition(scene);
	}

	/// <summary>
	/// Pops the scene in the top of the stack
	/// </summary>
	public static void Pop()
	{
  		Pop(1);
	}

	public static void Pop(int count)
    {
    	lastScene = CurrentScene;
    	AudioManager.Instance.PlayEffect(
            AudioManager.BUTTON_CLICK, false);

        // Pop the stack 
		string scene = null;
        // Pop(count) discards count - 1 entries and shows the count-th. If the stack runs out
        // first, it goes to "Kits" and the entries popped so far are lost.
        for (int i = 0; i < count; i++)
		{
	        if (previousScenes.Count == 0)
	        {
	           	Debug.LogWarning("No previous scene was found. Returning to Main Menu.");

                Initiate.Fade("Kits");
	            return;
	        }

        	// Get the scene that was on top of the stack
        	scene = previousScenes.Pop();
		}

		// Change to the popped scene
        FadeTransition(scene);
    }
}
