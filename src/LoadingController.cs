/*
 * Shows one loading overlay from a prefab, with text and an optional cancel button. Instance is
 * the last controller that ran Awake. Hide animates the overlay out and destroys it. Cancel hides
 * it, then runs the callback given to Show once.
 */
using UnityEngine;
using System;

public class LoadingController : MonoBehaviour
{
    public static LoadingController Instance;
    public GameObject loadingPrefab;
    private Animator loadingAnimator;

    private bool isLoading;
    public bool IsLoading { get { return isLoading; } }
    private Action _cancelCallback;

    public void Awake()
    {
        Instance = this;
    }

    public void Show(string description = null, bool showsCancel = false, Action onCancel = null)
    {
        // Only one overlay at a time; a second Show, with its callback, is ignored.
        if(isLoading) return;
        isLoading = true;
        _cancelCallback = onCancel;

        //Texto
        if (string.IsNullOrEmpty(description))
        {
            description = LanguageManager.GetTranslatedText("app_generic_loading");
        }

        //Instanciar Canvas
        GameObject go = Instantiate(loadingPrefab);
        LoadingCanvasController canvasController = go.GetComponent<LoadingCanvasController>();

        //Passar Texto
        canvasController.text.text = description.ToUpper();
        // The prefab must carry LoadingCanvasController and an Animator with a "Visible" bool.
        canvasController.cancelButton.SetActive(showsCancel);

        //Mostrar Loading
        loadingAnimator = go.GetComponent<Animator>();
        loadingAnimator.SetBool("Visible", true);
    }

    public void Hide()
    {
        if (!isLoading) return;
        isLoading = false;

        loadingAnimator.SetBool("Visible", false);
        // Destroyed one second later, after the hide animation.
        Destroy(loadingAnimator.gameObject, 1);
		loadingAnimator = null;
    }

    public void Cancel()
    {
        // Hides first, then clears the callback after one call, so it never runs twice.
        Hide();
        if (_cancelCallback != null)
        {
            _cancelCallback();
			_cancelCallback = null;
        }
    }
}
