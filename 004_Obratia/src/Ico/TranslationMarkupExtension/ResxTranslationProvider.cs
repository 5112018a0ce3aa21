/*
 * Translates keys through a ResourceManager built from a base name and an assembly.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace TranslationMarkupExtension
{
    /// <summary>
    /// Translates from an embedded .resx resource, named as its ResourceManager is.
    /// </summary>
    public class ResxTranslationProvider : ITranslationProvider
    {
        private readonly ResourceManager resourceManager;

        public ResxTranslationProvider(string baseName, Assembly assembly)
        {
            resourceManager = new ResourceManager(baseName, assembly);
        }

        public object Translate(string key)
        {
            // GetString uses the current UI culture and returns null for an unknown key.
            return resourceManager.GetString(key);
        }

        public IEnumerable<CultureInfo> Languages
        {
            // Only en-US is reported, whatever cultures the resources hold.
            get { yield return new CultureInfo("en-US"); }
        }
    }
}
