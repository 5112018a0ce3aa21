/*
 * Maps the Meta-movie-info type, which holds optional meta-movie, meta-video-track and
 * meta-audio-track children, each carrying a single tokens attribute. XmlInclude registers those
 * three types with the serializer. The constructor leaves every child null, and a null child is
 * left out when written, so only the tracks that were set appear in the XML.
 */
using System;
using System.Xml.Serialization;

namespace jobClasses
{
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(
        Namespace="", 
        TypeName="Meta-movie-info")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(Metamovie))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(Metavideotrack))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(Metaaudiotrack))]
	public class Metamovieinfo {
		
		[XmlElement("meta-movie")]
		public Metamovie metamovie;
		
		[XmlElement("meta-video-track")]
		public Metavideotrack metavideotrack;
		
		[XmlElement("meta-audio-track")]
		public Metaaudiotrack metaaudiotrack;

		public Metamovieinfo ()
		{ }
		
		[XmlIgnore]
		public Metamovie Metamovie {
			get { return metamovie; }
			set { metamovie = value;  }
		}

		[XmlIgnore]
		public Metavideotrack Metavideotrack {
			get { return metavideotrack; }
			set { metavideotrack = value;  }
		}

		[XmlIgnore]
		public Metaaudiotrack Metaaudiotrack {
			get { return metaaudiotrack; }
			set { metaaudiotrack = value;  }
		}
	}
}
