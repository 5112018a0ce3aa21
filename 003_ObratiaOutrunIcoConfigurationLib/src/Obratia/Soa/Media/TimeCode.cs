using System;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Globalization;

namespace Obratia.Soa.Media
{
    /// <summary>
    /// The TimeCode class provides implementations for all of the of <a href="http://www.smpte.org">SMPTE</a> timecode formats and arbitrary timebase expressions. 
    /// <para>
    /// Supported formats are:
    /// </para>
    /// <list type="table">
    /// <item><term>hh:mm:ss;ff</term>
    /// <description>29.97DF</description></item>
    /// <item><term>hh:mm:ss:ff</term>
    /// <description>Anything else</description></item>
    /// <item><term>hh:mm:ss.sss</term>
    /// <description>Everything, but arbitrarily truncated.</description></item>
    /// </list>
    /// <para>
    /// A second constructor uses the already common 'frame duration' and 'time scale' definitional approach to express the timebase. 
    /// Frame duration is the time duration of a frame in 'ticks', where ticks are the smallest unit of time. <I>Time scale</I> 
    /// is the first numerator; the number of ticks per second. Thus, NTSC 29.97 video would be a frame duration of 1001 and a 
    /// time scale of 30000 (pronounced '30000 over 1001' or '29.97 fps'). In contrast, HDTV 24P is simply a frame duration of 
    /// 1 and a time scale of 24.
    /// </para>
    /// </summary>
    [TypeConverter(typeof(TimeCodeConverter))]
    public class TimeCode : IComparable<TimeCode>, IComparable
    {
        /// <summary>
        /// The output string format including milliseconds with the frame rate appended.
        /// </summary>
        public const string ShortTimeFormat = "00:00:00.000";

        /// <summary>
        /// The output string format including frames/milliseconds with the frame rate appended.
        /// </summary>
        public static string LongTimeFormat = "00:00:00.000@##.###";

        /// <summary>
        /// The output string format including hours, minutes and seconds.
        /// </summary>
        public const string HoursMinutesSecondsFormat = "00:00:00";
        
        /// <summary>
        /// Static TimeCode object at 25 frames per second
        /// </summary>
        public static readonly TimeCode Pal = new TimeCode(25.0, false);

        /// <summary>
        /// Static TimeCode object at 29.97 frames per second; non-drop frame
        /// </summary>
        public static readonly TimeCode NtscNonDropFrame = new TimeCode(29.97, false);

        /// <summary>
        /// Static TimeCode object at 29.97 frames per second, drop-frame
        /// </summary>
        public static readonly TimeCode NtscDropFrame = new TimeCode(29.97, true);

        /// <summary>
        /// The output string format for short timecode (hh:mm:ss:ff)
        /// </summary>
        public static string ShortTimeCodeFormat = "00:00:00:00";

        /// <summary>
        /// The output string format for long timecode (hh:mm:ss:ff@##.###)
        /// </summary>
        public static string LongTimeCodeFormat = "00:00:00:00@##.###";

        #region Constructors
        /// <summary>
        /// Creates a timecode object from a frame rate, deriving the time scale, frame duration and modulus (base).
        /// </summary>
        /// <param name="rate">The frame rate in frames per second</param>
        /// <param name="drop">Whether or not the system's drop frame code should be used (only for modulus 30 or 60)</param>
        public TimeCode(double rate, bool drop)
        {
            // The rate is scaled by powers of ten (up to three decimal places) until it
            // becomes a whole number, giving an integer fraction of the frame rate.
            double t = rate;
            // Rate scaling starts at one tick per frame. Up to three decimal places are tried, so
            // 29.97 gives 2997/100 and 23.976 gives 23976/1000; anything finer is truncated by the
            // cast to long below.
            duration = 1;
            for (int i = 0; i < 3; ++i)
            {
                // Ceiling equal to Floor means t is already whole, so the loop stops there; 25.0
                // keeps scale 25 and duration 1.
                if (Math.Ceiling(t) == Math.Floor(t))
                {
                    // Found it, no more iterations necessary.
                    break;
                }
                else
                {
                    t *= 10;
                    duration *= 10;
                }
            }

            scale = (long)t;
            // Modulus is the rate rounded up, so 29.97 counts frames in base 30 and 59.94 in base
            // 60.
            modulus = (int)Math.Ceiling(rate);
            this.drop = drop;

            // Drop frame counting is only defined here for base 30 and base 60. Any other modulus
            // with drop set is rejected before midnight is derived.
            if (this.drop && modulus != 30 && modulus != 60)
            {
                throw new ArgumentException("Drop frame is only applicable for p30, i60 and p60 systems.");
            }

            // Midnight is the frame count of a full day. At base 30 that is 30*86400 = 2592000,
            // and drop frame removes 2592 of them (18 frames per ten minutes over 144 blocks).
            // Base 60 removes twice as many.
            midnight = Modulus * 60 * 60 * 24;
            if (this.drop)
            {
                midnight -= 2592 * (modulus / 30);
            }
        }

