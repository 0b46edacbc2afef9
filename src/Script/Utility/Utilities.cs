using System;
using System.Globalization;

public static class Utilities
{
    private static readonly string[] units = { "", "K", "M", "B", "T" };

    // 950, 1.2K, 3.4M, 5B, 6.7T, then aa, ab ... az, ba ...
    public static string ConvertCash(double cash)
    {
        var unit = cash < 1000 ? 0 : (int)Math.Floor(Math.Log10(cash) / 3);
        cash /= Math.Pow(10, unit * 3);
        var value = unit == 0 ? Math.Floor(cash) : Math.Floor(Math.Round(cash * 10, 6)) / 10;
        var suffix = unit < units.Length ? units[unit] : "" + (char)('a' + (unit - 5) / 26) + (char)('a' + (unit - 5) % 26);
        return value.ToString(CultureInfo.InvariantCulture) + suffix;
    }

    // 05:00 under an hour, 01:02:03 from an hour on.
    public static string ConvertTime(int seconds)
    {
        if (seconds < 3600)
            return string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);

        return string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
    }

    // Whole seconds from a time written by DateTime.Now.ToString() until now; 0 for none.
    public static int GetOfflineTime(string time)
    {
        if (string.IsNullOrEmpty(time))
            return 0;

        return (int)(DateTime.Now - DateTime.Parse(time)).TotalSeconds;
    }
}
