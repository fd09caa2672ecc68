using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class APIBase
{
    const string AppTokenKey = "app_token";

    public static string API_BASE_URL
    {
        // Read on every use, so switching the debug flag changes where later requests go.
        get { return SuperTiles.IsDebug ? "https://next.api.pads.example" : "https://api.pads.example"; }
    }

    #region Token

    /// <summary>
    /// Returns null when no token has been saved, or after clearAppToken.
    /// </summary>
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
        // The request is disposed when the iterator finishes, including through the early yield
        // breaks below.
        using var request = CreateRequest(url, form, headers, query, useToken);

        yield return request.SendWebRequest();

        var apiError = ErrorFrom(request);
        if (apiError != null)
        {
            Debug.LogWarning($"API {url}: {apiError.statusCode} {apiError.code} {apiError.message}");
            if (error != null)
                error(apiError);
            yield break;
        }

        // Without a result callback, a success is only checked and the body is never read.
        if (result == null)
            yield break;

        // JsonUtility only fills objects, so a bare success is reported as true and the body is
        // not parsed.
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

    /// <summary>
    /// Sends the queued requests in order. Kept across scenes, so that leaving a scene does not stop the queue.
    /// </summary>
    class RequestQueue : MonoBehaviour
    {
        static RequestQueue _instance;

        public readonly List<QueuedRequest> requests = new List<QueuedRequest>();
        public bool sending;

        public static RequestQueue Instance
        {
            get
            {
                if (_instance == null)
                {
                    var obj = new GameObject("APIRequestQueue");
                    DontDestroyOnLoad(obj);
                    _instance = obj.AddComponent<RequestQueue>();
                }

                return _instance;
            }
        }

        public IEnumerator Send()
        {
            sending = true;

            while (requests.Count > 0)
            {
                // Always the head, so requests go out strictly in the order they were added.
                var item = requests[0];
                bool networkFailure = false;

                // statusCode 0 is the no-answer error that ErrorFrom makes. Any HTTP answer, even
                // an error, counts as sent.
                yield return BaseWWW<bool>(item.url, item.form, item.headers, item.query, item.useToken, item.keepOnNetworkFailure, null, (e) => { networkFailure = e.statusCode == 0; });

                // Kept first, to be sent again with the next request
                if (networkFailure && item.keepOnNetworkFailure)
                    break;

                // A request that got any HTTP answer is dropped and never retried.
                requests.Remove(item);
            }

            // When the head is kept, the queue stays idle until another request is added.
            sending = false;
        }
    }

    /// <summary>
    /// Adds a request to the queue and sends the queue in order, one request after another.
    /// A request that fails for the network stays first and is sent again with the next one.
    /// </summary>
    protected static IEnumerator BaseWWWEnqueue(string url, APIRequestForm form, Dictionary<string, string> headers, Dictionary<string, List<string>> query, bool useToken, bool keepOnNetworkFailure)
    {
        var queue = RequestQueue.Instance;
        var item = new QueuedRequest()
        {
            url = url,
            form = form,
            headers = headers,
            query = query,
            useToken = useToken,
            keepOnNetworkFailure = keepOnNetworkFailure
        };

        queue.requests.Add(item);

        // The flag is set before the coroutine starts, so a second caller in the same frame does
        // not start another Send.
        if (!queue.sending)
        {
            queue.sending = true;
            queue.StartCoroutine(queue.Send());
        }

        // Wait until this request is sent, or kept for the next time
        while (queue != null && queue.sending && queue.requests.Contains(item))
            yield return null;
    }

    /// <summary>
    /// Uploads a file with PUT (e.g. to a signed storage url). result tells if it succeeded.
    /// </summary>
    protected static IEnumerator SendS3File(string url, byte[] bytes, Dictionary<string, string> headers, Action<bool> result, Action<APIError> error)
    {
        // The body is sent raw, without the token or query parameters that CreateRequest adds.
        using var request = UnityWebRequest.Put(url, bytes);
        SetHeaders(request, headers);

        yield return request.SendWebRequest();

        var apiError = ErrorFrom(request);
        if (apiError != null && error != null)
            error(apiError);

        // Called on failure too, after the error callback, with false.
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
        // The token goes last in the query as access_token, and only when one is saved. Without
        // one, the request goes out with no token.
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

        // responseCode 0 means no HTTP answer arrived. The queue relies on this 0 to keep a
        // request for retry.
        if (status == 0)
            return new APIError() { statusCode = 0, name = "NetworkError", message = request.error };

        // Anything outside 200–299 is an error, 304 included.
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

        // Falls back to Unity's error text when the body holds no error object.
        apiError = apiError ?? new APIError() { message = request.error };
        // The real HTTP status always overrides whatever the body said.
        apiError.statusCode = (int)status;

        return apiError;
    }

    #endregion
}
