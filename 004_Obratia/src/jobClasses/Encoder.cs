/*
 * Describes an encoder for XML serialization with the same element and attribute layout as
 * Decoder, plus editing of options by name. AddOption updates the first option with the given name
 * or appends a new one. GetOptionByName and the string indexer return the first match or null. A
 * Form and a Collapsed flag are carried for the UI but kept out of serialization.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace jobClasses
{
    /// <summary>
    /// Encoder specific settings.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Encoder
    {
        [System.Xml.Serialization.XmlElementAttribute("in", typeof(In_ID))]
        public List<In_ID> in_ID;

        [System.Xml.Serialization.XmlElementAttribute("out", typeof(Out_ID))]
        public List<Out_ID> out_ID;

        [System.Xml.Serialization.XmlElementAttribute("option", typeof(Option))]
        public List<Option> option;

        /// <summary>
        /// Attribute names are given explicitly here and equal the field names.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("media")]
        public string media;

        [System.Xml.Serialization.XmlAttributeAttribute("type")]
        public string type;

        [System.Xml.Serialization.XmlAttributeAttribute("vendor")]
        public string vendor;

        [System.Xml.Serialization.XmlAttributeAttribute("version")]
        public string version;

        /// <remarks/>
        [System.NonSerialized()]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Windows.Forms.Form form;

        /// <remarks/>
        [System.NonSerialized()]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private bool collapsed = true;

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

        [System.Xml.Serialization.XmlIgnoreAttribute()]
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

        [System.Xml.Serialization.XmlIgnoreAttribute()]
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

        [System.Xml.Serialization.XmlIgnoreAttribute()]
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

        [System.Xml.Serialization.XmlIgnoreAttribute()]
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

        [System.Xml.Serialization.XmlIgnoreAttribute()]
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

        /// <summary>
        /// The backing field is private and marked NonSerialized and XmlIgnore, so the form is
        /// never part of the written XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Windows.Forms.Form Form
        {
            get
            {
                return this.form;
            }
            set
            {
                this.form = value;
            }
        }

        /// <summary>
        /// Its field starts as true, so a freshly constructed encoder, including one created by
        /// XmlSerializer, starts collapsed.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Collapsed
        {
            get
            {
                return this.collapsed;
            }
            set
            {
                this.collapsed = value;
            }
        }

        /// <summary>
        /// Paramterized constructor
        /// </summary>
        /// <param name="in_media"></param>
        /// <param name="in_type"></param>
        public Encoder(string in_media, string in_type)
        {
            // This constructor creates all three lists; the parameterless one creates the option
            // list, so AddOption and GetOptionByName work after either.
            this.Media = in_media;
            this.Type = in_type;
            this.In_ID = new List<In_ID>();
            this.Out_ID = new List<Out_ID>();
            this.Option = new List<Option>();
        }

        /// <summary>
        /// No parameters Constructor
        /// </summary>
        public Encoder()
        {
            // In_ID and Out_ID stay null with this constructor.
            this.Option = new List<Option>();
        }

        /// <summary>
        /// Matching is by exact, case-sensitive name and stops at the first hit, whose value is
        /// overwritten. A name not present is appended, so repeated calls with one name leave a
        /// single option for it.
        /// </summary>
        public Option AddOption(string optionName, string optionValue)
        {
            foreach (Option o in Option)
            {
                if (o.Name == optionName)
                {
                    o.Value = optionValue;
                    return o;
                }
            }
            Option newOption = new Option(optionName, optionValue);
            Option.Add(newOption);
            return newOption;
        }

        /// <summary>
        /// Linear search returning the first option whose name equals optionName, or null when
        /// nothing matches or the list is empty.
        /// </summary>
        public Option GetOptionByName(string optionName)
        {
            Option ret = null;

            for (int i = 0; i < Option.Count; i++)
            {
                if (Option[i].Name == optionName)
                {
                    ret = Option[i];
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Reading goes through GetOptionByName, so encoder["x"] is null when no option named x
        /// exists.
        /// </summary>
        public Option this[string optionName]
        {
            get { return GetOptionByName(optionName); }
            // The setter only performs a lookup and discards its result, so assigning through the
            // indexer leaves the options unchanged; values change through AddOption or the
            // returned Option.
            set { GetOptionByName(optionName); }
        }
    }
}
