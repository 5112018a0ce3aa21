/*
 * Maps a packetizer element: repeated in, out and option children plus type, media, vendor and
 * version attributes, with XmlIgnore properties over each field. The constructor creates all three
 * lists empty, so the option methods can run at once. Options are found by exact name with the
 * first match winning, and AddOption either updates that match in place or appends a new option.
 */
using System;
using System.Xml.Serialization;

namespace jobClasses
{
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class Packetizer {
		
		[XmlElement("in", typeof(In_ID))]
		public System.Collections.Generic.List<In_ID> in_ID;
		
		[XmlElement("out", typeof(Out_ID))]
		public System.Collections.Generic.List<Out_ID> out_ID;
		
		[XmlElement("option", typeof(Option))]
		public System.Collections.Generic.List<Option> option;
		
		[XmlAttribute]
		public string type;
		
		[XmlAttribute]
		public string media;
		
		[XmlAttribute]
		public string vendor;
		
		[XmlAttribute]
		public string version;
		
		/// <summary>
		/// Kept only in memory: NonSerialized and XmlIgnore leave it out of both binary and XML
		/// output, so it reads back as false.
		/// </summary>
		[NonSerialized, XmlIgnore]
		private bool collapsed;
		
		public Packetizer ()
		{
			this.In_ID = new System.Collections.Generic.List<In_ID>();
			this.Out_ID = new System.Collections.Generic.List<Out_ID>();
			this.Option = new System.Collections.Generic.List<Option>();
		}
		
		[XmlIgnore]
		public System.Collections.Generic.List<In_ID> In_ID {
			get { return in_ID; }
			set { in_ID = value;  }
		}

		[XmlIgnore]
		public System.Collections.Generic.List<Out_ID> Out_ID {
			get { return out_ID; }
			set { out_ID = value;  }
		}

		[XmlIgnore]
		public System.Collections.Generic.List<Option> Option {
			get { return option; }
			set { option = value;  }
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
		public bool Collapsed {
            get { return collapsed; }
            set { collapsed = value;  }
		}
		
		/// <summary>
		/// Upsert: with option x at 1, AddOption("x","5") changes it to 5 and returns it; an
		/// unknown name appends a new option instead.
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
