/*
 * Reads gui XML from a file or a string and deserializes it into the generated guis type with
 * XmlSerializer. The file loader reads the whole file as text and passes it to the string loader,
 * which does the parsing. Both loaders write out any failure and then rethrow it, and each closes
 * its own stream or reader.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OutrunGui;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    /// <summary>
    /// !! Old class - only contains deserialization methods. 
    /// Used to (de)serialzie the gui xmls, supporting multiple 
    /// gui configuration dashboards that represent different customers/versions etc.
    /// 
    /// This class is a singleton
    /// </summary>
    public sealed class OutrunGuiConfigurationManager
    {
        /// <summary>
        /// Created once when the type initializes; the private constructor keeps other code from
        /// creating more instances.
        /// </summary>
        private static readonly OutrunGuiConfigurationManager instance = new OutrunGuiConfigurationManager();
        private OutrunGuiConfigurationManager()
        {
        }

        public static OutrunGuiConfigurationManager Instance
        {
            get { return instance; }
        }


        // #############################################################################
        //
        // Methods
        //
        // #############################################################################  


        public guis LoadGuiXmlFile(string path)
        {

            FileStream fs = null;

            try
            {
                FileInfo fi = new FileInfo(path);
                fs = fi.OpenRead();
                // This reader is never closed itself; closing fs in the finally block releases the
                // file.
                TextReader reader = new StreamReader(fs);

                string data = reader.ReadToEnd();

                return this.LoadGuiXml(data);
            }
            catch (Exception e)
            {
                Console.WriteLine("Path: " + path + "\n" + e);
                throw e;
            }
            finally
            {
                if (fs != null) 
                   fs.Close();
            }
        }


        public guis LoadGuiXml(string xmlData)
        {
            guis guis = new guis();
            TextReader txtReader = null;

            try
            {
                txtReader = new StringReader(xmlData);

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(guis));

                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTDs are refused and no resolver is set, so the reader fetches no external
                // entities or schemas, and a document with a DOCTYPE makes deserialization fail.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;

                using (XmlReader xmlReader = XmlReader.Create(txtReader, readerSettings))
                {
                    guis = (guis)xmlSerializer.Deserialize(xmlReader);
                }
            }
            catch (Exception e)
            {
                // The log entry includes the whole input text.
                Logger.Log(Logger.LogLevel.Error, this, "Cannot deserialize, Data: " + xmlData + "\n" + e);
                throw e;
            }
            finally
            {
                // XmlReader.Create leaves its input text reader open by default, so it is closed
                // here.
                if (txtReader != null)
                   txtReader.Close();
            }
            return guis;
        }

    }
}
