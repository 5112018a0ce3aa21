using System;
using System.ComponentModel;

namespace Obratia.Soa.Media
{
    /// <summary>
    /// The TimeCodeConverter classe provides a runtime type reflection representation of TimeCode objects.
    /// </summary>
    public class TimeCodeConverter : TypeConverter
    {
        /// <summary>
        /// Initializes a new instance of the TimeCodeConverter object.
        /// </summary>
        public TimeCodeConverter()
        {
            
        }

        /// <summary>
        /// Evaluates whether or not the TimeCode's type converts from a given type.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="type">The source type to test against.</param>
        /// <returns>True if the test type is the string type. False otherwise.</returns>
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type type)
        {
            if (type.Equals(typeof(string)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts a given type to a TimeCode object.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="culture"></param>
        /// <param name="value">The object value to convert. A string value will be parsed into a TimeCode object. If the runtime
        /// value type is not a string, no conversion takes place.</param>
        /// <returns>The TimeCode object if the conversion was successful, null otherwise.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Only the full form with an @rate suffix is accepted. Culture and context are
                // ignored, and parse errors propagate to the caller.
                return TimeCode.Parse(value as string);
            }

            // Non-string values yield null instead of an exception, unlike the base converter.
            return null;
        }

        /// <summary>
        /// Evaluates whether or not the TimeCode object's type converts to a given type.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="type">The type to test against the TimeCode type.</param>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type type)
        {
            if (type.Equals(typeof(string)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts a TimeCode object's type to a given type.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="culture"></param>
        /// <param name="value">The object value to convert.</param>
        /// <param name="type">The type to test against the TimeCode type.</param>
        /// <returns>The string presentation of the TimeCode object if a match was found... Null otherwise.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type type)
        {
            // Only string output is produced. Any other target type or a non-TimeCode value gives
            // null.
            if (!type.Equals(typeof(string)))
            {
                return null;
            }

            TimeCode code = value as TimeCode;
            if (code == null)
                return null;

            // The text uses the hh:mm:ss:ff@rate form, which Parse reads back, so designer edits
            // round-trip.
            return code.ToString();
        }

        /// <summary>
        /// Evaluates if creation of an instance with given property values is supported.
        /// </summary>
        /// <param name="context"></param>
        /// <returns>True if instance creation is supported... False otherwise.</returns>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        /// <summary>
        /// Does the current object have a standardized dropdown list of attributes?
        /// </summary>
        /// <param name="context"></param>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        /// <summary>
        /// Are the available options in this dropdown list restricted and entirely dependent on what's in the list?
        /// (For example, say you can change any timecode you want, or pick from an enumerated, preset specific list of available timecodes... 
        /// entirely dependent on the designer's needs) 
        /// </summary>
        /// <param name="context"></param>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        /// <summary>
        /// Gets the requisite available, standardized options for the dropdown list.
        /// </summary>
        /// <param name="context"></param>
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return null;
        }

        /// <summary>
        /// Evaluates whether the TimeCode type exposes sub-properties.
        /// </summary>
        /// <param name="context"></param>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return false; 
        }

        /// <summary>
        /// Gets the sub-properties of the TimeCode type; none are exposed.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="value"></param>
        /// <param name="attributes"></param>
        /// <returns></returns>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return null;
        }
    }
}
