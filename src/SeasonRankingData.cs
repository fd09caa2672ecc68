/*
 * Serializable shape of a season ranking; StartDate and EndDate parse the season's date strings
 * again on every read.
 */
using System;
using System.Globalization;

[Serializable]
public class SeasonRankingData
{
    [Serializable]
    public class Season
    {
        public int number;
        // ISO 8601 dates
        public string startDate;
        public string endDate;
        public RankItemData[] seasonRankings;

        public DateTime StartDate
        {
            get { return ParseDate(startDate); }
        }

        public DateTime EndDate
        {
            get { return ParseDate(endDate); }
        }

        static DateTime ParseDate(string date)
        {
            // A date without a zone is taken as UTC, and one with an offset is converted to UTC; a
            // malformed string throws.
            return DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }

    public int seasonCount;
    public Season season;
}
