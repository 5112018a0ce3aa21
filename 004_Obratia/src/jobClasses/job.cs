using System;
using System.IO;
using System.Xml.Serialization;

namespace jobClasses
{
	/// <summary>
	/// The root of a job file. Setting FilePath reads the file at that path into this job.
	/// </summary>
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class job {
		
		[XmlElement("description")]
		public string description;
		
		[XmlElement("exporter", typeof(Exporter))]
		public System.Collections.Generic.List<Exporter> exporter;
		
		/// <summary>
		/// Where the job was read from; not part of the XML.
		/// </summary>
		[XmlIgnore]
		public string filePath;

		public job ()
		{ }
		
		[XmlIgnore]
		public string FilePath {
			get { return filePath; }
			set {
				filePath = value;
				using (FileStream stream = File.OpenRead(value))
				{
					job loaded = (job)new XmlSerializer(typeof(job)).Deserialize(stream);
					description = loaded.description;
					exporter = loaded.exporter;
				}
			}
		}

		[XmlIgnore]
		public string Description {
			get { return description; }
			set { description = value;  }
		}

		[XmlIgnore]
		public System.Collections.Generic.List<Exporter> Exporter {
			get { return exporter; }
			set { exporter = value;  }
		}
	}
}
