/*
 * Tracks whether the user is logged out or signed in by email or Facebook, stores that choice and
 * the user id in UserPreferences, and notifies listeners. The first instance survives scene loads.
 * Awake restores the saved state and subscribes to FacebookManager's login and logout events, and
 * OnDestroy removes those subscriptions. Email logins run through an API coroutine whose success
 * or failure handler finishes the request, while Facebook logins wait for FacebookManager to
 * report back. Every change made through LoginState is saved and raises onStateChange.
 */
using System;
using UnityEngine;

public class LoginManager : MonoBehaviour {

    public enum State {
        LoggedOut,
        ConnectedWithEmail,
        ConnectedWithFacebook
    }

    /// <summary>
    /// Set in Awake by the first instance only; later copies destroy their GameObject, and
    /// OnDestroy clears it only while it still points to this object.
    /// </summary>
    public static LoginManager Instance;

    // Public Events
    public Action onLogin; // Callback called when user log in
    public Action onLogout;
    public Action<State> onStateChange;

    // State
    State _state;

    // Email Properties
    string _email;
    /// <summary>
    /// Email and password are kept so the retry dialog can resend the same credentials.
    /// </summary>
    string _password;
    /// <summary>
    /// When false, a failed email login reports false to the callback without offering a retry.
    /// </summary>
    bool _retryEnabled;
    /// <summary>
    /// Each completion callback is held while its request is in flight; the Facebook one is nulled
    /// once invoked, the email one is not.
    /// </summary>
    Action<bool> _emailLoginCallback;
    Action<bool> _facebookLoginCallback;

    #region State

    public State LoginState
    {
        get { return _state; }
        set
        {
            // Saving and raising onStateChange happen on every assignment, even when the value is
            // unchanged.
            _state = value;
            SaveState();
        }
    }

    public bool IsLoggedIn { get { return LoginState != State.LoggedOut; } }
    public bool IsLoggedInWithFacebook { get { return LoginState == State.ConnectedWithFacebook; } }
    public bool IsLoggedInWithEmail { get { return LoginState == State.ConnectedWithEmail; } }
    public string UserId
    {
        // Returns null when no id has been stored.
        get { return UserPreferences.GetString("user_id", null); }
        set { UserPreferences.SetString("user_id", value); }
    }

    #endregion

    #region Unity Methods

