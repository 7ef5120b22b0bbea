/*
 * Holds an ISO 8601 style duration as seven separate integer fields, from years down to seconds.
 * It can build one from a string such as P1Y2M3DT4H or from plain numbers, and can write one back
 * out with ToString. The parsing constructor checks that units appear in order and then normalizes
 * them, carrying overflow upward (seconds into minutes, days into weeks, weeks into months, months
 * into years). Comparisons go field by field from Years down, so they rely on that normalization
 * to give sensible answers. Static helpers work on date strings through DateTime.Parse and split a
 * condition text of the form "condition (duration)" into its two parts.
 */
using System;
using System.Text.RegularExpressions;

namespace Expressions.DurationNS
{
    /// <summary>
    /// used for mixed dates of various types
    /// 
    /// </summary>
    [Serializable]
    public class Duration
    {
        /// <summary>
        /// The fields are plain settable integers; only the parsing constructor normalizes them, so
        /// values set here or through the numeric constructor may exceed their usual range (for
        /// example 90 minutes).
        /// </summary>
        public int Years { get; set; }
        public int Months { get; set; }
        public int Weeks { get; set; }
        public int Days { get; set; }
        public int Hours { get; set; }
        public int Minutes { get; set; }
        public int Seconds { get; set; }

        /// <summary>
        /// Constructor with nothing
        /// </summary>
        public Duration()
        {
            InitializeEmpty();
        }
        /// <summary>
        /// Initializes the object
        /// </summary>
        void InitializeEmpty()
        {
            Years = 0;
            Months = 0;
            Weeks = 0;
            Days = 0;
            Hours = 0;
            Minutes = 0;
            Seconds = 0;
        }

        /// <summary>
        /// Constructor with another object
        /// </summary>
        /// <param name="copy"></param>
        public Duration(Duration copy)
        {
            // A null source gives an all-zero duration instead of throwing.
            if (copy == null)
            {
                InitializeEmpty();
                return;
            }
            Years = copy.Years;
            Months = copy.Months;
            Weeks = copy.Weeks;
            Days = copy.Days;
            Hours = copy.Hours;
            Minutes = copy.Minutes;
            Seconds = copy.Seconds;
        }

        //-------------------------------------------------------------------
        // CONSTRUCTORS FROM A STRING
        //  They assume a valid string is passed
        //-------------------------------------------------------------------

        /// <summary>
        /// Constructor from a string
        /// The string is expected to be like PyyyyYmmmmMdddDThhhHmmmmMssS
        /// </summary>
        /// <param name="s">String ot use in the constructor</param>
        public Duration(string s)
        {
            // Null or empty text gives an all-zero duration, the same as the parameterless
            // constructor.
            if (s == null || s == "")
            {
                InitializeEmpty();
                return;
            }
            // Parsing is delegated to the error-reporting constructor, and its fields are copied
            // here; the error it reports is not passed on to the caller.
            Duration tmp = new Duration(s, out FormatException errorOut);
            Years = tmp.Years;
            Months = tmp.Months;
            Weeks = tmp.Weeks;
            Days = tmp.Days;
            Hours = tmp.Hours;
            Minutes = tmp.Minutes;
            Seconds = tmp.Seconds;
        }

        //-------------------------------------------------------------------
        // CONSTRUCTORS FROM A STRING
        //  They dont assume a valid string is passed
        //-------------------------------------------------------------------

