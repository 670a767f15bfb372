using System;

namespace Calibration
{
    internal static class Helper
    {
        //Returns the trimmed field at a 0-based column; the part that is there when the line ends inside it, "" when it ends before it.
        internal static string ParseSubstringFromLine(string line, int start, int length)
        {
            if (line == null || start >= line.Length)
                return "";
            return line.Substring(start, Math.Min(length, line.Length - start)).Trim();
        }

        internal static int? ParseInt32FromString(string text)
        {
            int value;
            if (int.TryParse(text, out value))
                return value;
            return null;
        }

        internal static double? ParseDoubleFromString(string text)
        {
            double value;
            if (double.TryParse(text, out value))
                return value;
            return null;
        }
    }
}