        /// <summary>
        /// Creates a timecode object with a specific time scale, frame duration and modulus (base).
        /// </summary>
        /// <param name="scale">Time scale in time ticks</param>
        /// <param name="duration">Frame duration in ticks</param>
        /// <param name="modulus">Number of frames in a second (usually the teleological opposite of a system's frame rate)</param>
        /// <param name="drop">Whether or not the system's drop frame code should be used (only for modulus 30 or 60)</param>
        public TimeCode(long scale, long duration, int modulus, bool drop)
        {
            this.scale = scale;
            this.duration = duration;
            this.modulus = modulus;
            this.drop = drop;

            // This repeats the drop check of the rate constructor, because here modulus is given
            // directly and is not derived from a rate.
            if (this.drop && this.modulus != 30 && this.modulus != 60)
            {
                throw new ArgumentException("Drop frame is only applicable for p30, i60 and p60 systems.");
            }

            midnight = Modulus * 60 * 60 * 24;
            if (this.drop)
            {
                midnight -= 2592 * (this.modulus / 30);
            }
        }
        #endregion

        #region Accessors and Manipulators
        /// <summary>
        /// Returns the clone of the existing timecode object with an identical state.
        /// </summary>
        /// <returns>A new and unique TimeCode object</returns>
        [Obsolete]
        public TimeCode Clone()
        {
            // This is a shallow copy. TimeCodeTime is held by value in the field, so the copy gets
            // its own hh:mm:ss:ff values.
            return MemberwiseClone() as TimeCode;
        }

        /// <summary>
        /// Returns the time scale of the TimeCode object
        /// </summary>
        /// <value>A 64 bit long value representing the Time Scale term</value>
        public long TimeScale
        {
            get { return scale; }
        }

        /// <summary>
        /// Returns the frame duration of the TimeCode object
        /// </summary>
        /// <value>A 64 bit long value representing the Frame Duration term</value>
        public long FrameDuration
        {
            get { return duration; }
        }

        /// <summary>
        /// Returns the frame rate of the TimeCode object
        /// </summary>
        /// <value>Double value representing the Frame Rate term</value>
        public double FrameRate
        {
            // The rate is rounded to three places for display and comparison, so 30000/1001
            // reports 29.97.
            get { return Math.Round((double)scale / (double)(duration), 3); }
        }

        /// <summary>
        /// Returns the base value, representing the number of discrete timecode frames in a second.
        /// </summary>
        /// <value>An integer representing the number of discrete timecode frames in a second.</value>
        public int Modulus
        {
            get { return modulus; }
        }

        /// <summary>
        /// Returns the state of the drop frame flag.
        /// </summary>
        /// <value>A boolean flag indicating if the object is in drop frame mode or not.</value>
        public bool DropFrame
        {
            get { return drop; }
        }

        /// <summary>
        /// Returns the current frame number offset from the smallest time unit of the entire timecode.
        /// </summary>
        /// <value>A byte value.</value>
        public byte Frames
        {
            get { return time.Frames; }
        }

        /// <summary>
        /// Returns the current second offset in timecode time
        /// </summary>
        /// <value>A byte value representing the current seconds offset from the larger time unit.</value>
        public byte Seconds
        {
            get { return time.Seconds; }
        }

        /// <summary>
        /// Returns the current minutes offset in timecode time.
        /// </summary>
        /// <value>A byte value.</value>
        public byte Minutes
        {
            get { return time.Minutes; }
        }

        /// <summary>
        /// Returns the current hour of the timecode object.
        /// </summary>
        /// <value>A byte value.</value>
        public byte Hours
        {
            get { return time.Hours; }
        }

        /// <summary>
        /// Gets and sets the total number of discrete frames represented by the TimeCode object.
        /// </summary>
        /// <value>An integer value representing the distance in frames from the starting point of the clock.</value>
        [XmlIgnore]
        public int TotalFrames
        {
            get { return this.frames; }
            // Setting the total recomputes hh:mm:ss:ff at once, so the unit fields stay in step
            // with the frame count.
            set { this.frames = value;  FramesToTime();}
        }

        /// <summary>
        /// Returns the total duration in discrete timecode frames of a specified day.
        /// </summary>
        /// <value>An integer value of the total duration of a day.</value>
        public int Midnight
        {
            get { return midnight; }
        }

