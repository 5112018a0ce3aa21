using System;

namespace Obratia.Ico.License
{
    /// <summary>
    /// Specifies mapping between product code and level for which current attribute is applied
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    class ProductMappingAttribute : System.Attribute
    {
        #region Constructor

        public ProductMappingAttribute(ProductCode productCode, ProductLevel productLevel)
        {
            this.ProductCode = productCode;
            this.ProductLevel = productLevel;
        }

        #endregion

        public ProductCode ProductCode { get; private set; }

        public ProductLevel ProductLevel { get; private set; }
    }
}
