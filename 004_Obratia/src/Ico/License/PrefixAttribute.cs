using System;

namespace Obratia.Ico.License
{
    /// <summary>
    /// Specifies product prefix for which current attribute is applied
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    class PrefixAttribute : System.Attribute
    {
        #region Constructor

        public PrefixAttribute(string prefix)
        {
            this.Prefix = prefix;
        }
        #endregion


        /// <summary>
        /// Gets the prefix for which current attribute is applied
        /// </summary>
        public string Prefix { get; private set; }
    }
}