        /// <summary>
        /// Determines the unit offset representation from the total integer frame count. If drop frame code is enabled, it will
        /// also automatically account for the adjustment.
        /// </summary>
        private void FramesToTime()
        {
            // The count is wrapped into one day. Only one midnight is added or removed, so a value
            // more than a day out of range is not fully normalised.
            if (frames >= midnight)
            {
                frames -= midnight;
            }

            if (frames < 0)
            {
                // add when negative...
                frames += midnight;
            }

            // The wrapped count is kept so the field still holds real frames after the drop
            // adjustment and the modulo steps below overwrite it.
            int unclipped = frames;
            if (drop)
            {
                // Handle drop frame timecode by offsetting the frame count.
                // Frame numbers 0 and 1 are dropped for 29.97 rates, and 0 to 3
                // for 59.94, every minute except each tenth minute.
                int add = modulus / 30 * 2;
                int t = 0;
                int m = 0;

                // The count is converted into timecode numbering by adding the skipped numbers for
                // each minute that is not a tenth minute. Repeating until the minute count stops
                // growing catches minutes crossed by the added frames themselves. For example, at
                // base 30, 1800 real frames become 1802, which reads as 00:01:00;02.
                do
                {
                    t = m;
                    m = frames / (modulus * 60) - frames / (modulus * 600);
                    frames += (m - t) * add;
                }
                while (m > t);
            }

            // A zero modulus leaves the unit fields untouched, because the divisions below would
            // fail.
            if (modulus == 0)
            {
                return;
            }

            time.Hours = (byte)(frames / (3600 * modulus));
            frames %= 3600 * modulus;
            time.Minutes = (byte)(frames / (60 * modulus));
            frames %= 60 * modulus;
            time.Seconds = (byte)(frames / modulus);
            time.Frames = (byte)(frames % modulus);
            // Restores the real frame count. The fields above hold the displayed, drop adjusted
            // numbering.
            frames = unclipped;
        }

        /// <summary>
        /// Returns the total frame count of the timecode object
        /// </summary>
        private void TimeToFrames()
        {
            // Builds the nominal count as if no frame numbers were skipped, hours to minutes to
            // seconds to frames.
            frames = time.Hours * 60 + time.Minutes;
            frames = frames * 60 + time.Seconds;
            frames = frames * modulus + time.Frames;

            if (drop)
            {
                int j = modulus / 30 * 2;

                // At a minute boundary that is not a multiple of ten minutes the
                // timecode falls on dropped frame numbers, so add them back.
                if (frames % (modulus * 60) == 0 && frames % (modulus * 600) != 0)
                {
                    frames += j;
                }

                // dropped frames per hour...
                frames -= (time.Hours) * 54 * j;

                // dropped frames per minute, except each tenth minute...
                frames -= (time.Minutes / 10) * 9 * j;
                frames -= (time.Minutes % 10) * j;
            }

            // Wraps into one day, matching FramesToTime.
            if (frames >= midnight)
            {
                frames -= midnight;
            }

            if (frames < 0)
            {
                frames += midnight;
            }
        }

        /// <summary>
        /// TimeCode.FromTime
        /// </summary>
        /// <param name="time"></param>
        public void FromTime(TimeCodeTime time)
        {
            // The round trip through frames normalises the fields, so an out-of-range or skipped
            // drop frame label is replaced by the label of the frame it resolves to.
            this.time = time;

            TimeToFrames();

            FramesToTime();
        }

        /// <summary>
        /// Converts a decimal representation of an integer value into the Binary Coded Decimal equivalent.
        /// </summary>
        /// <example>10 is interpreted and "binarized" at 16.</example>
        /// <param name="value">The integer value. If it's not equivalent to a whole number before conversation...
        /// the result of the method will be unpredictable.</param>
        /// <returns>A BCD value</returns>
        public static byte BinaryToDecimal(byte value)
        {
            // Despite its name this encodes to BCD: the tens digit goes in the high nibble, so 10
            // becomes 0x10 = 16. Inputs of 100 or more overflow the nibble.
            return (byte)(((value / 10) << 4) | (value % 10));
        }

        /// <summary>
        /// Converts a Binary Coded Decimal value into a decimal-represented integer equivalent.
        /// </summary>
        /// <example>16 is interpreted and "decimalized" at 10.</example>
        /// <param name="value">The Binary Coded Decimal value to convert.</param>
        /// <returns></returns>
        public static byte DecimalToBinary(byte value)
        {
            // Despite its name this decodes BCD: 0x10 = 16 becomes 10. Nibbles above 9 are not
            // rejected.
            return (byte)(((value >> 4) * 10) + (value % 16));
        }

