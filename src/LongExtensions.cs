/*
 * Formats a duration in milliseconds as "(Xd Yh Zm)" and drops leftover seconds. For example,
 * 90,061,000 ms is 1 day, 1 hour and 61,000 ms, which gives "(1d 1h 1m)".
 */
using UnityEngine;

public static class LongExtensions
{
    public static string GetFormattedRankingDuration(this long timestamp)
    {
        long MILISECONDS_IN_A_DAY = 86400000;
        long MILISECONDS_IN_AN_HOUR = 3600000;
        long MILISECONDS_IN_A_MINUTE = 60000;

        long days = timestamp / MILISECONDS_IN_A_DAY;
        long hours = (timestamp - (days * MILISECONDS_IN_A_DAY)) / MILISECONDS_IN_AN_HOUR;
        long minutes = (timestamp - (days * MILISECONDS_IN_A_DAY) - (hours * MILISECONDS_IN_AN_HOUR)) / MILISECONDS_IN_A_MINUTE;

        return "(" + days + "d " + hours + "h " + minutes + "m)";
    }
}
