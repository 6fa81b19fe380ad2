/*
 * Formats durations, large numbers and roman numerals as text. SudCountToString shortens a number
 * to a few digits plus a symbol, and also returns the symbol and its spoken name. Up to 10^35 it
 * uses thousand-based suffixes up to Dc; from 10^36 it builds a symbol from a unit prefix and a
 * decade suffix. The symbol-to-name dictionaries are static and filled on the first call, so later
 * calls read the same shared tables. TimeToString shows hours and minutes, minutes and seconds, or
 * seconds alone, depending on the size of the value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FormattingHelpers
{
    public static string SplitCamelCase(string inputString)
    {
        if (inputString.Length == 0) return string.Empty;

        string workingString = string.Empty + inputString[0];
        string upperString = inputString.ToUpper();

        for (int i = 1; i < inputString.Length; i++)
        {
            // As in Generators.SplitCamelCase, any character that ToUpper leaves unchanged gets a
            // space before it, digits included.
            if (inputString[i] == upperString[i])
                workingString += " ";

            workingString += inputString[i];
        }

        return workingString;
    }

    public static string TimeToString(double time, bool addNewLine = false)
    {
        double workingTime = time;
        int hours = (int)(workingTime / 3600);
        workingTime -= hours * 3600;

        int min = (int)(workingTime / 60);
        int sec = (int)(workingTime - min * 60);

        // This is only used when hours and minutes are both zero. workingTime still includes the
        // minutes, but then it is under 60, so this is the fractional second.
        double earlySec = workingTime - sec;

        string timeStr = string.Empty;
        
        if (hours > 0)
        {
            timeStr += hours.ToString() + "h";
            if (addNewLine)
                timeStr += "\n";
            else
                timeStr += " ";
        }

        // Once hours show, minutes always follow, even when zero: 3600 gives "1h 0m", and 3725
        // gives "1h 2m" with no seconds.
        if (hours > 0 || min > 0)
        {
            timeStr += min.ToString() + "m";
        }

        if (hours == 0)
        {
            // Minutes with seconds: 125 gives "2m 5s", or 2m and 5s on separate lines with
            // addNewLine.
            if (!string.IsNullOrEmpty(timeStr))
            {
                if (addNewLine) timeStr += "\n";
                else timeStr += " ";
                timeStr += sec.ToString() + "s";
            }
            else if (!addNewLine && earlySec > 0)
            {
                // Under a minute, with a fraction and no line break, one decimal is kept: 12.5
                // gives "12.5s".
                double roundedSec = earlySec + sec;
                timeStr += roundedSec.ToString("0.0") + "s";
            }
            else
            {
                // Covers whole seconds under a minute, or any seconds when addNewLine is set; 12.5
                // then gives "12s".
                timeStr += sec.ToString() + "s";
            }
        }

        return timeStr;
    }

    /// <summary>
    /// Set on the first SudCountToString call so the dictionaries are filled only once.
    /// </summary>
    private static bool _Initialized = false;

    /// <summary>
    /// These map unit symbols to name parts and magnitude symbols to full names. The name returned
    /// by SudCountToString joins one of each.
    /// </summary>
    public static Dictionary<string, string> Prefixes = new Dictionary<string, string>();
    public static Dictionary<string, string> Suffixes = new Dictionary<string, string>();

    public static string SudCountToString(Quadruple.Quad count, out string symbol, out string name, bool canShowDecimals = false)
    {
        Quadruple.Quad modifiedCount = 0;
        // fPrefixes index i adds 3i digits on top of a base magnitude. fSuffixes index i stands
        // for 10^(3i), and vSuffixes index f, from 1, stands for 10^(33+30f).
        string[] fPrefixes = new string[] { string.Empty,   "U",     "D",     "T",         "Qa",      "Qi",     "Sx",    "Sp",   "Oc",    "No" };
        string[] fSuffixes = new string[] { string.Empty,   "K",    "M",    "B",    "T",    "Qa",    "Qi",    "Sx",    "Sp",    "Oc",    "No",   "Dc" };
        string[] vSuffixes = new string[] { string.Empty,"Vi", "Tg", "Qd", "Qq", "Sg", "St", "Og", "Ng", "Cn" };
        string prefix = string.Empty;
        string suffix = string.Empty;
        string decimals = "0.000";
        bool clean = false;

        if (!_Initialized)
        {
            _Initialized = true;
            foreach (var s in fSuffixes)
            {
                // Empty entries hit no case and are not added. fPrefixes and fSuffixes share
                // symbols such as "T", and each set goes into its own dictionary, since
                // Dictionary.Add throws on a duplicate key.
                if (s != null) switch (s)
                    {
                        case "K":
                            Suffixes.Add(s, "Thousand");
                            break;
                        case "M":
                            Suffixes.Add(s, "Million");
                            break;
                        case "B":
                            Suffixes.Add(s, "Billion");
                            break;
                        case "T":
                            Suffixes.Add(s, "Trillion");
                            break;
                        case "Qa":
                            Suffixes.Add(s, "Quadrillion");
                            break;
                        case "Qi":
                            Suffixes.Add(s, "Quintillion");
                            break;
                        case "Sx":
                            Suffixes.Add(s, "Sextillion");
                            break;
                        case "Sp":
                            Suffixes.Add(s, "Septillion");
                            break;
                        case "Oc":
                            Suffixes.Add(s, "Octillion");
                            break;
                        case "No":
                            Suffixes.Add(s, "Nonillion");
                            break;
                        case "Dc":
                            Suffixes.Add(s, "Decillion");
                            break;
                    }

            }
            foreach (var s in vSuffixes)
            {
                if (s != null) switch (s)
                    {
                        case "Vi":
                            Suffixes.Add(s, "Vigintillion");
                            break;
                        case "Tg":
                            Suffixes.Add(s, "Trigintillion");
                            break;
                        case "Qd":
                            Suffixes.Add(s, "Quadragintillion");
                            break;
                        case "Qq":
                            Suffixes.Add(s, "Quinquagintillion");
                            break;
                        case "Sg":
                            Suffixes.Add(s, "Sexagintillion");
                            break;
                        case "St":
                            Suffixes.Add(s, "Septuagintillion");
                            break;
                        case "Og":
                            Suffixes.Add(s, "Octogintillion");
                            break;
                        case "Ng":
                            Suffixes.Add(s, "Nonagintillion");
                            break;
                        case "Cn":
                            Suffixes.Add(s, "Centillion");
                            break;
                    }

            }
            foreach (var s in fPrefixes)
            {
                if (s != null) switch (s)
                    {
                        case "U":
                            Prefixes.Add(s, "Un");
                            break;
                        case "D":
                            Prefixes.Add(s, "Du");
                            break;
                        case "T":
                            Prefixes.Add(s, "Tre");
                            break;
                        case "Qa":
                            Prefixes.Add(s, "Quattuor");
                            break;
                        case "Qi":
                            Prefixes.Add(s, "Quingua");
                            break;
                        case "Sx":
                            Prefixes.Add(s, "Ses");
                            break;
                        case "Sp":
                            Prefixes.Add(s, "Septem");
                            break;
                        case "Oc":
                            Prefixes.Add(s, "Octo");
                            break;
                        case "No":
                            Prefixes.Add(s, "Novem");
                            break;
                    }

            }
        }

        //Log the count
        var value = Quadruple.Quad.Truncate(Quadruple.Quad.Log(count) / Quadruple.Quad.Log(10));

        // value is the base-10 exponent, the digit count minus one, so 12345 gives 4. From 36 on,
        // factor picks the decade block. For exponents 36–62, power is 33 and the suffix is Dc.
        // Above that, power is 33+30×factor with suffix vSuffixes[factor], and a factor past the
        // table gives "??".
        if (value >= 36) //If scientific notation, 10^36 (uD) and higher
        {
            Quadruple.Quad power = 0;
            Quadruple.Quad subVal = 0;
            Quadruple.Quad factor = Quadruple.Quad.Truncate((value - 33) / 30);
            power = 33 + factor * 30;
            if (power < 63)
            {
                suffix = fSuffixes[fSuffixes.Length - 1];
            }
            else
            {
                suffix = factor >= vSuffixes.Length ? "??" : vSuffixes[(int)(long)factor];
            }
            // The digits above power, in steps of three, choose the prefix. Example: 10^40 has
            // value 40, power 33, subVal 7 and prefix index 2 ("D"). The symbol is "DDc", the name
            // "DuDecillion", and the count is divided by 10^39 to give 10.
            subVal = Quadruple.Quad.Truncate(value - power);
            int longIndex = (int)(long)(subVal / 3);
            prefix = longIndex >= fPrefixes.Length ? "??" : fPrefixes[longIndex];

            // The divisor is rounded down to the prefix's own power of 1000, so modifiedCount
            // stays from 1 up to below 1000.
            modifiedCount = (count / Quadruple.Quad.Pow(10, (double)(Quadruple.Quad.Truncate(subVal / 3) * 3 + power)));
            var remainder = count % Quadruple.Quad.Pow(10, (double)(Quadruple.Quad.Truncate(subVal / 3) * 3 + power));
            clean = remainder == 0;
        }
        else if (count >= 10000)
        {
            //Between k and uD
            for (int i = fSuffixes.Length - 1; i >= 0; i--)
            {
                // Scans from 10^33 (Dc) down for the largest power of 1000 not above count: 12345
                // gives K and 12.345, and an exact multiple such as 20000 is flagged clean.
                var threshold = Quadruple.Quad.Pow(10, i * 3);
                if (count >= threshold)
                {
                    modifiedCount = count / threshold;
                    suffix = fSuffixes[i];
                    var rem = count % threshold;
                    clean = rem == 0;
                    break;
                }
            }
        }
        else
        {
            //Under 10k, count as it is
            modifiedCount = count;
        }

        // clean is only set in the suffix branches, where modifiedCount is below 1000, so the int
        // cast through long holds it.
        double finalVal = clean ? (int)(long)modifiedCount : (double)modifiedCount;

        if (string.IsNullOrEmpty(suffix))
        {
            // Under 10000 no suffix is used, and symbol and name are empty. N0 rounds to a whole
            // number with group separators, while the other branch floors first. With comma
            // grouping, 9999.7 gives "10,000" here but "9,999" there.
            if (canShowDecimals)
            {
                name = string.Empty;
                symbol = string.Empty;
                return finalVal.ToString("N0");
            }
            else
            {
                var floorVal = Mathf.FloorToInt((float)finalVal);
                name = string.Empty;
                symbol = string.Empty;
                return floorVal.ToString("N0");
            }
        }

        string suffixStr = string.Empty;
        bool foundSuffix = Suffixes.TryGetValue(suffix, out suffixStr);

        string prefixStr = string.Empty;
        bool foundPrefix = Prefixes.TryGetValue(prefix, out prefixStr);

        // TryGetValue leaves prefixStr null for an empty or "??" prefix, which concatenation
        // treats as empty. An unknown suffix shows as "??" in the name.
        name = prefixStr + (foundSuffix ? suffixStr : "??");
        symbol = prefix + suffix;

        if (!clean)
        {
            // Keeps about four significant digits by cutting the integer digit count of
            // modifiedCount, less one, from the end of "0.000". Example: 12.345 gives "0.00" and
            // 123.4 gives "0.0"; values from 1 to 9 keep three decimals.
            string[] split = modifiedCount.ToString().Split('.');
            int dif = split[0].Length - 1;
            decimals = decimals.Remove(decimals.Length - dif, dif);
        }
        else
        {
            // Clean values print with two zero decimals: 20000 gives "20.00" with symbol K.
            decimals = "0.00";
        }

        return finalVal.ToString(decimals);
    }
    public static string IntToRomanNumeral(int number)
    {
        String roman = string.Empty;
        int workingNumber = number;
        int[] numberMagnitude = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        string[] letters = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

        // Greedy: each pass appends the largest value that fits, subtractive pairs included.
        // Example: 1994 takes M, CM, XC and IV, giving "MCMXCIV". Zero and negative numbers return
        // an empty string.
        while (workingNumber > 0)
        {
            bool foundValue = false;
            for (int i = 0; i < numberMagnitude.Length && !foundValue; i++)
            {

                if (workingNumber >= numberMagnitude[i])
                {
                    roman += letters[i];
                    workingNumber -= numberMagnitude[i];
                    foundValue = true;
                }
            }
            if (!foundValue)
            {
                Debug.LogWarning("Problem converting roman numeral");
                break;
            }
        }

        return roman;
    }
}