        /// <summary>
        /// TimeCode.FromDecimal
        /// </summary>
        /// <param name="time"></param>
        private void FromDecimal(TimeCodeTime time)
        {
            // The incoming fields are BCD encoded. Each one is decoded and range checked before
            // the next is decoded, so a failure leaves earlier fields already overwritten.
            this.time.Hours = TimeCode.DecimalToBinary(time.Hours);
            if (this.time.Hours >= 24) throw new FormatException();
            this.time.Minutes = TimeCode.DecimalToBinary(time.Minutes);
            if (this.time.Minutes >= 60) throw new FormatException();
            this.time.Seconds = TimeCode.DecimalToBinary(time.Seconds);
            if (this.time.Seconds >= 60) throw new FormatException();
            this.time.Frames = TimeCode.DecimalToBinary(time.Frames);
            if (this.time.Frames >= modulus) throw new FormatException();

            TimeToFrames();
        }

        /// <summary>
        /// TimeCode.AddSeconds
        /// </summary>
        /// <param name="seconds"></param>
        public void AddSeconds(double seconds)
        {
            // Seconds are converted at the nominal base rate, so 1 second at 29.97 adds 30 frames
            // before any drop correction.
            int addFrames = (int)Math.Round(seconds * (double)modulus);

            if (drop)
            {
                // Account for the frames dropped in the whole
                // minutes and hours being added.
                int z = modulus / 30 * 2;
                // Only whole minutes and hours contained in seconds reduce the frame step. The
                // fractional part and the seconds within a minute are not corrected.
                int y = ((int)seconds / 60) % 60;
                int x = ((int)seconds / (60 * 60));

                addFrames -= ((x * 54) * z);
                addFrames -= (y / 10) * 9 * z;
                addFrames -= (y % 10) * z;
            }

            // The step is added to the real frame count, which can go negative. FramesToTime wraps
            // it into one day.
            frames += addFrames;

            FramesToTime();
        }

        /// <summary>
        /// Accepts a string representation of a TimeCode similar to the ones in the
        /// example and reparses the class members to those values.
        /// </summary>
        /// <example>
        /// 00:00:00:00, 00:00:00;00, 00:00:00:00.000, 00:00:00.00:00 are all viable inputs.
        /// </example>
        /// <param name="value">The timecode string representation.</param>
        public void FromString(string value)
        {
            TimeCodeTime tempTime = new TimeCodeTime();
            // Fixed positions are assumed: hh at 0, mm at 3, ss at 6, and a separator at 8.
            // Strings shorter than this raise an index or parse exception rather than a
            // FormatException.
            if (value[2] != ':' && value[2] != ';')
            {
                throw new FormatException();
            }

            tempTime.Hours = byte.Parse(value.Substring(0, 2));
            if(tempTime.Hours >= 24) throw new FormatException();

            if (value[5] != ':' && value[5] != ';')
            {
                throw new FormatException();
            }

            tempTime.Minutes = byte.Parse(value.Substring(3, 2));
            if (tempTime.Minutes >= 60) throw new FormatException();

            // Character 8 picks the form: end of string for hh:mm:ss, ':' or ';' for frames, '.'
            // for fractional seconds.
            char last = value.Length > 8 ? value[8] : '\0';

            switch (last)
            {
                case '\0':
                    tempTime.Seconds = byte.Parse(value.Substring(6, 2));
                    if (tempTime.Seconds >= 60) throw new FormatException();
                    break;
                    
                case ':':
                case ';':
                    tempTime.Seconds = byte.Parse(value.Substring(6, 2));
                    if (tempTime.Seconds >= 60) throw new FormatException();
                    tempTime.Frames = byte.Parse(value.Substring(9, 2));
                    if (tempTime.Frames >= modulus) throw new FormatException();
                    break;

                case '.':
                    // Fractional seconds are converted to whole frames by truncation, so 05.5 at
                    // base 25 gives 137 frames, which is 5 seconds and 12 frames.
                    int subSeconds = (int)(double.Parse(value.Substring(6), CultureInfo.InvariantCulture) * (double)modulus);
                    tempTime.Seconds = (byte)(subSeconds / modulus);
                    if (tempTime.Seconds >= 60) throw new FormatException();
                    tempTime.Frames = (byte)(subSeconds % modulus);
                    break;

                default:
                    throw new FormatException();
            }

            // Fields are assigned only after every part has parsed, so a bad string leaves the
            // current value intact.
            time = tempTime;
            TimeToFrames();
        }
        #endregion

