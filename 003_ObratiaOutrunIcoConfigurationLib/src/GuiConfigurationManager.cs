/*
 * Loads the old gui XML format into the generated guis object graph, either from a file or from an
 * in-memory string. LoadGuiXmlFile reads the whole file as text and passes it to LoadGuiXml, which
 * deserializes it with DTDs ignored and no XML resolver. Both log the failure and rethrow.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

using Obratia.Outrun.Utilities.Logging;


namespace Obratia.Outrun.Ico.ConfigurationLibrary {
    /// <summary>
    /// Singleton with no per-call state; the loaders can be called in any order.
    /// </summary>
    public sealed class GuiConfigurationManager {
        private GuiConfigurationManager() {

        }

        private static readonly GuiConfigurationManager instance = new GuiConfigurationManager();

        public static GuiConfigurationManager Instance {
            get {
                return instance;
            }
        }

        public guis LoadGuiXmlFile(String path) {
            FileStream fileStream = null;

            try {
                fileStream = new FileInfo( path ).OpenRead();
                TextReader textReader = new StreamReader( fileStream );

                // The whole file is read into memory before parsing, so the text can be included
                // in the error log of LoadGuiXml.
                string xmlData = textReader.ReadToEnd();

                return this.LoadGuiXml( xmlData );
            } catch( Exception e ) {
                Console.WriteLine( "Path: " + path + "\n" + e );
                // Prints the path to the console, then rethrows; the finally block still closes
                // the file stream.
                throw e;
            } finally {
                if( fileStream != null )
                    fileStream.Close();
            }
        }

        public guis LoadGuiXml( String xmlData ) {
            guis lGuis = new guis();

            TextReader textReader = null;

            try {
                textReader = new StringReader( xmlData );

                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTDs are skipped and no resolver is set, so no external DTDs or entities are
                // fetched.
                readerSettings.DtdProcessing = DtdProcessing.Ignore;
                readerSettings.XmlResolver = null;

                lGuis = (guis) (new XmlSerializer( typeof( guis ) )).Deserialize( XmlReader.Create( textReader, readerSettings ) );
            } catch( Exception e ) {
                // Logs the full XML text with the exception before rethrowing; the finally block
                // closes the reader.
                Logger.Log( Logger.LogLevel.error, this, "Cannot deserialize, Data: " + xmlData + "\n" + e );
                throw e;
            } finally {
                if( textReader != null )
                    textReader.Close();
            }

            return lGuis;
        }
    }
}