    void Awake()
    {
        if (Instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        // RestoreState writes _state directly, bypassing the setter, so startup neither rewrites
        // preferences nor raises onStateChange.
        RestoreState();

        Instance = this;
        // FacebookManager.Instance must already exist here, or subscribing fails.
        FacebookManager.Instance.OnFinishLogin += OnFinishFacebookLogin;
        FacebookManager.Instance.OnFinishLogout += DidLogout;
        DontDestroyOnLoad(this.gameObject);
    }

    #endregion

    #region Login Request Methods

    public void RequestFacebookLogin(Action<bool> completion = null)
    {
        Debug.Log("REQUEST FACEBOOK LOGIN");
        _facebookLoginCallback = completion;
        FacebookManager.Instance.Login();
    }

    public void RequestEmailLogin(string email, string password, Action<bool> callback = null, bool retry = true)
    {
        _email = email;
        _password = password;
        _emailLoginCallback = callback;
        _retryEnabled = retry;

        // The coroutine runs on this MonoBehaviour, so destroying this object stops the request.
        StartCoroutine(API.LoginWithEmail(email, password, OnEmailLogin, OnEmailLoginFailed));
    }

    void OnEmailLogin(EmailLoginResult result)
    {
        // The user id and the token come from separate fields of the result: userId and id.
        UserId = result.userId;
        APIBase.saveAppToken(result.id);
        DidLoginWithMail();

        if (_emailLoginCallback != null)
            _emailLoginCallback(true);
    }

    void OnEmailLoginFailed(APIError error)
    {
        // An unverified email is not offered a retry; the alert only has a close button and the
        // caller gets false.
        if (error != null && error.code == "LOGIN_FAILED_EMAIL_NOT_VERIFIED")
        {
            AlertManager.Instance.SetTitle(LanguageManager.GetTranslatedText("app_login_email_not_verified", null))
                .SetMessage(LanguageManager.GetTranslatedText("app_login_email_not_verified_message", null))
                .SetButtonFalse(LanguageManager.GetTranslatedText("app_generic_close", null), null)
                .Show();
            
            if (_emailLoginCallback != null)
                _emailLoginCallback(false);
        }
        else if (!_retryEnabled)
        {
            if (_emailLoginCallback != null)
                _emailLoginCallback(false);
        }
        else
        {
            AlertManager.Instance.SetTitle(LanguageManager.GetTranslatedText("app_settings_alert_login_title", null))
                .SetMessage(LanguageManager.GetTranslatedText("app_settings_alert_login_body", null))
                .SetButtonFalse(LanguageManager.GetTranslatedText("app_generic_no", null), () => {
                    if (_emailLoginCallback != null)
                        _emailLoginCallback(false);
                })
                .SetButtonTrue(LanguageManager.GetTranslatedText("app_generic_yes", null), () =>
                {
                    // The retry argument is omitted, so it defaults to true and a further failure
                    // shows this dialog again.
                    RequestEmailLogin(_email, _password, _emailLoginCallback);
                }).Show();
        }
    }


    #endregion

    #region Login Result Methods

    void OnFinishFacebookLogin(string userId)
    {
        // A null or empty id from FacebookManager counts as a failed login.
        if (!string.IsNullOrEmpty(userId))
        {
            UserId = userId;
            DidLoginWithFacebook();
        }
        else
        {
            // Yes restarts the Facebook login with the same callback, so the caller still receives
            // the eventual result.
            AlertManager.Instance.SetTitle(LanguageManager.GetTranslatedText("app_settings_alert_login_title", null))
                .SetMessage(LanguageManager.GetTranslatedText("app_settings_alert_login_body", null))
                .SetButtonFalse(LanguageManager.GetTranslatedText("app_generic_no", null), () => {
                    if (_facebookLoginCallback != null)
                    {
                        _facebookLoginCallback(false);
                        _facebookLoginCallback = null;
                    }
                })
                .SetButtonTrue(LanguageManager.GetTranslatedText("app_generic_yes", null), () => RequestFacebookLogin(_facebookLoginCallback)).Show();
        }
    }

    public void DidLoginWithFacebook()
    {
        Analytics.LoginWithFacebook();

        // Clearing the callback after use stops a later login from invoking a stale one.
        if (_facebookLoginCallback != null) {
            _facebookLoginCallback(true);
            _facebookLoginCallback = null;
        }

        DidLogin(State.ConnectedWithFacebook);
    }

    public void DidLoginWithMail()
    {
        Analytics.LoginWithEmail();

        DidLogin(State.ConnectedWithEmail);
    }

    void DidLogin(State state)
    {
        Debug.Log("DID LOGIN = " + state);
        // The setter saves the state and raises onStateChange before the timestamp reset and
        // onLogin.
        LoginState = state;
        KitsManager.Instance.ResetTimestamp();

        if (onLogin != null)
            onLogin();
    }

    #endregion

    #region Helper Methods

    void RestoreState()
    {
        string stateValue = UserPreferences.GetString("login_method", null);

        if (string.IsNullOrEmpty(stateValue))
        {
            _state = State.LoggedOut;
        }
        else
        {
            // The stored text is a State name written by SaveState, parsed ignoring case; text
            // that matches no name makes Enum.Parse throw.
            _state = (State) Enum.Parse(typeof(State), stateValue, true);
        }
    }

    void SaveState()
    {
        // Deleting the key for LoggedOut means RestoreState later reads null and falls back to
        // LoggedOut.
        if (LoginState == State.LoggedOut)
        {
            UserPreferences.DeleteString("login_method");
        } else {
            UserPreferences.SetString("login_method", LoginState.ToString());
        }

        if (onStateChange != null)
            onStateChange(LoginState);
    }

    #endregion

    #region Logout Methods

    public void AskForLogout()
    {
        AlertManager.Instance.SetTitle(LanguageManager.GetTranslatedText("app_settings_alert_logout_title", null))
           .SetMessage(LanguageManager.GetTranslatedText("app_settings_alert_logout_body", null))
           .SetButtonTrue(LanguageManager.GetTranslatedText("app_generic_confirm", null), Logout)
           .SetButtonFalse(LanguageManager.GetTranslatedText("app_generic_cancel", null), null)
           .Show();
    }

    [ContextMenu("Request Logout")]
    public void Logout()
    {
    Debug.Log("LOGOUT REQUEST");
        // Nothing happens when already logged out, so onLogout does not fire twice.
        if (LoginState == State.LoggedOut)
            return;

        if (LoginState == State.ConnectedWithFacebook)
        {
            // FacebookManager reports completion through OnFinishLogout, which Awake wired to
            // DidLogout.
            FacebookManager.Instance.Logout();
        }
        else
        {
            DidLogout();
        }
    }

    public void DidLogout()
    {
        // The token is cleared first, then the state, which raises onStateChange, then the user id
        // and kit data, and onLogout fires last.
        APIBase.clearAppToken();
        LoginState = State.LoggedOut;
        UserId = null;
        KitsManager.Instance.ClearData();
        
        if (onLogout != null)
            onLogout();
    }

    #endregion

    #region Unity Methods

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;


        // FacebookManager.Instance may be null during teardown, in which case unsubscribing is
        // skipped.
        if (FacebookManager.Instance != null)
        {
            FacebookManager.Instance.OnFinishLogin -= OnFinishFacebookLogin;
            FacebookManager.Instance.OnFinishLogout -= DidLogout;
        }
        
    }

    #endregion

}