        /// <summary>
        /// Constructor from a string
        /// The string is expected to be like PyyyyYmmmmMdddDThhhHmmmmMssS
        /// </summary>
        /// <param name="s">String ot use in the constructor</param>
        /// <param name="errorOut">string describing the parsing error</param>
        public Duration(string s, out FormatException errorOut)
        {
            FormatException formatErrorException = new FormatException(
                $"String format error for the interval {s}. Check https://en.wikipedia.org/wiki/ISO_8601#Durations for more informations.");
            Years = 0;
            Months = 0;
            Weeks = 0;
            Days = 0;
            Hours = 0;
            Minutes = 0;
            Seconds = 0;
            // An empty or null string is an all-zero duration with no error, not a format failure.
            if (s == null || s == "")
            {
                errorOut = null;
                return;
            }
            // Only the leading letter is checked here, case-insensitively; the loop below checks
            // every other character.
            if (!s.ToLower().StartsWith("p"))
            {
                errorOut = formatErrorException;
                return;
            }

            // val holds the number being read, with -1 meaning no digit has been seen since the
            // last unit letter; each digit shifts it one decimal place, so "12" gives 1 and then
            // 1*10+2=12.
            int val = -1;
            // inDatePart is true until a 'T' is read; it decides whether an 'm' means months or
            // minutes and which unit letters are allowed.
            bool inDatePart = true;
            for (int i = 0; i < s.Length; i++)
            {
                if (Char.IsDigit(s[i]))
                {
                    if (val == -1)
                    {
                        val = (int)Char.GetNumericValue(s[i]);
                    }
                    else
                    {
                        val = val * 10 + (int)Char.GetNumericValue(s[i]);
                    }
                }
                else if (Char.ToLower(s[i]) == 'p')
                {
                    // 'P' is accepted only as the very first character, so a second 'P' or one
                    // after digits is an error.
                    if (i != 0 || val != -1)
                    {
                        errorOut = formatErrorException;
                        return;
                    }
                }
                else if (Char.ToLower(s[i]) == 'y')
                {
                    // A unit letter is refused if its own field is already set or if any smaller
                    // unit already has a value, which enforces descending order: "P2M1Y" fails at
                    // the 'Y' because Months is already 2.
                    if (Years != 0 || (Months > 0) || (Weeks > 0) || (Days > 0) || (Hours > 0) || (Minutes > 0) || (Seconds > 0)
                        || inDatePart == false)
                    {
                        errorOut = formatErrorException;
                        return;
                    }
                    Years = val;
                    val = -1;
                }
                else if (Char.ToLower(s[i]) == 'm' && inDatePart == true)
                {
                    if (Months != 0 || (Weeks > 0) || (Days > 0) || (Hours > 0) || (Minutes > 0) || (Seconds > 0)
                        || inDatePart == false)
                    {
                        errorOut = formatErrorException;
                        return;
                    }
                    Months = val;
                    val = -1;
                }
                else if (Char.ToLower(s[i]) == 'w')
                {
                    if (Weeks != 0 || (Days > 0) || (Hours > 0) || (Minutes > 0) || (Seconds > 0)
                        || inDatePart == false)
                    {
                        errorOut = formatErrorException;
                        return;
                    }
                    Weeks = val;
                    val = -1;
                }
                else if (Char.ToLower(s[i]) == 'd')
                {
                    if (Days != 0 || (Hours > 0) || (Minutes > 0) || (Seconds > 0)
                        || inDatePart == false)
                    {
                        errorOut = formatErrorException;
                        return;
                    }
                    Days = val;
                    val = -1;
                }
                else if (Char.ToLower(s[i]) == 't')
                {
                    // Only one 'T' is allowed, and it cannot follow digits that have no unit, as
                    // in "P5T".
                    if (inDatePart == false || val != -1)
                    {
                        errorOut = formatErrorException;
                        return;
                    }
                    inDatePart = false;
                }
                else if (Char.ToLower(s[i]) == 'h')
                {
                    if (Hours != 0 || (Minutes > 0) || (Seconds > 0)
                        || inDatePart == true)
                    {
                        errorOut = formatErrorException;
                        return;
                    }
                    Hours = val;
                    val = -1;
                }
                else if (Char.ToLower(s[i]) == 'm' && inDatePart == false)
                {
                    if (Minutes != 0 || (Seconds > 0)
                        || inDatePart == true)
                    {
                        errorOut = formatErrorException;
                        return;
                    }
                    Minutes = val;
                    val = -1;
                }
                else if (Char.ToLower(s[i]) == 's' && inDatePart == false)
                {
                    if (Seconds != 0)
                    {
                        errorOut = formatErrorException;
                        return;
                    }
                    Seconds = val;
                    val = -1;
                }
                else
                {
                    errorOut = formatErrorException;
                    return;
                }
            }
            // Normalization runs only when parsing succeeds; every early return leaves the fields
            // exactly as read so far.
            ConvertValues();
            errorOut = null;
        }

