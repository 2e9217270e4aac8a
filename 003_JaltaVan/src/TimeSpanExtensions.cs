/*
 * Countdown text for a time span: "hh:mm:ss" with the hours running past 24, or with the whole
 * days split off ("2d 03:00:59") once more than a day is left. A span below zero reads as zero.
 */
using System;

public static class TimeSpanExtensions
{
    public static string ToReadableString(this TimeSpan lSpan)
    {
        if (lSpan < TimeSpan.Zero)
        {
            lSpan = TimeSpan.Zero;
        }
        return string.Format("{0:00}:{1:00}:{2:00}", (int)lSpan.TotalHours, lSpan.Minutes, lSpan.Seconds);
    }

    public static string ToReadableStringWithDays(this TimeSpan lSpan)
    {
        if (lSpan.TotalDays <= 1.0)
        {
            return lSpan.ToReadableString();
        }
        return string.Format("{0}d {1:00}:{2:00}:{3:00}", lSpan.Days, lSpan.Hours, lSpan.Minutes, lSpan.Seconds);
    }
}
