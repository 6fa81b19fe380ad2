/*
 * Static text helpers: split a mixed-case identifier into words, format whole seconds as a clock
 * string, and shorten large counts with thousand-based suffixes.
 */
using UnityEngine;

public class Generators
{
    public static string SplitCamelCase(string inputString)
    {
        if (inputString.Length == 0) return string.Empty;

        string workingString = string.Empty + inputString[0];
        string upperString = inputString.ToUpper();

        for (int i = 1; i < inputString.Length; i++)
        {
            // Any character that ToUpper leaves unchanged counts as a word start, so digits and
            // punctuation also get a space: "Level2" becomes "Level 2".
            if (inputString[i] == upperString[i])
                workingString += " ";

            workingString += inputString[i];
        }

        return workingString;
    }

    public static string TimeToString(int time)
    {
        int workingTime = time;
        int hours = workingTime / 3600;
        workingTime -= hours * 3600;

        int min = workingTime / 60;
        int sec = workingTime - min * 60;

        string timeStr = string.Empty;
        if (hours > 0)
            timeStr += hours.ToString() + ":";

        // Example: 3725 gives "1:02:05"; 65 gives "01:05", with no hour field.
        timeStr += min.ToString("00") + ":";

        timeStr += sec.ToString("00");

        return timeStr;
    }

    public static string SudCountToString(double count)
    {
        count = System.Math.Floor(count);
        double modifiedCount = 0;
        string[] suffixes = new string[] { string.Empty, "k", "M", "B", "T", "P", "E", "Z", "Y", "AA", "BB", "CC", "DD", "EE", "FF", "GG", "HH", "II", "JJ", "KK" };
        string suffix = string.Empty;
        bool clean = false;

        if (count >= 10000)
        {
            // Walks from the largest suffix down to find the biggest power of 1000 not above
            // count. Example: 12345 picks "k" and gives "12.345k"; 20000 divides evenly and gives
            // "20k".
            for (int i = suffixes.Length - 1; i >= 0; i--)
            {
                double threshold = System.Math.Pow(10, i * 3);
                if (count >= threshold)
                {
                    modifiedCount = count / threshold;
                    suffix = suffixes[i];
                    double rem = count % threshold;
                    clean = rem == 0;
                    break;
                }
            }
        }
        else
        {
            // Below 10000 the floored value is printed as is, with no suffix.
            modifiedCount = count;
        }

        if (string.IsNullOrEmpty(suffix))
            return modifiedCount.ToString();

        if (clean)
            return ((int)modifiedCount) + suffix;

        return modifiedCount.ToString("0.000") + suffix;
    }
}