        /// <summary>
        /// Fixes the value and creates some weeks or months when too large
        /// </summary>
        void ConvertValues()
        {
            // The steps go from months down to seconds, and each step that carries into a larger
            // unit calls the steps above it again, so one call settles all the fields. For
            // example, 3725 seconds becomes 62 minutes and 5 seconds, and the minutes step then
            // turns 62 minutes into 1 hour and 2 minutes.
            ConvertValuesMonths();
            ConvertValuesWeeks();
            ConvertValuesDays();
            ConvertValuesHours();
            ConvertValuesMinutes();
            ConvertValuesSeconds();
        }

        void ConvertValuesMonths()
        {
            if (Months >= 12)
            {
                Years += Months / 12;
                Months = Months % 12;
            }

        }
        /// <summary>
        /// Weeks above 4 are converted to days, and every 30 days become a month. Six weeks give 42
        /// days, which is 1 month with 12 days left, or 1 week and 5 days, so the result is 1M1W5D.
        /// </summary>
        void ConvertValuesWeeks()
        {
            if (Weeks > 4)
            {
                int days = Weeks * 7;

                //  Convert in months
                Months = Months + (days / 30);
                days = days % 30;

                Weeks = days / 7;
                Days = Days + (days % 7);
                ConvertValuesMonths();
            }
            // Four weeks plus at least two days reach 30 days, so they also count as one month;
            // 4W3D becomes 1M1D.
            if (Weeks == 4 && Days >= 2)
            {
                Months++;
                Weeks = 0;
                Days -= 2;
                ConvertValuesMonths();
            }
        }
        /// <summary>
        /// Seven or more days become weeks, and the week step may then carry them on into months;
        /// 10 days become 1W3D.
        /// </summary>
        void ConvertValuesDays()
        {
            if (Days >= 7)
            {
                Weeks = Weeks + (Days / 7);
                Days = Days % 7;
                ConvertValuesWeeks();
            }
        }
        void ConvertValuesHours()
        {
            // 50 hours become 2 days and 2 hours, and the day step then carries any further
            // overflow upward.
            if (Hours >= 24)
            {
                Days = Days + (Hours / 24);
                Hours = Hours % 24;
                ConvertValuesDays();
            }
        }
        void ConvertValuesMinutes()
        {
            if (Minutes >= 60)
            {
                Hours = Hours + (Minutes / 60);
                Minutes = Minutes % 60;
                ConvertValuesHours();
            }
        }
        void ConvertValuesSeconds()
        {
            if (Seconds >= 60)
            {
                Minutes = Minutes + (Seconds / 60);
                Seconds = Seconds % 60;
                ConvertValuesMinutes();
            }
        }

        /// <summary>
        /// Converts the object to a string
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Zero fields are left out, so an empty duration prints as "P" alone. The 'T'
            // separator appears only when some time field is nonzero, so years 1 with minutes 30
            // prints "P1YT30M".
            string s = "P";
            if (Years != 0)
                s += Years.ToString() + "Y";
            if (Months != 0)
                s += Months.ToString() + "M";
            if (Weeks != 0)
                s += Weeks.ToString() + "W";
            if (Days != 0)
                s += Days.ToString() + "D";
            if (Hours != 0 || Minutes != 0 || Seconds != 0)
                s += "T";
            if (Hours != 0)
                s += Hours.ToString() + "H";
            if (Minutes != 0)
                s += Minutes.ToString() + "M";
            if (Seconds != 0)
                s += Seconds.ToString() + "S";
            return s;
        }

        /// <summary>
        /// Constructor with values
        /// </summary>
        /// <param name="years"></param>
        /// <param name="months"></param>
        /// <param name="weeks"></param>
        /// <param name="days"></param>
        /// <param name="hours"></param>
        /// <param name="minutes"></param>
        /// <param name="seconds"></param>
        public Duration(int years = 0, int months = 0, int weeks = 0, int days = 0, int hours = 0, int minutes = 0, int seconds = 0)
        {
            Years = years;
            Months = months;
            Weeks = weeks;
            Days = days;
            Hours = hours;
            Minutes = minutes;
            Seconds = seconds;
        }

