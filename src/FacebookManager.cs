/*
 * Logs in through Facebook, then exchanges the Facebook access token with the app's API for an app
 * token, which it saves. Listeners on OnFinishLogin get the user id, or null when either step
 * fails. One instance persists across scenes and initialises the Facebook SDK in Awake if needed.
 * Logout logs out of Facebook and raises OnFinishLogout.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class FacebookManager : MonoBehaviour
{
    static FacebookManager _instance;

    /// <summary>
    /// The manager of the scene, or a new one kept across scenes
    /// </summary>
    public static FacebookManager Instance
    {
        // When no manager exists, AddComponent on the new active object runs its Awake at once,
        // which assigns _instance, so the getter returns the new manager.
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<FacebookManager>();

            if (_instance == null)
                new GameObject("FacebookManager").AddComponent<FacebookManager>();

            return _instance;
        }
    }

    // Public Events
    public event Action<string> OnFinishLogin; // User id, null or empty when the login failed
    public event Action OnFinishLogout;

    static readonly List<string> ReadPermissions = new List<string>() { "public_profile", "email", "user_friends" };

    #region Unity Methods

    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);

        if (!FB.IsInitialized)
            FB.Init();
    }

    void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }

    #endregion

    #region Login

    public void Login()
    {
        FB.LogInWithReadPermissions(ReadPermissions, OnFacebookLogin);
    }

    void OnFacebookLogin(ILoginResult result)
    {
        // A missing result, a cancel, an error text or a missing access token each counts as
        // failure and finishes with a null user id.
        if (result == null || result.Cancelled || !string.IsNullOrEmpty(result.Error) || result.AccessToken == null)
        {
            Debug.Log("FACEBOOK LOGIN FAILED");
            FinishLogin(null);
            return;
        }

        StartCoroutine(API.FacebookLoginWithToken(result.AccessToken.TokenString, OnAPILogin, OnAPILoginFailed));
    }

    void OnAPILogin(APITokenResult result)
    {
        APIBase.saveAppToken(result.id);
        FinishLogin(result.userId);
    }

    /// <summary>
    /// Logs out of Facebook so the Facebook session does not outlive a failed app login.
    /// </summary>
    void OnAPILoginFailed(APIError error)
    {
        FB.LogOut();
        FinishLogin(null);
    }

    void FinishLogin(string userId)
    {
        if (OnFinishLogin != null)
            OnFinishLogin(userId);
    }

    #endregion

    #region Logout

    public void Logout()
    {
        FB.LogOut();

        if (OnFinishLogout != null)
            OnFinishLogout();
    }

    #endregion
}
