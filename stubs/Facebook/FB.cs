// Stands in for the Facebook SDK for Unity (Facebook.Unity): the Facebook sign-in service used by FacebookManager.
// A login answers on a later frame with an access token of the stand-in's own making, or is cancelled when a test asks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; internal set; }
    }

    public interface ILoginResult
    {
        bool Cancelled { get; }
        string Error { get; }
        AccessToken AccessToken { get; }
    }

    public static class FB
    {
        class LoginResult : ILoginResult
        {
            public bool Cancelled { get; set; }
            public string Error { get; set; }
            public AccessToken AccessToken { get; set; }
        }

        // Stand-in's own: the device's Facebook account (made on first login) and a test's request to cancel the next login.
        static AccessToken _deviceAccount;
        public static bool CancelNextLogin;

        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            IsInitialized = true;
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            bool cancelled = CancelNextLogin;
            CancelNextLogin = false;

            if (!cancelled && _deviceAccount == null)
            {
                _deviceAccount = new AccessToken() { TokenString = "fb-token-" + Guid.NewGuid().ToString("N") };
            }

            Engine.NextFrame(() =>
            {
                AccessToken.CurrentAccessToken = cancelled ? null : _deviceAccount;
                Debug.Log("[Facebook] login " + (cancelled ? "cancelled" : "granted"));
                callback?.Invoke(new LoginResult() { Cancelled = cancelled, AccessToken = AccessToken.CurrentAccessToken });
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }
    }
}
