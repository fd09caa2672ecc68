/*
 * Crops a texture to a centred square or resizes it by nearest-neighbour sampling. Each call
 * returns a new Texture2D, and the source must be readable for GetPixel.
 */
using UnityEngine;

public static class Texture2DExtensions
{
    public static Texture2D AsRect(this Texture2D texture)
    {
        int size = Mathf.Min(texture.width, texture.height);
        // Centres the crop: a 200x100 texture gives size 100, originX 50 and originY 0.
        int originX = (texture.width - size) / 2;
        int originY = (texture.height - size) / 2;
        Color[] pixels = new Color[size * size];

        for (int i = 0; i < size * size; i++)
        {
            int x = originX + i % size;
            int y = originY + i / size;
            pixels[i] = texture.GetPixel(x, y);
        }

        Texture2D result = new Texture2D(size, size);
        result.SetPixels(pixels);
        result.Apply();

        return result;
    }

    public static Texture2D ResizeAsRect(this Texture2D texture, int size)
    {
        Texture2D sampleTexture = texture.AsRect();
        Texture2D result = new Texture2D(size, size);

        // With a 100-pixel crop and size 50, scale is 2, so output pixel (10, 7) reads crop pixel
        // (20, 14). The temporary crop is destroyed afterwards.
        float scale = (float) sampleTexture.width / size;
        Color[] pixels = new Color[size * size];

        for (int i = 0; i < pixels.Length; i++)
        {
            int x = i % size;
            int y = i / size;

            int sampleX = Mathf.FloorToInt(x * scale);
            int sampleY = Mathf.FloorToInt(y * scale);

            pixels[i] = sampleTexture.GetPixel(sampleX, sampleY);
        }

        result.SetPixels(pixels);
        result.Apply();
        Object.Destroy(sampleTexture);

        return result;
    }
}
