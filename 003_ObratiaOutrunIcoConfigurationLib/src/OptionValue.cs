/*
 * Holds one option value together with its declared ValueTypes, and converts incoming objects to
 * that type before storing them. SetValue routes input through ParseValue, which reads the
 * matching typed accessor on a throwaway instance. The stored value changes only when Equals
 * reports a difference; then OptionValueChanged fires with the old value before the Value
 * property-change notice is sent. The typed accessors convert through the object's string form and
 * throw on a mismatch, which is the test IsValidValue relies on. Format restrictions are kept per
 * restriction type.
 */
using System;
using System.Collections.Generic;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    public class OptionValue : ConfigurationBase
    {
        #region Member Variables

        private Object value;
        private ValueTypes valueType;


        // List of FormatConfigurations that show what type of option this is. Used for restricting and filtering option values. For example - to disallow keysettings when the output container is mp2
        private Dictionary <FormatRestriction.FormatRestrictionType, FormatRestriction> formatRestrictionDictionary = new Dictionary <FormatRestriction.FormatRestrictionType, FormatRestriction> ();

        #endregion

        #region Constructors

        public OptionValue() {}

        public OptionValue(ValueTypes valueType)
        {
            ValueType = valueType;
        }
        #endregion

        /// <summary>
        /// True when ParseValue accepts the input for the current ValueType. A null input fails for
        /// the parsed types because their accessors call ToString, while IntegerList, StringList
        /// and Password accept any input.
        /// </summary>
        public Boolean IsValidValue(Object value)
        {
            try
            {
                ParseValue(value);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// False for null and for values whose string form is empty.
        /// </summary>
        public bool IsSet
        {
            get { return value != null && !string.IsNullOrEmpty(StringValue); }
        }
  
        #region Get-set methods
        
        public FormatRestriction GetFormatRestriction(FormatRestriction.FormatRestrictionType type)
        {
            if (formatRestrictionDictionary.ContainsKey(type))
            {
                return formatRestrictionDictionary[type];
            }
            return null;
        }

        /// <summary>
        /// Holds one restriction per type. Adding a second restriction of the same type makes the
        /// dictionary throw, and that is rethrown as an Exception naming the type.
        /// </summary>
        public void AddFormatRestriction(FormatRestriction.FormatRestrictionType type, FormatRestriction formatRestriction)
        {
            try
            {
                formatRestrictionDictionary.Add(type, formatRestriction);
            }
            catch (Exception e)
            {
                throw new Exception("FormatRestriction already added: "+type.ToString()+"\n"+e.ToString());
            }
        
        }

        #endregion

       #region Events & Handlers

        public event OptionChanged OptionValueChanged;

        protected virtual void OnOptionValueChanged(ConfigurationEventArgs e)
        {
            if (OptionValueChanged != null) OptionValueChanged.Invoke(this, e);
        }
        #endregion

        public Object Value
        {
            get {
                return value; 
            }
            set 
            {
                // Assigning through the property counts as a direct set.
                this.SetValue(value);
            }
        }

        public void SetValue(Object value)
        {
            SetValue(value, true);
        }

        /// <summary>
        /// Null is logged and ignored, so SetValue cannot clear the value back to null. If parsing
        /// fails, the raw input is kept and stored anyway. The event arguments are built before the
        /// assignment, so OldValue holds the previous value that the undo history reads.
        /// </summary>
        public void SetValue(Object value, bool isDirectlySet)
        {
            if (value == null)
            {
                Obratia.Outrun.Utilities.Logging.Logger.Log(Obratia.Outrun.Utilities.Logging.Logger.LogLevel.WARN, this, "Null values currently not supported");
                return;   
            }
            try
            {
                value = ParseValue(value);
            }
            catch
            {
                Obratia.Outrun.Utilities.Logging.Logger.Log(Obratia.Outrun.Utilities.Logging.Logger.LogLevel.WARN, this, "Unable to parse option value to correct type: " + value);
            }
            // Equals compares against the parsed value, so setting the string "5" on an Integer
            // value that already holds 5 raises no event.
            if (this.value == null || !this.value.Equals(value))
            {
                ConfigurationEventArgs e = new ConfigurationEventArgs(isDirectlySet, this.value);
                this.value = value;
                this.OnOptionValueChanged(e);
                SendPropertyChanged("Value");
            }
        }

        private Object ParseValue(Object value)
        {
            OptionValue ov = new OptionValue();
            // Writing the field directly bypasses SetValue, which would lead back into ParseValue.
            ov.value = value; // Set the value without parsing
            // Only the accessor chosen by this instance's ValueType is read. Example: Integer with
            // "42" returns the int 42, while Float with "abc" throws and leaves the outcome to the
            // caller. IntegerList, StringList and Password fall through and return the input
            // unchanged.
            switch (ValueType)
            {
                case ValueTypes.Integer: return ov.IntegerValue;
                case ValueTypes.String: return ov.StringValue;
                case ValueTypes.Float: return ov.FloatValue;
                case ValueTypes.Boolean: return ov.BoolValue;
                case ValueTypes.NonEmptyString: return ov.NonEmptyStringValue;
                case ValueTypes.DateTimeFloat: return ov.DateTimeFloatValue;
            }
            return value;
        }

        /// <summary>
        /// Strings go through Clone, a List&lt;int&gt; goes through Configuration.DeepClone, and
        /// any other value is returned as is. A null Value throws at GetType, so callers check for
        /// null first.
        /// </summary>
        public Object CloneValue()
        {
            Type type = Value.GetType();
            if (type == typeof(string)) 
            {
                return ((string)Value).Clone(); 
            }
            else if (type == typeof(List<int>)) 
            {
                return Obratia.Outrun.Ico.ConfigurationLibrary.Configuration.DeepClone(Value); 
            }
            else
            {
                return Value;
            }    
        }

        public int IntegerValue
        {
            // Parses the string form, so a stored value such as 2.5 throws FormatException.
            get { return Int32.Parse(value.ToString()); }
        }

        public String StringValue
        {
            get { return value.ToString(); }
        }

        public String NonEmptyStringValue
        {
            get 
            {
                // Throws unless at least one character is not whitespace: "  " fails, while " a"
                // passes.
                string strValue = value.ToString();
                if (!string.IsNullOrEmpty(strValue))
                {
                    foreach (char ch in strValue)
                    {
                        if (!char.IsWhiteSpace(ch)) return strValue;
                    }
                }
                throw new Exception("String cannot be null, empty or all whitespace.");
            }
        }

        public float DateTimeFloatValue
        {
            get 
            {
                // TimeSpan ticks are 100 ns, so dividing by 1000 gives units of 0.1 ms. Example:
                // "00:00:01" is 10,000,000 ticks and yields 10000.
                TimeSpan ts = TimeSpan.Parse(value.ToString());
                double time =  ts.Ticks / 1000.0;
                // Negative spans such as "-00:00:01" are rejected here.
                if (time<0)
                {
                    throw new Exception("Can't have a negative time value.");
                }
                else if (time > float.MaxValue || time < -float.MaxValue)
                {
                    throw new Exception("Time value id out of range."); 
                }
                return (float)time;
            }
        }

        public float FloatValue
        {
            // Parses using the current culture's number format.
            get { return float.Parse(value.ToString()); }
        }

        public Boolean BoolValue
        {
            get 
            {
                // "0" and "1" map to false and true. Anything else must already be a boxed
                // Boolean, so the string "true" throws InvalidCastException.
                if (value.ToString().Equals("0"))
                {
                    return false;
                }
                else if (value.ToString().Equals("1"))
                {
                    return true;
                }
                else
                {
                    return (Boolean)value; 
                }
            }
        }

        public List<Object> ValueList
        {
            // Casts the stored object, so a value that is not a List<Object> throws
            // InvalidCastException.
            get{return (List<Object>)value;}
            set { this.value = value; }
        }

        public List<int> IntValueList 
        { 
            // Unboxes each element as an int, so any element that is not a boxed int throws.
            get {return ((List<Object>)value).ConvertAll(new Converter<Object,int>(ConvertObjectToInt));} 
        }

        public List<String> StringValueList 
        { 
            // Returns null instead of throwing when the value is not a List<String>.
            get {return value as List<String>;} 
        }

        public ValueTypes ValueType 
        {
            get { return valueType; }
            set { valueType = value; }
        }

        private int ConvertObjectToInt(Object obj)
        {
            return (int)obj;
        }

        private String ConvertObjectToString(Object obj)
        {
            return (String)obj;
        }

        /// <summary>
        /// The explicit numbers keep each type's integer value fixed.
        /// </summary>
        public enum ValueTypes { Integer = 0, String = 1, Float = 2, Boolean = 3, IntegerList = 4, StringList = 5, NonEmptyString = 6, DateTimeFloat = 7, Password = 8 }
    }
}