        #region Casting Helpers
        /// <summary>
        /// Returns a string representation of the object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The separator reflects the drop flag, not the parsed text, and the @ rate uses the
            // rounded FrameRate.
            object[] c = { time.Hours, time.Minutes, time.Seconds, (drop ? ';' : ':'), time.Frames, FrameRate };
            return string.Format("{0:d2}:{1:d2}:{2:d2}{3}{4:d2}@{5:##.###}", c);
        }

        /// <summary>
        /// Limited format string support for ToString. Will use the first valid delimiter character in the format string.
        /// Valid delimiters are ':', ';', '.' and '-'. Format upto the double colon is applied to the hours value
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public string ToString(string format)
        {
            char[] delim = { ':', ';', '.', '-' };
            int splitAt = format.IndexOfAny(delim);
            if (splitAt < 0)
                throw new FormatException();

            char delimChar = format[splitAt];
            // Text up to the first delimiter is used as the numeric format for hours. A ';' in the
            // format becomes ':' when not in drop mode.
            string retVal = time.Hours.ToString(format.Substring(0, splitAt));
            format = format.Substring(splitAt + 1);
            if (delimChar == ';')
                delimChar = (drop ? ';' : ':');
            retVal += char.ToString(delimChar);


            splitAt = format.IndexOfAny(delim);
            if (splitAt < 0)
                throw new FormatException();

            delimChar = format[splitAt];
            retVal += time.Minutes.ToString(format.Substring(0, splitAt));
            format = format.Substring(splitAt + 1);
            if (delimChar == ';')
                delimChar = (drop ? ';' : ':');
            retVal += char.ToString(delimChar);

            //find the @ fps component
            string scaleString = string.Empty;
            splitAt = format.IndexOf('@');
            // A rate suffix is only taken when '@' is not the first character of the remaining
            // format. Everything after '@' is the numeric format for the rate.
            if (splitAt > 0)
            {
                double displayrate = Math.Round((double)scale / (double)(duration), 3);
                scaleString = "@" + displayrate.ToString(format.Substring(splitAt + 1));
                format = format.Substring(0, splitAt);
            }

            splitAt = format.IndexOfAny(delim);
            delimChar = '\0';
            if (splitAt >= 0)
                delimChar = format[splitAt];

            if (delimChar == ';')
                delimChar = (drop ? ';' : ':');

            switch (delimChar)
            {
                case '\0':
                    retVal += time.Seconds.ToString(format);
                    break;

                // With '.', frames are shown as fractional seconds. For example, 12 frames at base
                // 25 give 5.48 seconds for 5 seconds.
                case '.':
                    double seconds = (double)time.Seconds + ((double)time.Frames / (double)modulus);
                    retVal += seconds.ToString(format);
                    break;

                default:
                    retVal += time.Seconds.ToString(format.Substring(0, splitAt));
                    retVal += char.ToString(delimChar);
                    format = format.Substring(splitAt + 1);
                    retVal += time.Frames.ToString(format);
                    break;
            }

            retVal += scaleString;
            return retVal;
        }

        /// <summary>
        /// Returns a universally referencable DateTime object after converting the current
        /// timecode object into seconds.
        /// </summary>
        /// <returns>A .NET DateTime object with nominal kind type set.</returns>
        public DateTime ToDateTime()
        {
            // Frames become whole milliseconds by truncation. 1 frame at base 30 gives 33 ms. The
            // date part is always 1 January of year 1.
            int ms = time.Frames * 1000 / modulus;
            return new DateTime(1, 1, 1, time.Hours, time.Minutes, time.Seconds, ms, DateTimeKind.Utc);
        }

        /// <summary>
        /// Returns a universally referencable TimeSpan object after converting the current
        /// timecode object into seconds.
        /// </summary>
        /// <returns>A .NET TimeSpan object.</returns>
        public TimeSpan ToTimeSpan()
        {
            int ms = time.Frames * 1000 / modulus;

            return new TimeSpan(0, time.Hours, time.Minutes, time.Seconds, ms);
        }

        /// <summary>
        /// Returns a struct representation of a TimeCode with decimal hh:mm[:|;]ss:ff values for each unit.
        /// </summary>
        public TimeCodeTime ToTimeCodeTime()
        {
            return time;
        }
        #endregion

        #region Operators, Object Comparisons, Static Object Constructors

