/*
 * Attribute allowed once per field that records a license entry's name, license type and weight,
 * fixed at construction, plus an optional product-name suffix that can be set afterwards.
 */
using System;

namespace Obratia.Ico.License
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    class LicenseMetadataAttribute : Attribute
    {
        public LicenseMetadataAttribute(string name, LicenseType licenseType, uint weight)
        {
            Name = name;
            LicenseType = licenseType;
            Weight = weight;
        }

        public string ProductNameSuffix { get; set; }

        public string Name { get; private set; }
        public LicenseType LicenseType { get; private set; }
        public uint Weight { get; private set; }   
    }
}
