/*
 * Builds, once per instance, a dictionary from prefix-plus-product-code strings to ProductLevel,
 * read by reflection from attributes on the ProductPrefix and ProductCode enum fields, and answers
 * lookups from it. PopulateDictionary visits every ProductPrefix field and takes its first
 * PrefixAttribute string. For each ProductMappingAttribute on that field, it appends the first
 * ProductCodeAttribute string of the mapped ProductCode. Fields missing a needed attribute are
 * logged as warnings and skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obratia.Outrun.Utilities;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Ico.License
{
    /// <summary>
    /// Contains table of serial codes and associated product levels.
    /// </summary>
    sealed class ProductLevelsTable
    {
        #region Constructor

        public ProductLevelsTable()
        {
            PopulateDictionary();
        }

        #endregion

        #region Public methods

        public ProductLevel GetProductLevel(string licensePrefix, string productCode)
        {
            // The key is plain concatenation, built the same way as in PopulateDictionary; prefix
            // "P" and code "7" look up "P7". An unknown combination makes the Dictionary indexer
            // throw KeyNotFoundException.
            string key = licensePrefix + productCode;
            return this.productLevels[key];
        }

        #endregion

        private void PopulateDictionary()
        {
            ProductPrefix[] values = (ProductPrefix[])Enum.GetValues(typeof(ProductPrefix));
            foreach (ProductPrefix val in values)
            {
                // Get prefix string for prefix
                IList<PrefixAttribute> prefixAttrs = GetAttributes<PrefixAttribute>(val);
                if ((prefixAttrs == null) || (prefixAttrs.Count == 0))
                {
                    Logger.Log(Logger.LogLevel.WARNING, this, string.Format("Prefix string for ProductPrefix {0} not found", val));
                    continue;
                }
                string prefix = prefixAttrs[0].Prefix;

                // Get mapping attribute for prefix
                IList<ProductMappingAttribute> mappingAttrs = GetAttributes<ProductMappingAttribute>(val);
                if ((mappingAttrs == null) || (mappingAttrs.Count == 0))
                {
                    Logger.Log(Logger.LogLevel.WARNING, String.Format("Product mappings not found for {0} product prefix", val));
                    continue;
                }

                foreach (ProductMappingAttribute mappingAttr in mappingAttrs)
                {
                    IList<ProductCodeAttribute> productCodeAttrs = GetAttributes<ProductCodeAttribute>(mappingAttr.ProductCode);
                    if ((productCodeAttrs == null) || (productCodeAttrs.Count == 0))
                    {
                        Logger.Log(Logger.LogLevel.WARNING, this, string.Format("Product mappings not found for {0} product mapping and {1} product code", mappingAttr, mappingAttr.ProductCode));
                        continue;
                    }

                    string productCode = prefix + productCodeAttrs[0].ProductCode;

                    // Add item to dictionary
                    this.productLevels.Add(productCode, mappingAttr.ProductLevel);
                }
            }
        }

        private IList<T> GetAttributes<T>(object field) where T : Attribute
        {
            IList<T> attributes = null;

            // Finds the enum field named by the value's ToString, then that field's own attributes
            // of type T (inherit false). GetCustomAttributes(Type) returns a T[] at run time, so
            // the cast holds. A field without such attributes gives an empty list.
            Type enumType = field.GetType();
            System.Reflection.FieldInfo fieldInfo = enumType.GetField(field.ToString());
            object[] attrs = fieldInfo.GetCustomAttributes(typeof(T), false);

            if (attrs != null)
            {
                attributes = ((T[])attrs).ToList<T>();
            }

            return attributes;
        }
        
        private readonly Dictionary<string, ProductLevel> productLevels = new Dictionary<string, ProductLevel>();
    }
}
