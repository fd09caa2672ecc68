/*
 * Formats integers for display: scores with group separators and no decimals, and coins rounded
 * down to whole thousands or millions.
 */
using UnityEngine;

public static class IntExtensions
{
    public static string ToScoreString(this int score)
    {
        return score.ToString("N0");
    }

    public static string ToCoinsString(this int coins)
    {
        if(coins < 1000)
        {
            return coins.ToString();
        }

        if(coins >= 1000 && coins < 1000000)
        {
            // 1999 gives "1K" and 2500000 gives "2M". Values under 1000, negatives included, are
            // printed in full.
            return string.Format("{0:#}K", Mathf.FloorToInt(coins / 1000.0f));
        }

        return string.Format("{0:#}M", Mathf.FloorToInt(coins / 1000000.0f));
    }
}
