using System;

namespace Obratia.Ico.License
{
    /// <summary>
    /// Specifies product code for which current attribute is applied
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    class ProductCodeAttribute : System.Attribute
    {
        #region Constructor

        public ProductCodeAttribute(string productCode)
        {
            this.ProductCode = productCode;
        }

        #endregion

        /// <summary>
        /// Gets the product code for which current attribute is applied
        /// </summary>
        public string ProductCode { get; private set; }
    }
}
