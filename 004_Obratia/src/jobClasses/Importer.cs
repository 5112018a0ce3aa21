/*
 * Maps an importer XML element: media, vendor, version, in and type become attributes, and
 * audio-out, video-out and option entries become repeated child elements. Each public field
 * carries the XML mapping while the matching property is XmlIgnore, so every value is written
 * once. Option lookups compare names exactly and take the first match, and AddOption updates a
 * match in place before it would append.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace jobClasses
{
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	[Serializable ()]
	public class Importer {
		
		[XmlAttribute]
		public string media;
		
		[XmlAttribute]
		public string vendor;
		
		[XmlAttribute]
		public string version;
		
		[XmlAttribute ("in")]
		public string in_ID;
		
		[XmlAttribute]
		public string type;
		
		/// <summary>
		/// An XmlElement on a list writes each item as its own sibling element, with no wrapper
		/// element around them.
		/// </summary>
		[XmlElement ("audio-out", typeof (Audioout))]
		public System.Collections.Generic.List<Audioout> audioout;
		
		[XmlElement ("video-out", typeof (Videoout))]
		public System.Collections.Generic.List<Videoout> videoout;
		
		[XmlElement ("option", typeof (Option))]
		public System.Collections.Generic.List<Option> option;
		
		/// <summary>
		/// Only the option list is created here; audioout and videoout stay null until they are
		/// assigned or filled by deserialization.
		/// </summary>
		public Importer ()
		{
			option = new System.Collections.Generic.List<Option> ();
		}
		
		[XmlIgnore]
		public string Type {
			get { return type; }
			set { type = value;  }
		}

		[XmlIgnore]
		public string Media {
			get { return media; }
			set { media = value;  }
		}

		[XmlIgnore]
		public string Vendor {
			get { return vendor; }
			set { vendor = value;  }
		}

		[XmlIgnore]
		public string Version {
			get { return version; }
			set { version = value;  }
		}

		[XmlIgnore]
		public string In_ID {
			get { return in_ID; }
			set { in_ID = value;  }
		}

		[XmlIgnore]
		public System.Collections.Generic.List<Videoout> Videoout {
			get { return videoout; }
			set { videoout = value;  }
		}

		[XmlIgnore]
		public System.Collections.Generic.List<Audioout> Audioout {
			get { return audioout; }
			set { audioout = value;  }
		}
		
		[XmlIgnore]
		public System.Collections.Generic.List<Option> Option {
			get { return option; }
			set { option = value;  }
		}
		
		/// <summary>
		/// Returns the first option whose name matches exactly (case-sensitive), or null if there
		/// is none. The option list must not be null; the constructor creates it empty.
		/// </summary>
		public Option GetOptionByOptionName(string optionName)
		{
		   foreach (Option o in this.Option)
		   {
		       if (o.Name == optionName) return o;
		   }
		   return null;  
		} 
		
		/// <summary>
		/// Acts as an upsert: AddOption("a","1") then AddOption("a","2") leaves one option named a
		/// with value 2 and returns that same object.
		/// </summary>
		public Option AddOption(String optionName, String optionValue)
		{
		   foreach (Option o in this.Option)
		   {
		       if (o.Name == optionName)
		       {
				 o.Value = optionValue;
		         return o;
		       }
		   }
           Option newOption = new Option(optionName, optionValue);
   		   this.Option.Add(newOption);
		   return newOption;	   
		}
		
		public Option GetOptionByName(String optionName)
		{
		   foreach (Option o in this.Option)
		   {
		       if (o.Name == optionName) return o;
		   }
		   return null;
		}
		
		/// <summary>
		/// The getter returns null when no option has that name.
		/// </summary>
		public Option this[String optionName] 
		{
		   get 
		   { 
		      return GetOptionByName(optionName);
		   }
		   set
		   { 
  		      GetOptionByName(optionName);
		   }

		}
	}
}