        /// <summary>
        /// Compares one TimeCode object to another by testing the following features:
        /// <para>
        ///     Time Scale as the first numerator
        /// </para>
        /// <para>
        ///     Frame Duration as the second numerator. 
        /// </para>
        /// <para>
        ///     Drop vs. regular timecode state is accounted for.
        /// </para>
        /// <para>
        ///     The total frame count.
        /// </para>
        /// </summary>
        /// <param name="a">The first TimeCode instance for comparison</param>
        /// <param name="b">The second TimeCode instance for copmarison</param>
        /// <returns></returns>
        public static bool operator ==(TimeCode a, TimeCode b)
        {
            // The casts to object avoid calling this operator again recursively.
            if ((object)a == null && (object)b == null)
                return true;

            if ((object)a == null || (object)b == null)
                return false;

            // Equality needs the same time scale, frame duration and drop flag. Modulus is not
            // compared, and the ordering operators below compare only frame counts.
            if (a.scale != b.scale)
                return false;

            if (a.duration != b.duration)
                return false;

            if (a.drop != b.drop)
                return false;

            return a.frames == b.frames;
        }

        /// <summary>
        /// Inequality of one TimeCode object to another, by time scale, frame duration, drop flag
        /// and total measured duration (in frames).
        /// </summary>
        /// <param name="a">The first TimeCode instance for comparison</param>
        /// <param name="b">The second TimeCode instance for copmarison</param>
        /// <returns></returns>
        public static bool operator !=(TimeCode a, TimeCode b)
        {
            if ((object)a == null && (object)b == null)
                return false;

            if ((object)a == null || (object)b == null)
                return true;

            if (a.scale != b.scale)
                return true;

            if (a.duration != b.duration)
                return true;

            if (a.drop != b.drop)
                return true;

            return a.frames != b.frames;
        }

        /// <summary>
        /// Comparison operator for a TimeCode object to another, examines whether 
        /// the distance between the objects't total measured duration (in frames), 
        /// where one object's frame total is larger than the other's.
        /// </summary>
        /// <param name="a">The left value object for comparison</param>
        /// <param name="b">The right value object for comparison</param>
        public static bool operator >(TimeCode a, TimeCode b)
        {
            // The ordering operators ignore rate and drop flag, and they throw when either side is
            // null.
            return a.frames > b.frames;
        }

        /// <summary>
        /// Comparison operator for a TimeCode object to another, examines whether 
        /// the distance between the objects't total measured duration (in frames), 
        /// where one object's frame total is larger than the other's.
        /// </summary>
        /// <param name="a">The left value object for comparison</param>
        /// <param name="b">The right value object for comparison</param>
        public static bool operator >(TimeCode a, int b)
        {
            return a.frames > b;
        }

        /// <summary>
        /// Comparison operator for a TimeCode object to another, examines whether 
        /// the distance between the objects't total measured duration (in frames), 
        /// where one object's frame total is shorter than the other's.
        /// </summary>
        /// <param name="a">The left value object for comparison</param>
        /// <param name="b">The right value object for comparison</param>
        public static bool operator <(TimeCode a, TimeCode b)
        {
            return a.frames < b.frames;
        }

        /// <summary>
        /// Comparison operator for a TimeCode object to another, examines whether 
        /// the distance between the objects't total measured duration (in frames), 
        /// where one object's frame total is shorter than the other's.
        /// </summary>
        /// <param name="a">The left value object for comparison</param>
        /// <param name="b">The right value object for comparison</param>
        public static bool operator <(TimeCode a, int b)
        {
            return a.frames < b;
        }

        /// <summary>
        /// Comparison operator for a TimeCode object to another, examines whether 
        /// the distance between the objects't total measured duration (in frames), 
        /// where one object's frame total is larger than or equal to the other value.
        /// </summary>
        /// <param name="a">The left value object for comparison</param>
        /// <param name="b">The right value for comparison</param>
        public static bool operator >=(TimeCode a, TimeCode b)
        {
            return a.frames >= b.frames;
        }

        /// <summary>
        /// Comparison operator for a TimeCode object to another, examines whether 
        /// the distance between the objects't total measured duration (in frames), 
        /// where one object's frame total is larger than or equal to the other value.
        /// </summary>
        /// <param name="a">The left value object for comparison</param>
        /// <param name="b">The TimeCode object for comparison</param>
        public static bool operator >=(TimeCode a, int b)
        {
            return a.frames >= b;
        }

        /// <summary>
        /// Comparison operator for a TimeCode object to another, examines whether 
        /// the distance between the objects't total measured duration (in frames), 
        /// where one object's frame total is smaller than or equal to the other value.
        /// </summary>
        /// <param name="a">The left value object for comparison</param>
        /// <param name="b">The right value for comparison</param>
        public static bool operator <=(TimeCode a, TimeCode b)
        {
            return a.frames <= b.frames;
        }

