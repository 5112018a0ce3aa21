/*
 * Describes a decoder for XML serialization, with repeated in, out and option child elements plus
 * type, media, vendor and version attributes. The public fields carry the XML mapping. The
 * properties are XmlIgnore wrappers over the same fields, so each value is written once. Unlike
 * Encoder, the constructor creates no lists, so a decoder built in code has null lists until they
 * are assigned.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace jobClasses
{
    /// <summary>
    /// Decoder specific settings.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Decoder
    {
        /// <summary>
        /// XmlElement on a list writes each item as its own "in" element directly inside the
        /// decoder, with no wrapping element; out and option below work the same way.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("in", typeof(In_ID))]
        public List<In_ID> in_ID;

        [System.Xml.Serialization.XmlElementAttribute("out", typeof(Out_ID))]
        public List<Out_ID> out_ID;

        [System.Xml.Serialization.XmlElementAttribute("option", typeof(Option))]
        public List<Option> option;

        /// <summary>
        /// Without an explicit name, each attribute takes its field's name, so these appear as
        /// type, media, vendor and version.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string media;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string vendor;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version;

        /// <summary>
        /// Leaves every field null; XmlSerializer requires this public parameterless constructor.
        /// </summary>
        public Decoder()
        {
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public List<In_ID> In_ID
        {
            get
            {
                return this.in_ID;
            }
            set
            {
                this.in_ID = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public List<Out_ID> Out_ID
        {
            get
            {
                return this.out_ID;
            }
            set
            {
                this.out_ID = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public List<Option> Option
        {
            get
            {
                return this.option;
            }
            set
            {
                this.option = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public string Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public string Media
        {
            get
            {
                return this.media;
            }
            set
            {
                this.media = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public string Vendor
        {
            get
            {
                return this.vendor;
            }
            set
            {
                this.vendor = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public string Version
        {
            get
            {
                return this.version;
            }
            set
            {
                this.version = value;
            }
        }
    }
}
