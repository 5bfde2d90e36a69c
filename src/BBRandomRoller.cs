/*
 * Rolls dice notation: whitespace is stripped and letters lowercased, rollPattern checks the whole
 * string, then termPattern walks each signed term, adding constants and rolling dice one at a
 * time. Anything that fails the check logs a warning and returns 0.
 */
using UnityEngine;
using System.Globalization;
using System.Text.RegularExpressions;

// Rolls dice written in dice notation: "2d6+1", "d20", "3d6-2", "1d4+1d6", or a plain number.
public static class BBRandomRoller
{
    private static Regex rollPattern = new Regex(@"^[+-]?(\d*d\d+|\d+)([+-](\d*d\d+|\d+))*$");
    private static Regex termPattern = new Regex(@"([+-]?)(?:(\d*)d(\d+)|(\d+))");

    public static int rollWithDice(string dice)
    {
        string roll = Regex.Replace(dice, @"\s", string.Empty).ToLower();

        if (!rollPattern.IsMatch(roll))
        {
            Debug.LogWarning("BBRandomRoller: cannot roll '" + dice + "'");
            return 0;
        }

        int total = 0;
        foreach (Match term in termPattern.Matches(roll))
        {
            int sign = (term.Groups[1].Value == "-") ? -1 : 1;

            if (term.Groups[4].Success)
            {
                total += sign * int.Parse(term.Groups[4].Value, CultureInfo.InvariantCulture);
                continue;
            }

            // A missing count means one die; for "3d6-2", three rolls of 1..6 and then -2 give a
            // total from 1 to 16.
            int count = (term.Groups[2].Value == string.Empty) ? 1 : int.Parse(term.Groups[2].Value, CultureInfo.InvariantCulture);
            int sides = int.Parse(term.Groups[3].Value, CultureInfo.InvariantCulture);
            for (int i = 0; i < count; i++)
            {
                // The int overload of Range excludes its maximum, hence sides + 1.
                total += sign * UnityEngine.Random.Range(1, sides + 1);
            }
        }

        return total;
    }
}