        /// <summary>
        /// Comparison operator for a TimeCode object to another, examines whether 
        /// the distance between the objects't total measured duration (in frames), 
        /// where one object's frame total is smaller than or equal to the other value.
        /// </summary>
        /// <param name="a">The left value object for comparison</param>
        /// <param name="b">The right value of comparison</param>
        public static bool operator <=(TimeCode a, int b)
        {
            return a.frames <= b;
        }

        /// <summary>
        /// Addition operator for a TimeCode object to another, adds the two of them together.
        /// The distance between the two objects is not measured, the frames are added together.
        /// </summary>
        /// <param name="a">The left value object for addition</param>
        /// <param name="b">The TimeCode object to be added</param>
        /// <returns>A new TimeCode object for representing the sum of the addition operator.</returns>
        public static TimeCode operator +(TimeCode a, TimeCode b)
        {
            // The result takes the timebase of the left operand. The right operand's frames are
            // added as raw counts whatever its rate.
            TimeCode newTimeCode = new TimeCode(a.scale, a.duration, a.modulus, a.drop);
            newTimeCode.TotalFrames = a.frames + b.frames;
            return newTimeCode;
        }

        /// <summary>
        /// Addition operator for a TimeCode object to another, adds the two of them together.
        /// The distance between the two objects is not measured, the frames are added together.
        /// </summary>
        /// <param name="a">The left value object for addition</param>
        /// <param name="b">A given value to be added to a TimeCode object</param>
        /// <returns>A new TimeCode object for representing the sum of the addition operator.</returns>
        public static TimeCode operator +(TimeCode a, int b)
        {
            TimeCode newTimeCode = new TimeCode(a.scale, a.duration, a.modulus, a.drop);
            newTimeCode.TotalFrames = a.frames + b;
            return newTimeCode;
        }


        /// <summary>
        /// Subtraction operator for a TimeCode objects, does NOT do absolute distances. Simply subtracts the two of them. 
        /// </summary>
        /// <param name="a">The left value object for subtraction</param>
        /// <param name="b">The TimeCode object to be subtracted from the left value object.</param>
        /// <returns>A new TimeCode object for representing the result of the subtraction operator.</returns>
        public static TimeCode operator -(TimeCode a, TimeCode b)
        {
            TimeCode newTimeCode = new TimeCode(a.scale, a.duration, a.modulus, a.drop);
            // A negative difference wraps through midnight rather than staying negative.
            newTimeCode.TotalFrames = a.frames - b.frames;
            return newTimeCode;
        }


        /// <summary>
        /// Subtraction operator for a TimeCode objects, does NOT do absolute distances. Simply subtracts the two of them. 
        /// </summary>
        /// <param name="a">The left value object for subtraction</param>
        /// <param name="b">The given value to be subtracted from the left value object.</param>
        /// <returns>A new TimeCode object for representing the result of the subtraction operator.</returns>
        public static TimeCode operator -(TimeCode a, int b)
        {
            TimeCode newTimeCode = new TimeCode(a.scale, a.duration, a.modulus, a.drop);
            newTimeCode.TotalFrames = a.frames - b;
            return newTimeCode;
        }

        /// <summary>
        /// Returns a TimeCode given a specific TimeCodeTime value, double representation of the frame rate,
        /// and the drop flag.
        /// </summary>
        /// <param name="time">A TimeCodeTime value representing clock time.</param>
        /// <param name="rate">A double representing the framing rate.</param>
        /// <param name="drop"></param>
        /// <returns>A TimeCode object with the specific values.</returns>
        public static TimeCode FromDecimal(TimeCodeTime time, double rate, bool drop)
        {
            TimeCode code = new TimeCode(rate, drop);
            code.FromDecimal(time);
            return code;
        }
        
        /// <summary>
        /// Returns a TimeCode given a time scale, frame duration, modulus and the drop flag.
        /// </summary>
        /// <param name="time">A TimeCodeTime value representing clock time.</param>
        /// <param name="scale">The time scale specified in ticks.</param>
        /// <param name="duration">The duration of one frame in the time scale ticks.</param>
        /// <param name="modulus">The teleological aspect of the TimeCode frames and the framing rate.</param>
        /// <param name="drop">Whether the drop flag is set.</param>
        /// <returns>A TimeCode object with the specific values.</returns>
        public static TimeCode FromDecimal(TimeCodeTime time, long scale, long duration, int modulus, bool drop)
        {
            TimeCode code = new TimeCode(scale, duration, modulus, drop);
            code.FromDecimal(time);
            return code;
        }
        
