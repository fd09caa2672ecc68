/*
 * Static coroutine wrappers for the game's server calls: login, registration, profile picture,
 * scores, stats, kits, coins, purchases and rankings. Most methods build a URL from API_BASE_URL
 * and pack their arguments as form fields (APIRequestForm) or as a dictionary of string lists.
 * They then hand off to BaseWWW from APIBase, which reports through the result and error
 * callbacks; SendScore uses BaseWWWEnqueue instead. Callers must run the returned IEnumerator as a
 * coroutine. The picture flow chains three steps: fetch a signed storage URL, upload the resized
 * JPEG there, then PUT the stored path onto the account.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class API : APIBase
{
    /// <summary>
    /// JSON body for the account edit request; JsonUtility serializes the public field, so the name
    /// imageUrl is the JSON key the server receives.
    /// </summary>
    [System.Serializable]
    class UpdatePicturePayload
    {
        public string imageUrl;
    }

    /// <summary>
    /// Exchanges a Facebook access token for an app token, passing it in the dictionary under
    /// access_token. Unlike the other calls here, the URL is fixed per SuperTiles.IsDebug rather
    /// than built from API_BASE_URL.
    /// </summary>
    public static System.Collections.IEnumerator FacebookLoginWithToken(string token, Action<APITokenResult> result = null, Action<APIError> error = null)
    {
        string url = string.Empty;

        if (SuperTiles.IsDebug)
        {
            url = "https://next.api.pads.example/auth/facebook-token/callback";
        }
        else
        {
            url = "https://api.pads.example/auth/facebook-token/callback";
        }

        var headers = new Dictionary<string, List<string>>()
        {
            {"access_token", new List<string>(){ token } }
        };

        return BaseWWW(url, null, null, headers, false, false, result, error);
    }

    public static System.Collections.IEnumerator UpdatePicture(Texture2D texture, Action<bool> result)
    {

        PictureUpdateUrlResponse uploadPath = null;

        // yield return waits for the nested request to finish, so uploadPath is either set or
        // still null by the check below; on failure the error lambda has already reported false.
        yield return GetPictureUpdateUrl(
            (response) =>
            {

                uploadPath = response;
            },
            (APIError err) =>
            {
                result(false);
            });

        if (uploadPath == null)
            yield break;

        yield return UpdatePicture(uploadPath, texture, result);
    }

    /// <summary>
    /// Uploads the image to the signed URL and, only if that succeeds, records updateData.path on
    /// the account; result gets true only when the final PUT answers HTTP 200.
    /// </summary>
    private static System.Collections.IEnumerator UpdatePicture(PictureUpdateUrlResponse updateData, Texture2D texture, System.Action<bool> result)
    {
        var headers = new Dictionary<string,string>()
                    {
                        {"Content-Type", "image/jpeg"}
                    };

        bool uploaded = false;

        // The texture passes through ResizeAsRect(100) before JPEG encoding, matching the
        // image/jpeg header above.
        byte[] bytes = texture.ResizeAsRect(100).EncodeToJPG();

        // SendS3File reports through the lambda, so uploaded holds its outcome once the yield
        // returns.
        yield return SendS3File(updateData.signedUrl, bytes, headers, (bool success) =>
        {
            uploaded = success;
        }, null);

        if (!uploaded)
        {
            result.Invoke(false);
            yield break;
        }

        // This request is built directly with UnityWebRequest rather than through BaseWWW, so the
        // app token is put in the query string by hand.
        string url = $"{API_BASE_URL}/accounts/me/edit?access_token={getAppToken()}";
        string content = JsonUtility.ToJson(new UpdatePicturePayload()
        {
            imageUrl = updateData.path
        });

        // The using declaration disposes the request when the coroutine finishes.
        using var request = UnityWebRequest.Put(url, content);
        request.SetRequestHeader("Content-Type", "application/json");
        yield return request.SendWebRequest();

        // Any other status, including 201 or 204, is reported as false.
        result.Invoke(request.responseCode == 200);
    }

    private static System.Collections.IEnumerator GetPictureUpdateUrl(System.Action<PictureUpdateUrlResponse> result, System.Action<APIError> error = null)
    {
        string url = $"{API_BASE_URL}/storage-credential/user-profile";

        return BaseWWW(url, null, null, null, true, false, result, error);
    }

    /// <summary>
    /// Registers the account, logs in to get a token, then uploads the picture. If registration
    /// fails, error receives the APIError, which is null when neither callback fired. When picture
    /// is null or login fails, result receives RegistrationResult(false) even though the account
    /// exists; otherwise its value is whether the upload succeeded.
    /// </summary>
    public static System.Collections.IEnumerator Register(string name, string email, string password, Texture2D picture, Action<RegistrationResult> result, Action<APIError> error = null)
    {
        var url = $"{API_BASE_URL}/accounts/register";

        var form = new APIRequestForm();
        form.AddField("name", name);
        form.AddField("email", email);
        form.AddField("password", password);

        APIError apiError = null;
        bool success = false;

        // success turns true only in the result callback, so a request that triggers neither
        // callback still counts as failure.
        yield return BaseWWW<bool>(url, form, null, null, true, false,(bool _) => {success = true;}, (e)=>{apiError = e;});
        if(apiError != null || !success)
        {
            error?.Invoke(apiError);
            yield break;
        }

        string token = string.Empty;

        Analytics.AccountCreated();

        // success is reused here: set to true and cleared only by the login error callback.
        success = true;
        yield return LoginWithEmail(email, password, (res) => { token = res.id; }, _ => success = false);

        if(picture == null || !success)
        {
            result(new RegistrationResult(false));
            yield break;
        }

        // UpdatePicture reads the token through getAppToken, so the new account's token is saved
        // for the upload and the previous one is restored inside the callback, before result runs.
        string oldToken = getAppToken();
        saveAppToken(token);
        yield return UpdatePicture(picture, (ok) =>
        {
            saveAppToken(oldToken);
            result(new RegistrationResult(ok));
        });
    }

    /// <summary>
    /// Takes no callbacks, so the caller learns nothing about the outcome from this method.
    /// </summary>
    public static System.Collections.IEnumerator SendScore(Int32 kitId, Int32 score, float hits, Int32 difficult)
    {
        var url = $"{API_BASE_URL}/accounts/me/scores/save";
        
        Debug.Log("SEND SCORE");

        var form = new APIRequestForm();
        form.AddField("kitId", kitId);
        form.AddField("score", score);
        form.AddField("hits", hits);
        form.AddField("difficult", difficult);

        return BaseWWWEnqueue(url, form, null, null, true, true);
    }

    /// <summary>
    /// Register reads the id of the resulting EmailLoginResult as the new app token.
    /// </summary>
    public static System.Collections.IEnumerator LoginWithEmail(string email, string password, Action<EmailLoginResult> result = null, Action<APIError> error = null)
    {
        var url = $"{API_BASE_URL}/accounts/login";

        var form = new APIRequestForm();
        form.AddField("email", email);
        form.AddField("password", password);

        return BaseWWW(url, form, null, null, true, false, result, error);
    }

    /// <summary>
    /// Unlike the calls that return BaseWWW directly, this one yields it inside its own iterator.
    /// </summary>
    public static System.Collections.IEnumerator GetStats(long timestamp, Action<StatsData> result = null, Action<APIError> error = null)
    {
        var url = $"{API_BASE_URL}/stats";

        var data = new Dictionary<string, List<string>>()
        {
            { "timestamp",  new List<string>() { timestamp.ToString() } },
        };

        yield return BaseWWW(url, null, null, data, true, false, result, error);
    }

    /// <summary>
    /// The query key is spelled difficult, not difficulty.
    /// </summary>
    public static System.Collections.IEnumerator GetKitsList(long timestamp, int difficulty, Action<GetKitsData> result, Action<APIError> error = null)
    {
        var url = $"{API_BASE_URL}/fetch";

        var data = new Dictionary<string, List<string>>()
        {
            { "timestamp",  new List<string>() { timestamp.ToString() } },
            { "difficult",  new List<string>() { difficulty.ToString() } },
        };

        yield return BaseWWW<KitsListData>(url, null, null, data, true, false, (res) =>
        {
            // Each raw entry becomes a Kit and they are sorted ascending by Order; OrderBy is
            // stable, so Orders 3,1,3 come out 1,3,3 with the two 3s in server order.
            var orderedKitsData = from x in res.kits
                                  select new Kit(x) into y
                                  orderby y.Order
                                  select y;

            GetKitsData d = new GetKitsData()
            {
                kits = orderedKitsData.ToArray(),
                timestamp = res.timestamp
            };

            result(d);
        }, error);
    }

    public static System.Collections.IEnumerator PatchUserCoins(int coins, Action<UserData> result = null, Action<APIError> error = null)
    {
        var url = $"{API_BASE_URL}/accounts/me/coins";

        var data = new Dictionary<string, List<string>>() 
        {
            { "id",  new List<string>() { "me" } },
            { "coins",  new List<string>() { coins.ToString() } },
        };

        return BaseWWW(url, null, null, data, true, false, result, error);
    }

    public static System.Collections.IEnumerator PostForgotPassword(string email, Action<bool> result = null, Action<APIError> error = null)
    {
        var url = $"{API_BASE_URL}/accounts/reset";

        var form = new APIRequestForm();
        form.AddField("email", email);

        return BaseWWW(url, form, null, null, true, false, result, error);
    }

    public static System.Collections.IEnumerator GetUserData(Action<UserData> result = null, Action<APIError> error = null)
    {
        var url = $"{API_BASE_URL}/accounts/me";
        var data = new Dictionary<string, List<string>>()
        {
           { "id",  new List<string>() { "me" } }
       };

        return BaseWWW(url, null, null, data, true, false, result, error);
    }

    /// <summary>
    /// The default empty timestamp is still sent as a timestamp entry.
    /// </summary>
    public static System.Collections.IEnumerator GetPurchasesList(string timestamp = "", Action<PurchaseListData> result = null, Action<APIError> error = null)
    {
        var url = $"{API_BASE_URL}/accounts/me/purchases/list";

        var data = new Dictionary<string, List<string>>()
        {
           { "id",  new List<string>() { "me" } },
           { "timestamp",  new List<string>() { timestamp } }
       };

        return BaseWWW(url, null, null, data, true, false, result, error);
    }

    /// <summary>
    /// Sends both a form (kitId) and the dictionary (id set to me) to BaseWWW.
    /// </summary>
    public static System.Collections.IEnumerator PostPurchase(int kitId, Action<PurchaseData> result = null, Action<APIError> error = null)
    {
        var url = $"{API_BASE_URL}/accounts/me/purchases";

        var form = new APIRequestForm();
        form.AddField("kitId", kitId);

        var data = new Dictionary<string, List<string>>()
        {
           { "id",  new List<string>() { "me" } }
       };

        return BaseWWW(url, form, null, data, true, false, result, error);
    }

    public static System.Collections.IEnumerator GetFriendsRanking(int kitId, int difficult, Action<RankingData> result, Action<APIError> error = null)
    {
        var url = $"{API_BASE_URL}/kits/{kitId}/ranking/friends";

        var data = new Dictionary<string, List<string>>() { { "difficult", new List<string>() { difficult.ToString() } } };

        return BaseWWW(url, null, null, data, true, false, result, error);
    }

    public static System.Collections.IEnumerator GetSeasonRanking(int skip, Action<SeasonRankingData> result, Action<APIError> error = null)
    {
        var url = $"{API_BASE_URL}/seasons/ranking";
        var data = new Dictionary<string, List<string>>() { { "skip", new List<string>() { skip.ToString() } } };
        return BaseWWW(url, null, null, data, true, false, result, error);
    }

    public static System.Collections.IEnumerator GetGlobalRanking(int kitId, int difficult, Action<RankingData> result, Action<APIError> error = null)
    {
        var url = $"{API_BASE_URL}/kits/{kitId}/ranking";

        var data = new Dictionary<string, List<string>>() { { "difficult", new List<string>() { difficult.ToString() } } };

        return BaseWWW(url, null, null, data, true, false, result, error);
    }

    /// <summary>
    /// Returns API_BASE_URL with /api/ appended; the methods above build their URLs from
    /// API_BASE_URL, not from this.
    /// </summary>
    public static string URL()
    {
        return $"{API_BASE_URL}/api/";
    }
}
