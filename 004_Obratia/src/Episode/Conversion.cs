/*
 * Converts between second counts and "HH:MM:SS" text, parses loose boolean text, and reads numbers
 * from strings that use either decimal separator. The integer parsers build on StringToDouble.
 * Failures are signalled by fixed return values instead of exceptions.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;


namespace Obratia.Episode
{
    public static class Conversion
    {
        /// <summary>
        /// Turns a second count into "HH:MM:SS.ss". A null input counts as 0 and gives
        /// "00:00:00.00". A negative value or 24 hours or more gives null, and unparsable text
        /// gives string.Empty.
        /// </summary>
        public static string DoubleStringToTimeString(string s)
        {
            try
            {
                double duration;

                if (s == null)
                {
                    duration = 0;
                }
                else
                {
                    // Commas become dots before parsing with the invariant culture.
                    s = s.Replace(",", ".");
                    duration = Convert.ToDouble(s, CultureInfo.InvariantCulture);

                    if (duration < 0 || duration == Double.MinValue || duration == Double.MaxValue)
                        return null;
                }

                // Example: "3725,5" becomes 3725.5, so hours = 1; the remaining 125.5 gives min =
                // 2 and sec = 5.5, formatted as "01:02:05.50".
                int hours = (int)(duration / (60 * 60));
                if (hours != 0)
                    duration = duration - hours * 60 * 60;
                int min = (int)(duration / (60));
                if (min != 0)
                    duration = duration - min * 60;
                double sec = duration;

                if (hours > 23)
                    return null;

                return string.Format("{0:D2}:{1:D2}:{2:00.00}", hours, min, sec);
            }
            catch 
            { 
                return string.Empty;
            }
        }

        /// <summary>
        /// Parses "H:M:S" back into a second count written with the current culture. A null input
        /// gives "-1", and any parse failure, including fewer than three parts, gives "0.0".
        /// </summary>
        public static string TimeStringToDoubleString(string s)
        {
            if (s == null)
            {
                return "-1";
            }

            try
            {
                string separator = ":";
                char[] sep = separator.ToCharArray();
                string[] splitted = null;

                // Blanks become zeros and a trailing colon gets a zero, so partly filled text such
                // as "01:02:" is read as "01:02:0".
                s = s.Replace(" ", "0");
                if (s.EndsWith(":"))
                    s += "0";

                splitted = s.Split(sep);

                double secs = System.Convert.ToDouble(splitted[2]);
                int mins = System.Convert.ToInt32(splitted[1]);
                int hours = System.Convert.ToInt32(splitted[0]);

                // At most one minute and one hour are carried. Example: "00:59:75" becomes 60
                // minutes and 15 seconds, then 1 hour and 0 minutes, which is 3615.
                if (secs >= 60)
                {
                    mins += 1;
                    secs -= 60;
                }

                if (mins >= 60)
                {
                    hours += 1;
                    mins -= 60;
                }
                // Hours are clamped rather than rejected, so "24:00:00" is read as 23 hours, which
                // is 82800.
                if (hours > 23)
                    hours = 23;

                double value = secs + (60 * mins) + (3600 * hours);
                return value.ToString();
            }
            catch 
            {
                return "0.0";
            }
        }

        public static double TimeStringToDouble(string s)
        {
            string temp = TimeStringToDoubleString(s);
            double d = 0;
            // This parses with the current culture, matching the ToString in
            // TimeStringToDoubleString, so a null input yields -1.
            bool ok = Double.TryParse(temp, out d);

            if (ok)
                return d;

            return 0.0;
        }

        public static bool StringToBoolean(string s)
        {
            bool flag = false;

            if (s != null && s.Length > 0)
            {
                // Words and letters are matched case-insensitively; null, empty or any other text
                // gives false.
                if (s.ToLower().Equals("true") || s.ToLower().Equals("t") || s.Equals("1") || s.ToLower().Equals("yes") || s.ToLower().Equals("y"))
                {
                    flag = true;
                }
            }

            return flag;
        }

        public static string BooleanToIntString(bool b)
        {
            string ret = "0";

            if (b)
            {
                ret = "1";
            }

            return ret;
        }

        public static double StringToDouble(string s)
        {
            double d = 0;
            string t = string.Empty;
            if (s != null)
            {
                try
                {
                    
                    // Both '.' and ',' are first turned into the current decimal separator.
                    // Everything other than digits, signs, exponent letters and that separator is
                    // then removed. Example: "12,5 kg" becomes 12.5.
                    string ds = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                    s = s.Replace(".", ds);
                    s = s.Replace(",", ds);
                    s = Regex.Replace(s, "[^-+0123456789eE" + ds + "]", "");
                    if (s == "-" || s == ds)
                    {
                        return 0;
                    }

                    if (s.Length > 0)
                    {
                        s = Regex.Replace(s, "[^-+0123456789eE" + ds + "]", "");
                        // Normalizing to '.' lets the invariant parse below work whatever the
                        // current separator is. More than one separator, as in "1.234,5", gives 0.
                        s = s.Replace(",", ".");
                        int foundKomma = 0;
                        for (int i = 0; i < s.Length; i++)
                        {
                            if (s[i] == '.')
                            {
                                foundKomma++;
                            }
                        }
                        if (foundKomma > 1)
                        {
                            return 0;
                        }

                        d = Convert.ToDouble(s, CultureInfo.InvariantCulture);
                    }
                }
                catch
                {
                    // Leftovers that still fail to parse, such as "1-2", give 0.
                    return 0; ;
                }
            }

            return d;
        }

        public static Int16 StringToInt16(string s)
        {
            Int16 ret = 0;

            if (s != null && s.Length > 0)
            {
                try
                {
                    // Convert.ToInt16 rounds to the nearest value, with ties going to the even one
                    // ("2.5" gives 2, "3.5" gives 4). An out-of-range value such as "40000"
                    // overflows and gives 0.
                    ret = Convert.ToInt16(StringToDouble(s));
                }
                catch { return 0; }
            }

            return ret;
        }

        public static Int32 StringToInt32(string s)
        {
            Int32 ret = 0;

            if (s != null && s.Length > 0)
            {
                try
                {
                    // Rounding works as in StringToInt16; values outside the Int32 range give 0.
                    ret = Convert.ToInt32(StringToDouble(s));
                }
                catch { return 0; }
            }

            return ret;
        }
    }
}