        /// <summary>
        /// Compares two durations
        /// </summary>
        /// <param name="t1">first duration</param>
        /// <param name="t2">second duration</param>
        public static int Compare(Duration t1, Duration t2)
        {
            // 9 is a sentinel for null or all-zero operands; otherwise the fields are compared in
            // order from Years to Seconds and the first difference decides. Without normalization,
            // 1 month is reported larger than 40 days, because Months is compared first.
            if (t1 == null || t2 == null || t1.IsEmpty() || t2.IsEmpty())
            {
                return 9;
            }
            if (t1.Years < t2.Years)
                return -1;
            if (t1.Years > t2.Years)
                return 1;
            if (t1.Months < t2.Months)
                return -1;
            if (t1.Months > t2.Months)
                return 1;
            if (t1.Weeks < t2.Weeks)
                return -1;
            if (t1.Weeks > t2.Weeks)
                return 1;
            if (t1.Days < t2.Days)
                return -1;
            if (t1.Days > t2.Days)
                return 1;
            if (t1.Hours < t2.Hours)
                return -1;
            if (t1.Hours > t2.Hours)
                return 1;
            if (t1.Minutes < t2.Minutes)
                return -1;
            if (t1.Minutes > t2.Minutes)
                return 1;
            if (t1.Seconds < t2.Seconds)
                return -1;
            if (t1.Seconds > t2.Seconds)
                return 1;
            return 0;
        }

