// Stands in for the NativeGallery plugin: the device's picture gallery, used by RegisterController.
// A pick calls back on a later frame with the path of the picture the host put in the gallery, or null when there is none.
using UnityEngine;

public static class NativeGallery
{
    public delegate void MediaPickCallback(string path);

    // Stand-in's own: the picture the host (a test, a try) put in the gallery
    static string _picture;

    public static void PutPicture(string path)
    {
        _picture = path;
    }

    public static void GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*", int maxSize = -1)
    {
        string path = _picture;
        Engine.NextFrame(() => callback?.Invoke(path));
    }
}
