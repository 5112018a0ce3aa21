/*
 * Maps a name and value option to two XML attributes. The typed properties keep no state of their
 * own: each get converts the stored string and each set turns its input back into a string, so
 * only that string is serialized.
 */
using System;
using System.Xml.Serialization;

namespace jobClasses
{
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class Option {
		
		[XmlAttribute]
		public string name;
		
		[XmlAttribute]
		public string value;
		
		public Option()
		{
		}

		public Option(String optionName, String optionValue)
		{
   		   this.Name = optionName;
   		   this.Value = optionValue;
		
		}

		[XmlIgnore]
		public string Name {
			get { return name; }
			set { name = value;  }
		}

		[XmlIgnore]
		public string Value {
			get { return value; }
			set { this.value = value;  }
		}

		[XmlIgnore]
		public bool BooleanValue {
			get { return Obratia.Episode.Conversion.StringToBoolean (value); }
			set { this.value = Obratia.Episode.Conversion.BooleanToIntString (value); }
		}

		[XmlIgnore]
		public int IntValue {
			get { return Obratia.Episode.Conversion.StringToInt32 (value); }
			set { this.value = value.ToString (); }
		}

		[XmlIgnore]
		public double DoubleValue {
			get { return Obratia.Episode.Conversion.StringToDouble (value); }
			// ToString uses the current culture, so the comma swap keeps a point as the decimal
			// mark: 1.5 under a comma culture becomes "1,5" and is stored as "1.5".
			set { this.value = value.ToString ().Replace (",", "."); }
		}

		[XmlIgnore]
		public string TimeValue {
			get { return Obratia.Episode.Conversion.DoubleStringToTimeString (value); }
			set { this.value = Obratia.Episode.Conversion.TimeStringToDoubleString (value.ToString ()); }
		}
	}
}
