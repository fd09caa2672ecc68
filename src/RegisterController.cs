using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Registration screen: collects name, email, password and an optional picture, then sends them in
/// one API request.
/// </summary>
public class RegisterController : MonoBehaviour
{
	// Raw texture for the picture
	Texture2D _picture;
	
	public Image picturePlaceholder;
	public Image picture;
	public InputField nameInput;
	public InputField emailInput;
	public InputField passwordInput;
	public Button registerButton;

	// This method is mapped to the Back button
	public void PopScene()
	{
		SceneNavigation.Pop();
	}

	/// <summary>
	/// Performs the registration request
	/// </summary>
	public void Register()
	{
		// Populate required parameters
		string userName = nameInput.text;
		// _picture stays null until a gallery image loads, so registering without a picture passes
		// null.
		string email = emailInput.text;
		string password = passwordInput.text;

		// Lock the interface to prevent multiple requests
		LockInterface();

		// Perform a new registration request
		StartCoroutine(API.Register(
			userName,
			email,
			password,
			_picture,
			OnRegisterSuccess,
			OnRegisterFailed));
	}

	/// <summary>
	/// Called when the registration process is complete (no errors)
	/// </summary>
	private void OnRegisterSuccess(RegistrationResult result)
	{
		ShowRegistrationFeedback(result.imageUploaded);
	}

	/// <summary>
	/// Displays an alert in screen with the result of the registration process.
	/// Result contains info about the upload process
	/// </summary>
	private void ShowRegistrationFeedback(bool uploadImageSuccess)
	{
		// Closing the success alert leaves the scene, so the interface is never unlocked on this
		// path.
		AlertManager.Instance.Show("registration-success", () =>
		{
			SceneNavigation.Pop();
		});
	}

	/// <summary>
	/// Called when the registration process failed due to an server or connection issue.
	/// Registration might not be complete yet in the server.
	/// </summary>
	private void OnRegisterFailed(APIError error)
	{
		// If the error status is 422, it means that the user already exists
		if (error != null && error.statusCode == 422)
		{
			// Both failure alerts unlock the inputs only when closed, so the user can edit and
			// retry.
			AlertManager.Instance
				.SetTitle(LanguageManager.GetTranslatedText("app_register_user_exists"))
				.SetMessage(LanguageManager.GetTranslatedText("app_register_user_exists_message"))
				.SetButtonFalse(LanguageManager.GetTranslatedText("app_generic_close"), () => { UnlockInterface(); })
				.Show();
		}
		else
		{
			AlertManager.Instance
				.SetTitle(LanguageManager.GetTranslatedText("app_register_fail"))
				.SetMessage(LanguageManager.GetTranslatedText("app_register_fail_message"))
				.SetButtonFalse(LanguageManager.GetTranslatedText("app_generic_close"), () => { UnlockInterface(); })
				.Show();
		}
	}
	
	/// <summary>
	/// Opens the device file picker. The user will select an image from it
	/// </summary>
	public void SelectPicture()
	{
		NativeGallery.GetImageFromGallery(OnImageWasPicked, string.Empty, "image/*", -1);
	}

	/// <summary>
	/// Gets the picture selected in the native gallery.
	/// If the result is not null, it will be loaded as a WWW
	/// </summary>
	private void OnImageWasPicked(string path)
	{
		// A cancelled pick gives no path; the current picture and _picture are kept.
		if (string.IsNullOrEmpty(path))
			return;

		StartCoroutine(LoadPicture(path));
	}

	/// <summary>
	/// Sets the sprite in the avatar picture, after loading it.
	/// Also, this sprite will be uploaded to the server
	/// </summary>
	private void OnPictureChangeSuccess(Sprite sprite)
	{
		SetPicture(sprite);
	}

	/// <summary>
	/// Disables inputs in the interface
	/// </summary>
	private void LockInterface()
	{
		emailInput.interactable = false;
		passwordInput.interactable = false;
		registerButton.interactable = false;
	}

	/// <summary>
	/// Enables inputs in the interface
	/// </summary>
	private void UnlockInterface()
	{
		emailInput.interactable = true;
		passwordInput.interactable = true;
		registerButton.interactable = true;
	}

	/// <summary>
	/// Updates the place holder and applies the sprite to the user picture
	/// </summary>
	public void SetPicture(Sprite sprite)
	{
		// A null sprite brings the placeholder back and hides the picture image.
		bool hasSprite = sprite != null;

		picturePlaceholder.enabled = !hasSprite;
		picture.enabled = hasSprite;
		picture.sprite = sprite;
	}

	/// <summary>
	/// Takes a path to a file and loads it as a WWW file.
	/// Result will contain the texture
	/// </summary>
	private IEnumerator LoadPicture(string path)
	{
		WWW www = new WWW("file://" + path);

		yield return www;

		Texture2D texture = www.texture;
		// If no texture loads, the preview and _picture stay as they were.
		if (texture == null)
			yield break;

		// _picture holds the resized texture that Register uploads, and the sprite wraps that same
		// texture, so the preview matches what is sent.
		_picture = texture.ResizeAsRect(100);
		Rect rect = new Rect(0, 0, _picture.width, _picture.height);
		// Pivot at the centre of the sprite.
		Sprite result = Sprite.Create(_picture, rect, Vector2.one * 0.5f);

		OnPictureChangeSuccess(result);
	}
}
