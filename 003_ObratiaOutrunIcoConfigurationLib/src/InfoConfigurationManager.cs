/*
 * Deserializes an info XML file into the generated info object graph through the one shared
 * instance. A read or parse failure is logged with the path and then passed on to the caller.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses;

using Obratia.Outrun.Utilities.Logging;


namespace Obratia.Outrun.Ico.ConfigurationLibrary {
    /// <summary>
    /// Reads a component's info.xml.
    /// </summary>
    public sealed class InfoConfigurationManager {
        private InfoConfigurationManager() {

        }

        private static readonly InfoConfigurationManager instance = new InfoConfigurationManager();

        public static InfoConfigurationManager Instance {
            get {
                return instance;
            }
        }

        public info LoadInfoXml( String path ) {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // DTDs are skipped and, with no resolver, no external entity or schema is fetched
            // while reading.
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            readerSettings.XmlResolver = null;

            try {
                using( XmlReader xmlReader = XmlReader.Create( path, readerSettings ) ) {
                    return (info) (new XmlSerializer( typeof( info ) )).Deserialize( xmlReader );
                }
            } catch( Exception e ) {
                Logger.Log( Logger.LogLevel.error, this, "Cannot deserialize: " + path + "\n" + e );
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }
    }
}
