/*
 * Maps a filter step and an exporter step to and from XML through XmlSerializer, with an empty
 * namespace on both. The public lowercase fields carry the XML mappings, and the capitalised
 * properties wrap the same fields and are marked XmlIgnore, so each value is written once. Both
 * classes keep a list of named options. AddOption either updates an option or adds one,
 * GetOptionByName looks one up, and the indexer getter reads through that lookup.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace jobClasses
{
		#region class Filter
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [XmlType(Namespace = "")]
    public class Filter
    {
				/// <summary>
				/// An XmlElement on a List field writes each item as a repeated "in" element
				/// directly under the parent, with no wrapping list element; "out" and "option"
				/// below work the same way.
				/// </summary>
				[XmlElement("in", typeof(In_ID))] public List<In_ID> in_ID;
				[XmlElement("out", typeof(Out_ID))] public List<Out_ID> out_ID;
				[XmlElement("option", typeof(Option))] public List<Option> option;
				/// <summary>
				/// Plain strings become XML attributes named after the field, and a null value
				/// leaves the attribute out.
				/// </summary>
				[XmlAttribute] public string media;
				[XmlAttribute] public string type;
				[XmlAttribute] public string vendor;
				[XmlAttribute] public string version;
				/// <summary>
				/// Excluded from both binary and XML serialization, so priority and collapsed are
				/// lost on a round trip and must be set again after loading.
				/// </summary>
				[NonSerialized] [XmlIgnore] private int priority;
				[NonSerialized] [XmlIgnore] private bool collapsed = true;

				[XmlIgnore] public List<In_ID> In_ID { get { return in_ID; } set { in_ID = value; } }
				[XmlIgnore] public List<Out_ID> Out_ID { get { return out_ID; } set { out_ID = value; } }
				[XmlIgnore] public List<Option> Option { get { return option; } set { option = value; } }
				[XmlIgnore] public string Media { get { return media; } set { media = value; } }
				[XmlIgnore] public string Type { get { return type; } set { type = value; } }
				[XmlIgnore] public string Vendor { get { return vendor; } set { vendor = value; } }
				[XmlIgnore] public string Version { get { return version; } set { version = value; } }
				[XmlIgnore] public int Priority { get { return priority; } set { priority = value; } }
        [XmlIgnore] public bool Collapsed { get { return collapsed; } set { collapsed = value; } }

				//Some constructors
				public Filter() { collapsed = true; Option = new List<Option>(); }
				
				//Filter constructor
				public Filter(string in_type, string in_media)
				{
						// This constructor sets no priority, so it stays 0, and collapsed keeps
						// its field initializer value of true.
						this.Type = in_type;
						this.Media = in_media;
						
						//Initialize lists
						// - Used for stand-alone workflow/metadata generators, which may not initialize the auto-generated 
						//    lists because there needs to be some logic
						In_ID = new List<In_ID>();
						// After this, the add and lookup methods can append to and iterate the
						// lists without null checks.
						Out_ID = new List<Out_ID>();
						Option = new List<Option>();
				}
                
        
        
				//Member Methods to this class
				public Option AddOption(string optionName, string optionValue)
				{
						// This is a linear scan compared by ordinal string equality, so "Mode" and
						// "mode" are separate options.
						foreach (Option fOption in this.Option)
						{
								//If the option exists, overwrite its value
								if (fOption.Name == optionName)
								{
										// Only the first match is updated, and in place, so a
										// caller holding that Option object sees the new value.
										fOption.Value = optionValue;
										return fOption;
								}
						}
						//Ok, it doesn't exist, create it outright
						Option newOption = new Option(optionName, optionValue);
						// New options go at the end, so the list keeps insertion order, which is
						// the order they are written to XML.
						this.Option.Add(newOption);
						return newOption;
				}
				public Option GetOptionByName(string optionName)
				{
						foreach (Option fOption in this.Option)
						{
								// If names are duplicated, the earliest entry wins.
								if (fOption.Name == optionName) return fOption;
						}
						// Callers must handle null when no option has that name.
						return null;
				}
        
        //Access through indexing 
        public Option this[string optionName]
        {
            // A lookup such as filter["quality"] returns the same object as
            // GetOptionByName("quality"), or null.
            get { return GetOptionByName(optionName); }
            set { GetOptionByName(optionName); }
        }
    }
		#endregion

		#region class Exporter
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [XmlType(Namespace = "")]
    public class Exporter
    {
				[XmlElement("in", typeof(In_ID))] public List<In_ID> in_ID;
				[XmlElement("option", typeof(Option))] public List<Option> option;
				[XmlAttribute] public string media;
				/// <summary>
				/// Unlike Filter, the exporter's output is a single "out" attribute rather than a
				/// list of "out" elements.
				/// </summary>
				[XmlAttribute("out")] public string out_ID;
				[XmlAttribute] public string type;
				[XmlAttribute] public string vendor;
				[XmlAttribute] public string version;

				[XmlIgnore] public List<In_ID> In_ID { get { return in_ID; } set { in_ID = value; } }
				[XmlIgnore] public List<Option> Option { get { return option; } set { option = value; } }
				[XmlIgnore] public string Out_ID { get { return out_ID; } set { out_ID = value; } }
				[XmlIgnore] public string Type { get { return type; } set { type = value; } }
				[XmlIgnore] public string Media { get { return media; } set { media = value; } }
				[XmlIgnore] public string Vendor { get { return vendor; } set { vendor = value; } }
				[XmlIgnore] public string Version { get { return version; } set { version = value; } }
        
				//Some constructors
				public Exporter()
				{
						//Initialize lists
						// - Used for stand-alone workflow/metadata generators, which may not initialize the auto-generated 
						//    lists because there needs to be some logic
						In_ID = new List<In_ID>();
						Option = new List<Option>();
				}
        
				/// <summary>
				/// Behaves like Filter.AddOption: the first option with a matching name gets the
				/// new value, and otherwise a new option is appended and returned.
				/// </summary>
				public Option AddOption(string optionName, string optionValue)
				{
						foreach (Option fOption in this.Option)
						{
								//If the option exists, overwrite its value
								if (fOption.Name == optionName)
								{
										fOption.Value = optionValue;
										return fOption;
								}
						}
						//Ok, it doesn't exist, create it outright
						Option newOption = new Option(optionName, optionValue);
						this.Option.Add(newOption);
						return newOption;
				}
				/// <summary>
				/// Returns the first option with an equal name, or null if none matches.
				/// </summary>
				public Option GetOptionByName(string optionName)
				{
						foreach (Option fOption in this.Option)
						{
								if (fOption.Name == optionName) return fOption;
						}
						return null;
				}
        
        //Access through indexing 
        public Option this[string optionName]
        {
            // Reads through GetOptionByName, so a missing name gives null.
            get { return GetOptionByName(optionName); }
            set { GetOptionByName(optionName); }
        }
    }
		#endregion
}
