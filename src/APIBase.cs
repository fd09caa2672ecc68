using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class APIBase
{
    const string AppTokenKey = "app_token";

    public static string API_BASE_URL
    {
        get { return SuperTiles.IsDebug ? "https://next.api.pads.example" : "https://api.pads.example"; }
    }

    #region Token

    public static string getAppToken()
    {
        return UserPreferences.GetString(AppTokenKey, null);
    }

    public static void saveAppToken(string token)
    {
        UserPreferences.SetString(AppTokenKey, token);
    }

    public static void clearAppToken()
    {
        UserPreferences.DeleteString(AppTokenKey);
    }

    #endregion

    #region Requests

    /// <summary>
    /// Sends a request: POST when there is a form, GET otherwise. A 2xx answer is parsed into T
    /// (T = bool answers true), any other answer into its APIError.
    /// keepOnNetworkFailure: in a queue (BaseWWWEnqueue), a request that could not reach the server is kept to be sent again.
    /// </summary>
    protected static IEnumerator BaseWWW<T>(string url, APIRequestForm form, Dictionary<string, string> headers, Dictionary<string, List<string>> query, bool useToken, bool keepOnNetworkFailure, Action<T> result = null, Action<APIError> error = null)
    {
        var request = CreateRequest(url, form, headers, query, useToken);

        yield return request.SendWebRequest();

        var apiError = ErrorFrom(request);
        if (apiError != null)
        {
            Debug.LogWarning($"API {url}: {apiError.statusCode} {apiError.code} {apiError.message}");
            if (error != null)
                error(apiError);
            yield break;
        }

        if (result == null)
            yield break;

        if (typeof(T) == typeof(bool))
            result((T)(object)true);
        else
            result(JsonUtility.FromJson<T>(request.downloadHandler.text));
    }

    class QueuedRequest
    {
        public string url;
        public APIRequestForm form;
        public Dictionary<string, string> headers;
        public Dictionary<string, List<string>> query;
        public bool useToken;
        public bool keepOnNetworkFailure;
    }

    static readonly List<QueuedRequest> _queue = new List<QueuedRequest>();
    static bool _sendingQueue;

    /// <summary>
    /// Adds a request to the queue and sends the queue in order, one request after another.
    /// A request that fails for the network stays first and is sent again with the next one.
    /// </summary>
    protected static IEnumerator BaseWWWEnqueue(string url, APIRequestForm form, Dictionary<string, string> headers, Dictionary<string, List<string>> query, bool useToken, bool keepOnNetworkFailure)
    {
        _queue.Add(new QueuedRequest()
        {
            url = url,
            form = form,
            headers = headers,
            query = query,
            useToken = useToken,
            keepOnNetworkFailure = keepOnNetworkFailure
        });

        // The pass already running sends it after those before it
        if (_sendingQueue)
            yield break;

        _sendingQueue = true;
        try
        {
            while (_queue.Count > 0)
            {
                var item = _queue[0];
                bool networkFailure = false;

                yield return BaseWWW<bool>(item.url, item.form, item.headers, item.query, item.useToken, item.keepOnNetworkFailure, null, (e) => { networkFailure = e.statusCode == 0; });

                if (networkFailure && item.keepOnNetworkFailure)
                    break;

                _queue.Remove(item);
            }
        }
        finally
        {
            _sendingQueue = false;
        }
    }

    /// <summary>
    /// Uploads a file with PUT (e.g. to a signed storage url). result tells if it succeeded.
    /// </summary>
    protected static IEnumerator SendS3File(string url, byte[] bytes, Dictionary<string, string> headers, Action<bool> result, Action<APIError> error)
    {
        var request = UnityWebRequest.Put(url, bytes);
        SetHeaders(request, headers);

        yield return request.SendWebRequest();

        var apiError = ErrorFrom(request);
        if (apiError != null && error != null)
            error(apiError);

        if (result != null)
            result(apiError == null);
    }

    #endregion

    #region Helpers

    static UnityWebRequest CreateRequest(string url, APIRequestForm form, Dictionary<string, string> headers, Dictionary<string, List<string>> query, bool useToken)
    {
        var parameters = new List<string>();

        if (query != null)
        {
            foreach (var pair in query)
            {
                foreach (var value in pair.Value)
                    parameters.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(value ?? string.Empty));
            }
        }

        string token = getAppToken();
        if (useToken && !string.IsNullOrEmpty(token))
            parameters.Add("access_token=" + Uri.EscapeDataString(token));

        if (parameters.Count > 0)
            url += (url.Contains("?") ? "&" : "?") + string.Join("&", parameters);

        var request = form != null ? UnityWebRequest.Post(url, form.ToWWWForm()) : UnityWebRequest.Get(url);
        SetHeaders(request, headers);

        return request;
    }

    static void SetHeaders(UnityWebRequest request, Dictionary<string, string> headers)
    {
        if (headers == null)
            return;

        foreach (var header in headers)
            request.SetRequestHeader(header.Key, header.Value);
    }

    /// <summary>
    /// The error of a finished request, or null when it succeeded (2xx).
    /// </summary>
    static APIError ErrorFrom(UnityWebRequest request)
    {
        long status = request.responseCode;

        if (status == 0)
            return new APIError() { statusCode = 0, name = "NetworkError", message = request.error };

        if (status >= 200 && status < 300)
            return null;

        APIError apiError = null;
        try
        {
            var wrapper = JsonUtility.FromJson<WrapperAPIError>(request.downloadHandler.text);
            apiError = wrapper != null ? wrapper.error : null;
        }
        catch (Exception)
        {
            // Not a JSON answer (e.g. a proxy's error page)
        }

        apiError = apiError ?? new APIError() { message = request.error };
        apiError.statusCode = (int)status;

        return apiError;
    }

    #endregion
}
