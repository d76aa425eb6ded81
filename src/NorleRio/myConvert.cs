/*
 * Converts values read from the database or passed in by callers into .NET types. Every
 * culture-sensitive conversion uses the invariant culture, so "1.5" parses the same way on any
 * machine. The numeric and date conversions also treat an empty string as empty, while text,
 * boolean and byte conversions treat only null and DBNull that way.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;

namespace NorleRio
{
    /// <summary>
    /// Conversions of database values: null and DBNull give the type's empty value.
    /// </summary>
    public static class myConvert
    {
        private static bool IsEmpty(object o)
        {
            return o == null || o is DBNull;
        }

        // Numbers and dates also read an empty string as empty.
        private static bool IsBlank(object o)
        {
            // A non-string gives null from the as-cast, which is not equal to "", so only an
            // actual empty string counts; a string of spaces is not blank and reaches Convert.
            return IsEmpty(o) || o as string == string.Empty;
        }

        public static string ToString(object o)
        {
            return IsEmpty(o) ? string.Empty : Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        public static bool ToBoolean(object o)
        {
            if (IsEmpty(o)) return false;
            // Strings are trimmed and only "1" or "true" in any case give true, so " TRUE " is
            // true and "0", "yes" or "x" give false rather than throwing.
            if (o is string) return ((string)o).Trim() == "1" || ((string)o).Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
            return Convert.ToBoolean(o, CultureInfo.InvariantCulture);
        }

        public static double ToDouble(object o)
        {
            return IsBlank(o) ? 0d : Convert.ToDouble(o, CultureInfo.InvariantCulture);
        }

        public static decimal ToDecimal(object o)
        {
            return IsBlank(o) ? 0m : Convert.ToDecimal(o, CultureInfo.InvariantCulture);
        }

        public static int ToInt32(object o)
        {
            // Convert.ToInt32 rounds a double to even (2.5 gives 2, 3.5 gives 4), but the string
            // "2.5" throws FormatException.
            return IsBlank(o) ? 0 : Convert.ToInt32(o, CultureInfo.InvariantCulture);
        }

        public static long ToInt64(object o)
        {
            return IsBlank(o) ? 0L : Convert.ToInt64(o, CultureInfo.InvariantCulture);
        }

        public static DateTime ToDateTime(object o)
        {
            return IsBlank(o) ? DateTime.MinValue : Convert.ToDateTime(o, CultureInfo.InvariantCulture);
        }

        public static byte[] ToByteArray(object o)
        {
            return IsEmpty(o) ? new byte[0] : (byte[])o;
        }

        public static int ToInt(string s)
        {
            return ToInt(s, 0);
        }

        public static int ToInt(string s, int defValue)
        {
            int v;
            // Integer style allows surrounding whitespace and a leading sign only: " -12 " gives
            // -12, while "1,200", "1.0" and null give defValue.
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defValue;
        }

        public static string ByteArrayToString(byte[] bytes)
        {
            // Two uppercase hex digits per byte: {0x0A, 0xFF} gives "0AFF".
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// One array a row, one string a column.
        /// </summary>
        public static string[][] DataTableToStringArray(DataTable dt)
        {
            string[][] res = new string[dt.Rows.Count][];
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                res[r] = new string[dt.Columns.Count];
                for (int c = 0; c < dt.Columns.Count; c++)
                    res[r][c] = ToString(dt.Rows[r][c]);
            }
            return res;
        }
    }
}
