/*
 * Converts between duration strings such as "P3D" or "PT5M" and a number plus a unit name, and
 * deep-copies objects. The two parse methods scan a string the same way: they collect the first
 * run of digits and stop at the letter after it. DurationToStandard reverses them, using the same
 * unit names that GetTypeFromChar returns.
 */
namespace DorisDesktop
{
    public static class Utils
    {
        /// <summary>
        /// Returns the number before the first designator letter, e.g. "P3D": 'P' is skipped
        /// because no digit has been seen yet, then 3 is read, and 'D' returns 3. If the string has
        /// any other character or has no letter after the digits, the result is 0.
        /// </summary>
        public static int DurationFromStandardGetValue(string s)
        {
            // -1 means no digit seen yet, so letters before the number are skipped.
            int value = -1;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c >= 'A' && c < 'Z' || c >= 'a' && c < 'z')
                {
                    if (value != -1)
                    {
                        return value;
                    }
                }
                else if (c >= '0' && c <= '9')
                {
                    if (value == -1)
                    {
                        value = int.Parse(c.ToString());
                    }
                    else
                    {
                        value = value * 10 + int.Parse(c.ToString());
                    }
                }
                else
                {
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the unit name of the first designator after the number, e.g. "PT5M": 'T' clears
        /// isPeriod, 5 is read, and 'M' gives "Minutes", while "P2M" gives "Months". It returns
        /// "null" when the string has another character or no unit letter.
        /// </summary>
        public static string DurationFromStandardGetType(string s)
        {
            int value = -1;
            bool isPeriod = true;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c >= 'A' && c < 'Z' || c >= 'a' && c < 'z')
                {
                    // 'T' is checked before the value test, so a T that comes before the digits
                    // marks the time part.
                    if (s[i] == 'T') isPeriod = false;
                    if (value != -1)
                    {
                        return GetTypeFromChar(s[i], isPeriod);
                    }
                }
                else if (c >= '0' && c <= '9')
                {
                    if (value == -1)
                    {
                        value = int.Parse(c.ToString());
                    }
                    else
                    {
                        value = value * 10 + int.Parse(c.ToString());
                    }
                }
                else
                {
                    return "null";
                }
            }
            return "null";
        }

        /// <summary>
        /// 'M' is ambiguous: it means months in the date part and minutes after the T.
        /// </summary>
        public static string GetTypeFromChar(char c, bool isPeriod)
        {
            if (c == 'Y') return "Years";
            if (c == 'M' && isPeriod == true) return "Months";
            if (c == 'W') return "Weeks";
            if (c == 'D') return "Days";
            if (c == 'H') return "Hours";
            if (c == 'M' && isPeriod == false) return "Minutes";
            if (c == 'S') return "Seconds";
            return "null";
        }

        /// <summary>
        /// For example, 5 and "Hours" give "PT5H"; time units get the T prefix. Unknown, "null" or
        /// an unlisted type gives an empty string.
        /// </summary>
        public static string DurationToStandard(int value, string type)
        {
            if (type == "Unknown" || type == "null")
            {
                return "";
            }
            else if (type == "Years")
            {
                return "P" + value.ToString() + "Y";
            }
            else if (type == "Months")
            {
                return "P" + value.ToString() + "M";
            }
            else if (type == "Weeks")
            {
                return "P" + value.ToString() + "W";
            }
            else if (type == "Days")
            {
                return "P" + value.ToString() + "D";
            }
            else if (type == "Hours")
            {
                return "PT" + value.ToString() + "H";
            }
            else if (type == "Minutes")
            {
                return "PT" + value.ToString() + "M";
            }
            else if (type == "Seconds")
            {
                return "PT" + value.ToString() + "S";
            }
            return "";
        }

        /// <summary>
        /// Copies obj by serializing it to JSON and deserializing it again, so the copy holds only
        /// what System.Text.Json writes and reads back.
        /// </summary>
        public static T DeepClone<T>(T obj)
        {
            var options = new System.Text.Json.JsonSerializerOptions() { WriteIndented = true };
            return System.Text.Json.JsonSerializer.Deserialize<T>(System.Text.Json.JsonSerializer.Serialize(obj, options), options);
        }
    }
}
