/*
 * Holds the flags and id attributes of an audio output element, whose XML type name is
 * "Audio-out". The public fields are what XmlSerializer writes; the matching properties are marked
 * XmlIgnore, so each value appears once.
 */
using System;
using System.Xml.Serialization;

namespace jobClasses
{
    /// <summary>
    /// Audio output settings.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "", TypeName = "Audio-out")]
    public class Audioout
    {
        /// <summary>
        /// Both fields are plain strings, null until they are assigned or read from an attribute.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string flags;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id;

        public Audioout()
        {
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Flags
        {
            get
            {
                return this.flags;
            }
            set
            {
                this.flags = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }
    }
}