        /// <summary>
        /// TimeCode.FromTime
        /// </summary>
        /// <param name="time"></param>
        /// <param name="rate"></param>
        /// <param name="drop"></param>
        public static TimeCode FromTime(TimeCodeTime time, double rate, bool drop)
        {
            TimeCode code = new TimeCode(rate, drop);
            code.FromTime(time);
            return code;
        }

        /// <summary>
        /// TimeCode.FromTimeSpan...
        /// </summary>
        /// <param name="time"></param>
        /// <param name="rate"></param>
        /// <param name="drop"></param>
        /// <returns></returns>
        public static TimeCode FromTimeSpan(TimeSpan time, double rate, bool drop)
        {
            TimeCode code = new TimeCode(rate, drop);
            // Days and sub-second parts of the span are dropped, and frames always start at zero.
            code.time.Hours = (byte)time.Hours;
            code.time.Minutes = (byte)time.Minutes;
            code.time.Seconds = (byte)time.Seconds;
            code.time.Frames  = 0;
            code.TimeToFrames();
            return code;
        }

        /// <summary>
        /// TimeCode.FromTime
        /// </summary>
        /// <param name="time"></param>
        /// <param name="scale"></param>
        /// <param name="duration"></param>
        /// <param name="modulus"></param>
        /// <param name="drop"></param>
        public static TimeCode FromTime(TimeCodeTime time, long scale, long duration, int modulus, bool drop)
        {
            TimeCode code = new TimeCode(scale, duration, modulus, drop);
            code.FromTime(time);
            return code;
        }

        /// <summary>
        /// Parses a string representation of a timecode, such as 00:00:00:00@ 1
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static TimeCode Parse(string value)
        {
            int i = value.IndexOf('@');
            if (i < 0)
            {
                throw new FormatException("Value must be in the format 'hh:mm:ss[:|;]ff@rr[.rrr]'");
            }

            // The rate may carry a dot or, as ToString writes it under a decimal comma culture, a
            // comma; both are read as the decimal point.
            double r = Double.Parse(value.Substring(i + 1).Replace(',', '.'), CultureInfo.InvariantCulture);
            return Parse(value.Substring(0, i), r);
        }

        /// <summary>
        /// Creates a TimeCode object from a passed string and frame-rate as a double.
        /// </summary>
        /// <param name="value">The string value such as 00:00:00:00</param>
        /// <param name="rate">The rate in frames, such as 25.0</param>
        /// <returns></returns>
        public static TimeCode Parse(string value, double rate)
        {
            // Drop mode is inferred only from a ';' at position 8. A ';' in other positions does
            // not enable it.
            TimeCode parsedCode = new TimeCode(rate, (value.Length > 8 && value[8] == ';'));
            parsedCode.FromString(value);
            return parsedCode;
        }

        /// <summary>
        /// Static TimeCode initializer that processes a string, scale, duration and modulus. The string is processed for 
        /// a drop frame flag, and the TimeCode instance is initialized with the specific settings supplied (to allow for
        /// more exotic framerates).
        /// </summary>
        /// <param name="value">Parsable human-readable .NET TimeCode supported string</param>
        /// <param name="scale">Time scale in ticks.</param>
        /// <param name="duration">The duration of a frame in ticks.</param>
        /// <param name="modulus">The number of frames in a second.</param>
        /// <returns></returns>
        public static TimeCode Parse(string value, long scale, long duration, int modulus)
        {
            var code = new TimeCode(scale, duration, modulus, (value.Length > 8 && value[8] == ';'));
            code.FromString(value);
            return code;
        }
        #endregion

        private int frames;
        private TimeCodeTime time = new TimeCodeTime();
        private long scale;
        private long duration;
        private int modulus;
        private bool drop;
        private int midnight;



        #region IComparable<T> and IComparable Members

        public int CompareTo(TimeCode other)
        {
            // Subtraction as a comparison is sufficient here, since frame counts stay within one
            // day.
            return frames - other.frames;
        }

        public int CompareTo(object obj)
        {
            if (obj is TimeCode)
            {
                return frames - ((TimeCode)obj).frames;
            }

            throw new ArgumentException("The supplied object is not a TimeCode.");
        }
        #endregion

        #region Overrides
        public override bool Equals(object obj)
        {
            if (obj is TimeCode)
            {
                // Equals and == agree, and GetHashCode is built from the same fields, so equal
                // timecodes hash alike in a hashed collection.
                return (TimeCode)obj == this;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int h = scale.GetHashCode();
                h = h * 31 + duration.GetHashCode();
                h = h * 31 + drop.GetHashCode();
                return h * 31 + frames;
            }
        }
        #endregion
    }
}
