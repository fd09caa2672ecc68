using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Presents the alerts of the app: a generic one built with SetTitle/SetMessage/SetButton*,
/// or one of the prepared alerts of the scene, by name.
/// </summary>
public class AlertManager : MonoBehaviour
{
    public static AlertManager Instance;

    [Header("Generic alert")]
    public GameObject alert;
    public Text titleLabel;
    public Text messageLabel;
    public GameObject buttonTrue;
    public Text buttonTrueLabel;
    public GameObject buttonFalse;
    public Text buttonFalseLabel;

    [Header("Prepared alerts")]
    public GameObject[] preparedAlerts = new GameObject[0];

    // The alert being prepared
    string title;
    string message;
    string buttonTrueText;
    string buttonFalseText;
    Action buttonTrueAction;
    Action buttonFalseAction;

    // The alert shown
    GameObject shownAlert;
    Action onButtonTrue;
    Action onButtonFalse;

    void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    #region Generic alert

    public AlertManager SetTitle(string text)
    {
        title = text;
        return this;
    }

    public AlertManager SetMessage(string text)
    {
        message = text;
        return this;
    }

    public AlertManager SetButtonTrue(string text, Action action = null)
    {
        buttonTrueText = text;
        buttonTrueAction = action;
        return this;
    }

    public AlertManager SetButtonFalse(string text, Action action = null)
    {
        buttonFalseText = text;
        buttonFalseAction = action;
        return this;
    }

    /// <summary>
    /// Presents the alert prepared with the setters, with a button for each text given.
    /// </summary>
    public void Show()
    {
        titleLabel.text = title;
        messageLabel.text = message;
        buttonTrueLabel.text = buttonTrueText;
        buttonTrue.SetActive(buttonTrueText != null);
        buttonFalseLabel.text = buttonFalseText;
        buttonFalse.SetActive(buttonFalseText != null);

        Present(alert, buttonTrueAction, buttonFalseAction);

        title = message = buttonTrueText = buttonFalseText = null;
        buttonTrueAction = buttonFalseAction = null;
    }

    #endregion

    /// <summary>
    /// Presents the prepared alert named id; onClose runs when one of its buttons is clicked.
    /// </summary>
    public void Show(string id, Action onClose)
    {
        Present(Array.Find(preparedAlerts, x => x.name == id), onClose, onClose);
    }

    /// <summary>
    /// Presents the prepared alert named id with no close action (what a scene's button calls).
    /// </summary>
    public void Show(string id)
    {
        Show(id, null);
    }

    void Present(GameObject target, Action onTrue, Action onFalse)
    {
        if (shownAlert != null)
        {
            shownAlert.SetActive(false);
        }

        shownAlert = target;
        onButtonTrue = onTrue;
        onButtonFalse = onFalse;
        shownAlert.SetActive(true);
    }

    /// <summary>
    /// Called by the alert's buttons: hides the alert and runs the action of that button.
    /// </summary>
    public void ButtonClick(bool value)
    {
        Action action = value ? onButtonTrue : onButtonFalse;

        shownAlert.SetActive(false);
        shownAlert = null;
        onButtonTrue = onButtonFalse = null;

        action?.Invoke();
    }
}
