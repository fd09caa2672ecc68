/*
 * Sends an Android ACTION_SEND intent with the image/jpeg type and a file URI to a JPEG under
 * /assets/Resources/sprites, started from Unity's current activity. It uses Android's Java bridge,
 * so it only works in an Android build.
 */
using UnityEngine;

public class Share : MonoBehaviour
{

    public void ShareImg()
    {
        AndroidJavaClass intentCls = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent");
        intent.Call<AndroidJavaObject>("setAction", intentCls.GetStatic<string>("ACTION_SEND"));

        AndroidJavaClass uriCls = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject uri = uriCls.CallStatic<AndroidJavaObject>("parse", "file:///assets/Resources/sprites/noLoadKit.jpg");
        intent.Call<AndroidJavaObject>("putExtra", intentCls.GetStatic<string>("EXTRA_STREAM"), uri);
        intent.Call<AndroidJavaObject>("setType", "image/jpeg");
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", intent);
    }
}
