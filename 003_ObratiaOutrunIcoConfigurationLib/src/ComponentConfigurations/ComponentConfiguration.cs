/*
 * Turns a component's parsed gui and info XML objects into a configuration that exposes media
 * type, priority and format lists. The constructor reads the media type from the info object's
 * common section and the priority from the gui element. It then branches on the type a subclass
 * passes in: importers copy file extensions, compressors collect output FourCCs, and packetizers
 * and exporters collect input FourCCs. Exporters also read hintability, a default extension and
 * metadata field names.
 */
using System;
using System.Linq;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;
using System.Collections.Generic;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations
{
    #region class ComponentConfiguration : XmlConfiguration
    public class ComponentConfiguration : XmlConfiguration
    {
        /// <summary>
        /// Enum.Parse matches these names against the info object's media text case-sensitively, so
        /// that text must spell one of them exactly.
        /// </summary>
        public enum MediaTypes 
        {
            audio, video, any, movie
        }

        #region class properties

        /// <summary>
        /// Reads and writes the info object's common section directly, so a set changes the info
        /// object this configuration was built from.
        /// </summary>
        public string SubType
        {
            get { return InfoInstance.common.subType; }
            set { InfoInstance.common.subType = value; }
        }

        /// <summary>
        /// Null when the gui element has no plugin entry; otherwise the plugin's class text.
        /// </summary>
        public string Plugin
        {
            get {
                if (GuisInstance.plugin != null)
                {
                    return GuisInstance.plugin.@class;
                }
                return null;
            }
        }

        bool isHintable = false;
        /// <summary>
        /// Only the constructor sets this to true, for exporters whose gui element has a hintable
        /// entry; the entry's content is not read.
        /// </summary>
        public bool IsHintable
        {
            get { return isHintable; }
            set { isHintable = value; }
        }

        /// <summary>
        /// For exporters this comes from the last extension item; it stays empty when there is none
        /// or the component is not an exporter.
        /// </summary>
        public string DefaultExporterExtension
        {
            get { return defaultExporterExtension; }
            set { defaultExporterExtension = value; }
        }
        string defaultExporterExtension = "";
        
        private List<string> metadataFields = new List<string>();
        /// <summary>
        /// Exporters store fields from MD Extraction they can use.
        /// </summary>
        public List<string> MetadataFields
        {
            get { return metadataFields; }
            set { metadataFields = value; }
        }

        private int priority; // the smaller the the higher the priority: 0 is the highest possible
        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        private MediaTypes mediaType;
        public MediaTypes MediaType
        {
            get { return mediaType; }
            set { mediaType = value; }
        }

        /// <summary>
        /// Created only for importers and null for every other type.
        /// </summary>
        private List<String> importerFileExtensions;

        private List<string> outFormatsInFourCc = new List<string>();
        private List<string> inFormatsInFourCc = new List<string>();

        #endregion
        

        public List<string> OutFormatsInFourCc
        {
            get { return outFormatsInFourCc; }
            set { outFormatsInFourCc = value; }
        }

        public List<string> InFormatsInFourCc
        {
            get { return inFormatsInFourCc; }
            set { inFormatsInFourCc = value; }
        }

        public override String GetSummary()
        {
            return Name;
        }

        #region constructors
        /// <summary>
        /// The type is stored before any branch, so each type check sees it. A missing or unknown
        /// media text, or a priority that is not an integer, makes a parse call throw and
        /// construction fails.
        /// </summary>
        public ComponentConfiguration(ConfigurationManager configurationManager, String id, guisGui guiInstance, GeneratedClasses.info infoInstance, XmlConfigurationTypes xmlConfigurationType)
            : base(configurationManager, id, guiInstance, infoInstance)
        {
            try
            {
                XmlConfigurationType = xmlConfigurationType;
                // A component without a priority element keeps the default 0, which under the
                // field's rule ranks it highest.
                mediaType = (MediaTypes)Enum.Parse(typeof(MediaTypes), InfoInstance.common.media);
                // Not all components have priorities.
                if (guiInstance.priority != null)
                    Priority = int.Parse(guiInstance.priority.value);
                if (XmlConfigurationType == XmlConfigurationTypes.importer)
                {
                    importerFileExtensions = new List<string>();
                    foreach (string s in InfoInstance.importer.fileExtensions)
                    {
                        importerFileExtensions.Add(s);
                    }
                }
                // doing this in case a componet does not have an in or out list, but still is compressor or packetizer.
                if (XmlConfigurationType == XmlConfigurationTypes.compressor
                    && InfoInstance.objects != null)
                {
                    foreach (infoObject infoObject in InfoInstance.objects)
                    {
                        // An object with no out list contributes its in list instead, so each
                        // object must carry at least one of the two. For example, in = [a] with no
                        // out adds a to the out formats.
                        if (infoObject.@out == null)//xor (either in or out)
                        {
                            foreach (String inFormat in infoObject.@in)
                            {
                                OutFormatsInFourCc.Add(inFormat);
                            }
                        }
                        else
                        {
                            foreach (String outFormat in infoObject.@out)
                            {
                                OutFormatsInFourCc.Add(outFormat);
                            }
                        }
                    }
                }
                // doing this in case a componet does not have an in or out list, but still is compressor or packetizer.
                if (XmlConfigurationType == XmlConfigurationTypes.packetizer
                    && InfoInstance.objects != null)
                {
                    foreach (infoObject infoObject in InfoInstance.objects)
                    {
                        // Objects without an in list are skipped.
                        if (infoObject.@in != null)
                        {
                            foreach (String in_format in infoObject.@in)
                            {
                                InFormatsInFourCc.Add(in_format);
                            }
                        }
                    }
                }
                // guiInstance.exporter must be present, or the item loop further down fails.
                if (XmlConfigurationType == XmlConfigurationTypes.exporter)
                {
                    // the component exporter needs to be able to access what input types it supports.
                    if (InfoInstance.objects != null)
                    {
                        bool found = false;
                        foreach (infoObject infoObject in InfoInstance.objects)
                        {
                            // Only objects whose id equals the gui element's id contribute; if
                            // several match, all their in lists are appended in order.
                            if (infoObject.id == GuisInstance.id)
                            {
                                found = true;
                                if (infoObject.@in != null)
                                {
                                    foreach (String in_format in infoObject.@in)
                                    {
                                        InFormatsInFourCc.Add(in_format);
                                    }
                                }
                            }
                        }
                        // The warning fires only when objects exist but none match; with no
                        // objects at all nothing is logged and the input list stays empty.
                        if (!found)
                        {
                            Logger.Log(Logger.LogLevel.WARNING, this, "No matching in format object found for gui id (id missing?): " + guiInstance.id + ", FourCC: " + SubType);
                        }
                    }
                    if (guiInstance.hintable != null)
                    {
                        IsHintable = true;
                    }
                    foreach (object exporterObject in guiInstance.exporter.Items)
                    {
                        // The exact type comparison means subclasses of these item types match
                        // neither branch and are ignored.
                        if (exporterObject.GetType() == typeof(guisGuiExporterExtension))
                        {
                            // Each extension item overwrites the previous one, so with two
                            // extensions the later one becomes the default.
                            DefaultExporterExtension = ((guisGuiExporterExtension)exporterObject).Value;
                        }
                        else if(exporterObject.GetType() == typeof(guisGuiExporterMetadata))
                        {
                            guisGuiExporterMetadata md = (guisGuiExporterMetadata)exporterObject;
                            // Names are appended, so a repeated field name appears more than once.
                            if (md.field != null)
                            {
                                foreach (guisGuiExporterMetadataField field in md.field)
                                {
                                    MetadataFields.Add(field.name);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns null here; the method is virtual so derived configurations can supply an id.
        /// </summary>
        public virtual string GenerateChainId()
        {
            return null;
        }
        #endregion
    }
    #endregion
}
