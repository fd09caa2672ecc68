/*
 * Serializable stats: a timestamp, a new-kits flag, and the current season's number and time left.
 */
using System;

[Serializable]
public class StatsData
{
    [Serializable]
    public class Season
    {
        public int number;
        // Milliseconds until the season ends
        public long endsIn;
    }

    public long timestamp;
    public bool hasNewKits;
    public Season currentSeason;
}
