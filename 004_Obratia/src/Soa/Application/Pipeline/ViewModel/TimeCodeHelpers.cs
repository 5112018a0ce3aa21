/*
 * Turns typed time-code text into a TimeCode value and keeps its parts in step. A value set on
 * InputString is first trimmed by StringLengthScrubber. When the value is set locally, its last
 * ':' or ';' picks the drop-frame format and TimeCodeStringParser splits the text into hours,
 * minutes, seconds and frames. UpdateCurrentValueFromInput carries overflowing fields upward,
 * writes the result into the wrapped TimeCode and assigns a clone to CurrentValue. Each
 * CurrentValue change rewrites the four two-digit string fields and raises CurrentValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Soa.Media;

namespace Obratia.Soa.Application.Pipeline.ViewModel
{
    /// <summary>
    /// Event data for TimeCodeAdapter.CurrentValueChanged, holding the CurrentValue from before and
    /// after the change.
    /// </summary>
    public class TimeCodeChangedArgs : EventArgs
    {
        public TimeCodeChangedArgs(TimeCode origTimeCode, TimeCode newTimeCode)
        {
            OrigTimeCode = origTimeCode;
            NewTimeCode = newTimeCode;
        }

        public TimeCode OrigTimeCode { get; private set; }

        public TimeCode NewTimeCode { get; private set; }
    }

    /// <summary>
    /// Links a text input to a TimeCode. InputString and the four string fields are dependency
    /// properties meant for binding from the view, and CurrentValue holds the parsed result, so
    /// two-way bindings pick up each update.
    /// </summary>
    public class TimeCodeAdapter : DependencyObject
    {
        /// <summary>
        /// The working TimeCode that parsing writes into. It is replaced whenever DropFrameFormat
        /// changes, and CurrentValue is given the result of its Clone, not this instance.
        /// </summary>
        private TimeCode wrappedTimeCode;
        /// <summary>
        /// Keeps the result of the latest Parse, which UpdateCurrentValueFromInput reads later.
        /// </summary>
        private readonly TimeCodeStringParser stringParser = new TimeCodeStringParser();

        public TimeCodeAdapter(double frameRate, bool useDropFrameFormat)
        {
            this.wrappedTimeCode = new TimeCode(frameRate, useDropFrameFormat);
            // When useDropFrameFormat is true, this differs from the false default, so
            // OnDropFrameFormatChanged runs: it rebuilds wrappedTimeCode with the same settings
            // and resets CurrentValue to its default. When it is false, no callback runs.
            DropFrameFormat = useDropFrameFormat;
        }

        public event EventHandler<TimeCodeChangedArgs> CurrentValueChanged;

        /// <summary>
        /// Each assigned value passes through OnCoerceInputStringValue before it is stored, and
        /// OnInputStringChanged runs only when the coerced value differs from the old one.
        /// </summary>
        public static readonly DependencyProperty InputStringProperty = DependencyProperty.Register("InputString", typeof(string), typeof(TimeCodeAdapter),
            new PropertyMetadata(string.Empty, OnInputStringChanged, OnCoerceInputStringValue));

        public static readonly DependencyProperty HoursProperty = DependencyProperty.Register("Hours", typeof(string), typeof(TimeCodeAdapter),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty MinutesProperty = DependencyProperty.Register("Minutes", typeof(string), typeof(TimeCodeAdapter),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SecondsProperty = DependencyProperty.Register("Seconds", typeof(string), typeof(TimeCodeAdapter),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty FramesProperty = DependencyProperty.Register("Frames", typeof(string), typeof(TimeCodeAdapter),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The default is one TimeCode built at type initialisation with rate 29.97 and no drop
        /// frame, so every adapter without its own value reads that same object.
        /// </summary>
        public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register("CurrentValue", typeof(TimeCode), typeof(TimeCodeAdapter),
            new FrameworkPropertyMetadata(new TimeCode(29.97, false), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCurrentValueChanged));

        public static readonly DependencyProperty DropFrameFormatProperty = DependencyProperty.Register("DropFrameFormat", typeof(bool), typeof(TimeCodeAdapter),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDropFrameFormatChanged));

        public string InputString
        {
            get { return (string)GetValue(InputStringProperty); }
            set { SetValue(InputStringProperty, value); }
        }

        public string Hours
        {
            get { return (string)GetValue(HoursProperty); }
            set { SetValue(HoursProperty, value); }
        }

        public string Minutes
        {
            get { return (string)GetValue(MinutesProperty); }
            set { SetValue(MinutesProperty, value); }
        }

        public string Seconds
        {
            get { return (string)GetValue(SecondsProperty); }
            set { SetValue(SecondsProperty, value); }
        }

        public string Frames
        {
            get { return (string)GetValue(FramesProperty); }
            set { SetValue(FramesProperty, value); }
        }

        public TimeCode CurrentValue
        {
            get { return GetValue(CurrentValueProperty) as TimeCode; }
            set { SetValue(CurrentValueProperty, value); }
        }

        public bool DropFrameFormat
        {
            get { return (bool)GetValue(DropFrameFormatProperty); }
            set { SetValue(DropFrameFormatProperty, value); }
        }

        public double FrameRate
        {
            get 
            {
                return this.wrappedTimeCode.FrameRate;
            }
        }

        /// <summary>
        /// Off by default, in which case parsing leaves the four string fields alone until
        /// UpdateCurrentValueFromInput or a CurrentValue change writes them.
        /// </summary>
        public bool AutoUpdateTimeFields { get; set; }

        /// <summary>
        /// Updates the current value from the time-coded input.
        /// </summary>
        public void UpdateCurrentValueFromInput()
        {
            // Uses the time from the most recent Parse after CorrectTimeCodeTime has carried
            // overflowing frames, seconds and minutes upward.
            TimeCodeTime correctedTime = CorrectTimeCodeTime(stringParser.ParsedTimeCodeTime);

            // A corrected time of 24 hours or more is not converted; TotalFrames is set to -1
            // instead.
            if (correctedTime.Hours >= 24)
            {
                wrappedTimeCode.TotalFrames = -1;
            }
            else
            {
                wrappedTimeCode.FromTime(correctedTime);
            }

            TimeCode toTimeCode = wrappedTimeCode.Clone();

            // CurrentValue is reassigned only when != reports a difference. Only that assignment
            // triggers OnCurrentValueChanged and the event.
            if (CurrentValue != toTimeCode)
            {
                CurrentValue = toTimeCode;
            }

            // Runs even when CurrentValue was not reassigned, so after every call the fields are
            // rewritten in two-digit form; for example, a typed 5 shows as 05.
            UpdateTimeFields(CurrentValue.Hours, CurrentValue.Minutes, CurrentValue.Seconds, CurrentValue.Frames);
        }

        /// <summary>
        /// Clears the locally set input string.
        /// </summary>
        public void ResetInput()
        {
            // Removing the local value returns InputString to its empty default.
            // OnInputStringChanged still runs, but it finds no local value, so nothing is parsed
            // and the fields keep their text.
            ClearValue(InputStringProperty);
        }

        public override string ToString()
        {
            // Picks the frame separator from the drop-frame flag: ';' for drop frame, ':'
            // otherwise.
            string format = DropFrameFormat ? "00:00:00;00" : "00:00:00:00";
            return wrappedTimeCode.ToString(format);
        }

        #region Dependency Property Changed Handlers

        private static void OnInputStringChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            TimeCodeAdapter instance = obj as TimeCodeAdapter;
            if (instance != null)
            {
                instance.OnInputStringChanged();
            }
        }

        private static void OnCurrentValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            TimeCodeAdapter instance = obj as TimeCodeAdapter;
            if (instance != null)
            {
                instance.OnCurrentValueChanged(args.OldValue as TimeCode, args.NewValue as TimeCode);
            }
        }

        private static void OnDropFrameFormatChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            TimeCodeAdapter instance = obj as TimeCodeAdapter;
            if (instance != null)
            {
                instance.OnDropFrameFormatChanged((bool)args.NewValue);
            }
        }

        /// <summary>
        /// Coercion trims over-long input before it is stored, so OnInputStringChanged and the
        /// parser only see the scrubbed string.
        /// </summary>
        private static object OnCoerceInputStringValue(DependencyObject obj, object baseValue)
        {
            string unscrubbedString = baseValue as string;

            string scrubbedString = StringLengthScrubber.Scrub(unscrubbedString);

            Logger.DebugLog(string.Format("Scrubbed time code string: {0}", scrubbedString));

            return scrubbedString;
        }


        #region Helper Methods

        private void OnInputStringChanged()
        {
            // Parses only when InputString has a local value, whether set directly or through a
            // binding. The change caused by ClearValue in ResetInput is ignored.
            if (this.ReadLocalValue(InputStringProperty) != DependencyProperty.UnsetValue)
            {
                // Runs before parsing, so any format change (which rebuilds wrappedTimeCode and
                // resets CurrentValue) happens first and cannot disturb the new parse result.
                ChangeDropFrameFormatFromInputString();

                this.stringParser.Parse(InputString);

                byte hours = stringParser.ParsedTimeCodeTime.Hours;
                byte minutes = stringParser.ParsedTimeCodeTime.Minutes;
                byte seconds = stringParser.ParsedTimeCodeTime.Seconds;
                byte frames = stringParser.ParsedTimeCodeTime.Frames;

                // read this as 'autoupdate parsed time code string data in time code'
                // this isn't desirable to do when straight input is typed in,
                // but only want to refresh data when the user exits focus or moves
                // out of field (or whatever may trigger the autoupdate flag)
                if (AutoUpdateTimeFields)
                {
                    // The fields get the raw parsed numbers, not yet corrected; a typed 75 in the
                    // frame position still shows as 75 here.
                    UpdateTimeFields(hours, minutes, seconds, frames);
                }
            }
        }

        private void ChangeDropFrameFormatFromInputString()
        {
            string input = InputString;

            // Only ':' and ';' decide the format, and '.' is ignored. A string with neither leaves
            // DropFrameFormat as it was. For 01:02:03;04 the last separator is ';', so drop frame
            // is switched on.
            int indexOfLastSubstringSeparator = input.LastIndexOfAny(new char[] { ':',';' });

            if (indexOfLastSubstringSeparator != -1)
            {
                this.DropFrameFormat = (input[indexOfLastSubstringSeparator] == ';');
            }
        }

        private void OnCurrentValueChanged(TimeCode oldTimeCode, TimeCode newTimeCode)
        {
            // The fields are rewritten before listeners are notified, so CurrentValueChanged
            // handlers already see matching fields.
            UpdateTimeFields(newTimeCode.Hours, newTimeCode.Minutes, newTimeCode.Seconds, newTimeCode.Frames);

            FireValueChanged(new TimeCodeChangedArgs(oldTimeCode, newTimeCode));
        }

        private void OnDropFrameFormatChanged(bool newValue)
        {
            double frameRate = wrappedTimeCode.FrameRate;
            // A new TimeCode with the same frame rate replaces the old one, so the time held
            // before is not carried over.
            wrappedTimeCode = new TimeCode(frameRate, newValue);

            // SetCurrentValue resets the value without replacing a binding on CurrentValue. The
            // reset raises CurrentValueChanged when the old value differed from the default.
            SetCurrentValue(CurrentValueProperty, CurrentValueProperty.GetMetadata(this).DefaultValue);
        }

        private void UpdateTimeFields(byte hours, byte minutes, byte seconds, byte frames)
        {
            Hours = hours.ToString("00");
            Minutes = minutes.ToString("00");
            Seconds = seconds.ToString("00");
            Frames = frames.ToString("00");
        }

        private void FireValueChanged(TimeCodeChangedArgs timeCodeChangedArgs)
        {
            if (CurrentValueChanged != null) CurrentValueChanged(this, timeCodeChangedArgs);
        }

        /// <summary>
        /// Carries overflow upward one unit at a time, and hours are not capped here. With a
        /// Modulus of 30, 01:59:59:45 becomes 01:59:60:15, then 01:60:00:15, then 02:00:00:15.
        /// </summary>
        private TimeCodeTime CorrectTimeCodeTime(TimeCodeTime inputTimeCode)
        {
            TimeCodeTime tct = inputTimeCode;

            while (tct.Frames >= wrappedTimeCode.Modulus)
            {
                tct.Seconds = (byte)(tct.Seconds + 1);
                tct.Frames = (byte)(tct.Frames - (byte)wrappedTimeCode.Modulus);
            }

            while (tct.Seconds >= 60)
            {
                tct.Minutes = (byte)(tct.Minutes + 1);
                tct.Seconds = (byte)(tct.Seconds - 60);
            }

            while (tct.Minutes >= 60)
            {
                tct.Hours = (byte)(tct.Hours + 1);
                tct.Minutes = (byte)(tct.Minutes - 60);
            }

            return tct;
        }

        #endregion
        #endregion
    }

    /// <summary>
    /// Parses substrings separated by ':' ';' or '.' and creates a time display
    /// in hours:minutes:seconds:frames format.
    /// </summary>
    public class TimeCodeStringParser
    {
        #region Private Stuff

        /// <summary>
        /// Fills the fields that have no pair of their own, formatted as 00.
        /// </summary>
        private const int DEFAULTFIELDVALUE = 0;

        #endregion

        public TimeCodeStringParser()
        {
        }

        /// <summary>
        /// The currently parsed Time Code Time values.
        /// Either the default values, or those from the latest run of Parse.
        /// </summary>
        public TimeCodeTime ParsedTimeCodeTime { get; private set; }

        /// <summary>
        /// Splits the input string into substrings, and then
        /// initialises the parsed time code time object based on the smaller pieces.
        /// </summary>
        /// <param name="inputString"></param>
        public void Parse(string inputString)
        {
            // Each call replaces ParsedTimeCodeTime with a new result.
            var parsedSubStrings = ParseSubstrings(inputString);
            UpdateTimeCodeTime(parsedSubStrings);
        }

        #region Helper Methods

        /// <summary>
        /// Normalises any input into two-digit pairs. For 1:2:3;4 the pieces 1, 2, 3, 4 are padded
        /// to 01, 02, 03, 04, joined as 01020304, then cut back into 01, 02, 03, 04. Digits without
        /// separators are paired from the right, so 12345 becomes 1, 23, 45.
        /// </summary>
        private Stack<string> ParseSubstrings(string inputString)
        {
            char[] substringSeparators = { ':', ';', '.' };
            // Splits into at most four pieces; any further separators stay inside the fourth
            // piece, so 1:2:3:4:5 ends with the piece 4:5.
            string[] splitStrings = inputString.Split(substringSeparators, 4);
            splitStrings = ReplaceEmptyStringsWithZero(splitStrings);
            splitStrings = FormatSubStringsToTwoDigits(splitStrings);
            // Joining removes the boundaries, so a piece longer than two digits spills into the
            // next pair: 123:4 gives 12304, which is read as 1, 23, 04.
            string fullStringUnseparated = string.Concat(splitStrings);
            splitStrings = MakeNumericalSubstrings(fullStringUnseparated);

            return MakeSubStringStack(splitStrings);
        }

        private string[] FormatSubStringsToTwoDigits(string[] subStrings)
        {
            int totalSubStrings = subStrings.Length;
            string[] reformattedSubStrings = new string[totalSubStrings];

            for (int i = 0; i < totalSubStrings; ++i)
            {
                reformattedSubStrings[i] = subStrings[i];

                uint tempValue = 0;
                // Only values below 10 are padded, so 7 becomes 07 while 12 and non-numeric text
                // pass through unchanged.
                if (uint.TryParse(reformattedSubStrings[i], out tempValue) && tempValue < 10)
                {
                    reformattedSubStrings[i] = tempValue.ToString("00");
                }
            }

            return reformattedSubStrings;
        }

        private string[] ReplaceEmptyStringsWithZero(string[] subStrings)
        {
            int totalSubStrings = subStrings.Length;
            string[] reformattedSubStrings = new string[totalSubStrings];

            for (int i = 0; i < totalSubStrings; ++i)
            {
                reformattedSubStrings[i] = subStrings[i];
                // Empty pieces, from leading, trailing or doubled separators, count as 00. An
                // empty input gives a single 00 piece.
                if (reformattedSubStrings[i] == string.Empty)
                {
                    reformattedSubStrings[i] = "00";
                }
            }

            return reformattedSubStrings;
        }

        private Stack<string> MakeSubStringStack(string[] subStrings)
        {
            Stack<string> subStringStack = new Stack<string>();

            foreach (string subString in subStrings)
            {
                string tempstr = subString;

                uint asNumber = 0;
                // A pair that is not a number, such as :5, leaves asNumber at 0 and is pushed as
                // 00.
                uint.TryParse(tempstr, out asNumber);

                tempstr = asNumber.ToString("00");

                Logger.DebugLog(string.Format("Pushing substring {0} to stack", tempstr));
                // Pairs are pushed left to right, so the rightmost pair ends on top and is popped
                // first as frames.
                subStringStack.Push(tempstr);
            }

            return subStringStack;
        }

        private bool IsNumber(string timeCodeString)
        {
            long number = 0;

            bool canParseToNumber = long.TryParse(timeCodeString, out number);

            return canParseToNumber;
        }

        private bool HasDivisorChars(string timeCodeString)
        {
            bool separatorFound = timeCodeString.Contains(':');
            bool dropFrameSeparatorFound = timeCodeString.Contains(';');
            bool allMillisecondSeparatorFound = timeCodeString.Contains('.');

            return (separatorFound || dropFrameSeparatorFound || allMillisecondSeparatorFound);
        }

        private string[] MakeNumericalSubstrings(string timeCodeString)
        {
            // An odd-length string gives up its first character as a lone piece so that the rest
            // splits evenly into pairs.
            bool hasOddLength = (timeCodeString.Length % 2) != 0;

            List<string> tempList = new List<string>();
            if (hasOddLength)
                tempList.Add(timeCodeString.Substring(0, 1));

            string modifiableTCString = hasOddLength ? timeCodeString.Remove(0, 1) : timeCodeString;

            for (int i = 0; i < modifiableTCString.Length; i += 2)
            {
                string subString = modifiableTCString.Substring(i, 2);
                tempList.Add(subString);
            }

            return tempList.ToArray();
        }

        private void UpdateTimeCodeTime(Stack<string> stringStack)
        {
            string strDefaultValue = DEFAULTFIELDVALUE.ToString("00");

            string strHours = strDefaultValue;
            string strMinutes = strDefaultValue;
            string strSeconds = strDefaultValue;
            string strFrames = strDefaultValue;

            // Fields are filled from the right. With the pairs 12 and 34, frames is 34, seconds is
            // 12, and minutes and hours stay 00. Pairs beyond the fourth stay on the stack and are
            // ignored.
            if (stringStack.Count >= 1)
                strFrames = stringStack.Pop();
            if (stringStack.Count >= 1)
                strSeconds = stringStack.Pop();
            if (stringStack.Count >= 1)
                strMinutes = stringStack.Pop();
            if (stringStack.Count >= 1)
                strHours = stringStack.Pop();


            // Each string here is at most two digits, so every byte.Parse result falls between 0
            // and 99.
            TimeCodeTime tcTime = new TimeCodeTime()
            {
                Hours = byte.Parse(strHours),
                Minutes = byte.Parse(strMinutes),
                Seconds = byte.Parse(strSeconds),
                Frames = byte.Parse(strFrames),
            };

            this.ParsedTimeCodeTime = tcTime;
        }

        #endregion
    }

    /// <summary>
    /// Removes extra junk out of the input string, and replaces the string
    /// with the last MAXSTRINGLENGTH digits.
    /// Useful with the ValidationCappedMaskedTextBox.
    /// </summary>
    public static class StringLengthScrubber
    {
        /// <summary>
        /// Eleven characters fit a full hh:mm:ss:ff string with its three separators.
        /// </summary>
        private static int MAXSTRINGLENGTH = 11;
        /// <summary>
        /// Eight digits is the same string without separators.
        /// </summary>
        private static int MAXALLDIGITSLENGTH = 8;

        /// <summary>
        /// Determines whether this is a timecode string or a normal number.
        /// Normal numbers can have 8 digits, timecode strings can have as many as 11.
        /// Returns a substring that represents the end of the string.
        /// </summary>
        /// <param name="timeCodeString">The string from the masked text box - during input.</param>
        /// <returns>The portion of the string that can be parsed into numbers.</returns>
        public static string Scrub(string timeCodeString)
        {
            // Keeps the last characters, so input past the limit drops its oldest characters from
            // the front: 123456789 becomes 23456789, and 00:00:00:001 becomes 0:00:00:001. Text
            // that has other characters but no separator is returned unchanged, as is an empty
            // string.
            int strLen = timeCodeString.Length;
            string returnString = timeCodeString;
            if (HasDivisorChars(timeCodeString))
            {
                if (strLen > MAXSTRINGLENGTH)
                {
                    returnString = timeCodeString.Remove(0, strLen - MAXSTRINGLENGTH);
                }
            }
            // else if string is_a_number && strLen > 8
            else if (AllDigits(timeCodeString) && strLen > MAXALLDIGITSLENGTH)
            {
                returnString = timeCodeString.Remove(0, strLen - MAXALLDIGITSLENGTH);
            }

            return returnString;
        }

        #region Private Helpers

        private static bool HasDivisorChars(string timeCodeString)
        {
            bool separatorFound = timeCodeString.Contains(':');
            separatorFound |= timeCodeString.Contains(';');
            separatorFound |= timeCodeString.Contains('.');
            return separatorFound;
        }

        private static bool AllDigits(string timeCodeString)
        {
            bool allDigit = true;
            for (int i = 0; i < timeCodeString.Length; ++i)
            {
                int tempInt = 0;
                // Each character is tested alone, so any letter, sign or space makes the result
                // false, while an empty string counts as all digits.
                if (!int.TryParse(timeCodeString.Substring(i, 1), out tempInt))
                {
                    allDigit = false;
                    break;
                }
            }
            return allDigit;
        }

        #endregion
    }
}
