/*
 * Turns a date into the current culture's short date string without its year. The year digits are
 * removed first, then any leading or trailing '/', '-' or '.' left beside them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class DateExtensions
{
    public static string ToDayMonthString(this DateTime date) {
        string dateString = date.ToShortDateString();

        string yearString = date.Year + String.Empty;
        int yearIndex = dateString.IndexOf(yearString);
        if (yearIndex >= 0) {
            dateString = dateString.Remove(yearIndex, yearString.Length);
        }

        return dateString.Trim(new char[] { '/', '-', '.' });
    }
}
