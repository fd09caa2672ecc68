/*
 * Return a copy of a Color with only alpha replaced: by any value, by 0 for transparent or by 1
 * for opaque.
 */
using UnityEngine;

public static class ColorExtensions
{
    public static Color WithAlpha(this Color color, float alpha)
    {
        return new Color(
            color.r,
            color.g,
            color.b,
            alpha
        );
    }

    public static Color Transparent(this Color color)
    {
        return color.WithAlpha(0);
    }

    public static Color Opaque(this Color color)
    {
        return color.WithAlpha(1);
    }
}