        /// <summary>
        /// Check if the objects contains only zeros
        /// </summary>
        /// <returns>bool true or false</returns>
        public bool IsEmpty()
        {
            // True only when all seven fields are zero, which is also how a duration parsed from
            // an empty string looks.
            if (Years == 0 && Months == 0 && Weeks == 0 && Days == 0 && Hours == 0 && Minutes == 0 && Seconds == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Check if the objects contains only days
        /// </summary>
        /// <returns>bool true or false</returns>
        public bool OnlyDaysSet()
        {
            // True only when Days is nonzero and every other field is zero; the four ordering
            // methods below use this as a shortcut.
            if (Years == 0 && Months == 0 && Weeks == 0 && Days != 0 && Hours == 0 && Minutes == 0 && Seconds == 0)
                return true;
            return false;
        }

        /// <summary>
        /// All four ordering methods return false when either side is all zero, so an empty
        /// duration is neither before nor after anything. When both sides hold only days, Days is
        /// compared directly; otherwise Compare's sign is used. The argument is dereferenced, so
        /// null throws.
        /// </summary>
        public bool BeforeOrEqualDuration(Duration t)
        {
            if (IsEmpty() || t.IsEmpty())
                return false;
            if (OnlyDaysSet() == true && t.OnlyDaysSet() == true)
                return Days <= t.Days;
            return Compare(this, t) <= 0;
        }
        public bool BeforeDuration(Duration t)
        {
            if (IsEmpty() || t.IsEmpty())
                return false;
            if (OnlyDaysSet() == true && t.OnlyDaysSet() == true)
                return Days < t.Days;
            return Compare(this, t) < 0;
        }
        public bool AfterDuration(Duration t)
        {
            if (IsEmpty() || t.IsEmpty())
                return false;
            if (OnlyDaysSet() == true && t.OnlyDaysSet() == true)
                return Days > t.Days;
            return Compare(this, t) > 0;
        }
        public bool AfterOrEqualDuration(Duration t)
        {
            if (IsEmpty() || t.IsEmpty())
                return false;
            if (OnlyDaysSet() == true && t.OnlyDaysSet() == true)
                return Days >= t.Days;
            return Compare(this, t) >= 0;
        }
        //-------------------------------------------------------------------
        // DATE FUNCTIONS
        //-------------------------------------------------------------------

        /// <summary>
        /// Checks if it is a valid period between the two dates
        /// </summary>
        /// <param name="DateBirth">start date</param>
        /// <param name="DateDeath">end date</param>
        /// <returns>bool, true/false</returns>
        public static bool IsValidInterval(string DateBirth, string DateDeath)
        {
            // DateTime.Parse throws for null or unparsable text and reads the text using the
            // current culture; equal dates count as a valid interval.
            DateTime db = DateTime.Parse(DateBirth);
            DateTime dd = DateTime.Parse(DateDeath);
            return db <= dd;
        }

        /// <summary>
        /// Builds an ISO-style string from the difference between two parsed dates. Whole days are
        /// split using 365.25 days per year, 30.4375 days per month and 7 days per week. For 400
        /// days: years=1, which removes (int)365.25=365 days and leaves 35; months=1, which removes
        /// 30 and leaves 5; weeks=0; so the result is "P1Y1M5D".
        /// </summary>
        public static string GetInterval(string DateBirth, string DateDeath)
        {
            string interval = "P";
            DateTime dt = DateTime.Parse(DateBirth);
            TimeSpan difference = DateTime.Parse(DateDeath) - dt;
            // The date portion is written only when the whole-day count is positive; the time
            // portion below comes straight from the TimeSpan's hour, minute and second components.
            if (difference.Days > 0)
            {
                double days = difference.Days;
                int years = (int)(days / 365.25);
                if (years > 0)
                {
                    interval += years.ToString() + "Y";
                }
                days = days - (int)(years * 365.25);
                int months = (int)(days / 30.4375);
                if (months > 0)
                {
                    interval += months.ToString() + "M";
                }
                days = days - (int)(months * 30.4375);
                int weeks = (int)(days / 7.0);
                if (weeks > 0)
                {
                    interval += weeks.ToString() + "W";
                }
                days = days - (int)(weeks * 7.0);
                if (days > 0)
                {
                    interval += days.ToString() + "D";
                }
            }
            if (difference.Hours != 0 || difference.Minutes != 0 || difference.Seconds != 0)
                interval += "T";
            if (difference.Hours != 0)
            {
                interval += difference.Hours.ToString() + "H";
            }
            if (difference.Minutes != 0)
            {
                interval += difference.Minutes.ToString() + "M";
            }
            if (difference.Seconds != 0)
            {
                interval += difference.Seconds.ToString() + "S";
            }
            return interval;

        }

        /// <summary>
        /// Get the age between the two dates
        /// </summary>
        /// <param name="DateBirth">start date</param>
        /// <param name="DateDeath">end date</param>
        /// <returns>int age</returns>
        public static int GetAge(string DateBirth, string DateDeath)
        {
            DateTime dateBirth = DateTime.Parse(DateBirth);
            DateTime dateEnd = DateTime.Parse(DateDeath);
            // The year difference is reduced by one when the end date falls before the anniversary
            // in its own year, so ending one day short of the 20th anniversary gives 19.
            var age = dateEnd.Year - dateBirth.Year;
            if (dateBirth.Date > dateEnd.AddYears(-age))
                age--;
            return age;

        }

        public static bool HasConditionDuration(string combined)
        {
            if (combined == null)
                return false;
            // The pattern uses lookarounds to take the text between the first '(' and the next ')'
            // without the brackets; any such pair, even empty "()", counts as a match.
            Regex regex = new Regex(@"(?<=\()(.*?)(?=\))", RegexOptions.IgnoreCase);
            var match = regex.Match(combined);
            return match.Success;

        }

        /// <summary>
        /// Returns the trimmed text inside the first pair of parentheses, so "x &gt; 1 (P2D)" gives
        /// "P2D"; it returns an empty string when there are no parentheses or the input is null.
        /// </summary>
        public static string GetDurationFromPart2Condition(string combined)
        {
            if (combined == null)
                return "";
            Regex regex = new Regex(@"(?<=\()(.*?)(?=\))", RegexOptions.IgnoreCase);
            var match = regex.Match(combined);
            if (!match.Success)
                return "";
            return match.Value.Trim();
        }

        public static string GetCleanConditionFromPart2ConditionDuration(string combined)
        {
            if (combined == null)
                return "";
            Regex regex = new Regex(@"(?<=\()(.*?)(?=\))", RegexOptions.IgnoreCase);
            // regex1 matches lazily from the start up to the first "(...)" group or the end of the
            // string, so "x > 1 (P2D)" gives "x > 1".
            Regex regex1 = new Regex(@".+?(?=\(.*\)|$)", RegexOptions.IgnoreCase);
            var match = regex.Match(combined);
            var match1 = regex1.Match(combined);
            // Without a parenthesized part, the whole input is the condition and is returned
            // trimmed.
            if (!match.Success)
                return combined.Trim();
            return match1.Value.Trim();

        }

        /// <summary>
        /// This is the inverse of the two getters above: it appends " (duration)" only when a
        /// duration is given. A null condition with no duration returns null, not an empty string.
        /// </summary>
        public static string GetConditionWithDuration(string condition, string duration)
        {
            if (duration != null && duration.Length > 0)
                return (condition + " (" + duration + ")").Trim();
            return condition?.Trim();
        }
    }
}
