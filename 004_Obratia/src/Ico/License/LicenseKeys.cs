/*
 * Maps a license serial number to a product level and exposes the metadata and publisher key
 * attached to that level. LicenseKey stores the serial, and its constructor immediately resolves
 * the level through a shared ProductLevelsTable. Its properties then read attributes declared on
 * the matching ProductLevel enum field. PublisherKeysTable scans every ProductLevel field once,
 * records each PublisherKeyAttribute value, and lets LicenseKey look the key up by level. Both
 * tables are static, so all LicenseKey instances share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using License = Obratia.Ico.License;

namespace Obratia.Ico.License
{
  internal class PublisherKeysTable
  {
    /// <summary>
    /// Holds only levels whose enum field carries exactly one PublisherKeyAttribute; other levels
    /// are absent.
    /// </summary>
    private readonly Dictionary<ProductLevel, string> publisherKeys = new Dictionary<ProductLevel, string>();

    public PublisherKeysTable()
    {
      PopulateDictionary();
    }

    public string GetPublisherKey(ProductLevel productLevel)
    {
      // The Dictionary indexer throws KeyNotFoundException for a level that had no
      // PublisherKeyAttribute.
      return publisherKeys[productLevel];
    }

    private void PopulateDictionary()
    {
      ProductLevel[] productLevels = (ProductLevel[])(Enum.GetValues(typeof(ProductLevel)));
      
      foreach (ProductLevel productLevel in productLevels)
      {
        IList<PublisherKeyAttribute> attributes = GetAttributes<PublisherKeyAttribute>(productLevel);

        if (attributes != null && attributes.Count == 1)
        {
          publisherKeys.Add(productLevel, attributes[0].PublisherKey);
        }
      }
    }

    /// <summary>
    /// Expects an enum value: the value's name from ToString selects the enum field whose
    /// attributes are read, without inherited ones.
    /// </summary>
    private IList<T> GetAttributes<T>(object field) where T : Attribute
    {
      IList<T> attributesList = null;

      FieldInfo fieldInfo = (field.GetType().GetField(field.ToString()));
      object[] attributes = fieldInfo.GetCustomAttributes(typeof(T), false);
      if (attributes != null)
      {
        attributesList = ((T[])attributes).ToList();
      }

      return attributesList;
    }
  }


  internal class LicenseKey
  {
    /// <summary>
    /// Built once per process and shared by all instances, so the tables are not rebuilt for each
    /// key.
    /// </summary>
    private static readonly ProductLevelsTable productLevelsTable = new ProductLevelsTable();
    private static readonly PublisherKeysTable publisherKeysTable = new PublisherKeysTable();

    private readonly string serialNumber;
    /// <summary>
    /// Left at the enum's default value when the serial is "DEMO", because validation returns
    /// before assigning it.
    /// </summary>
    private ProductLevel productLevel;


    public LicenseKey(string licenseKey)
    {
      serialNumber = licenseKey;

      InitializeAndValidateLicense();
    }

    public string SerialNumber { get { return serialNumber; } }

    /// <summary>
    /// Each metadata-based property re-reads the level's LicenseMetadataAttribute on every access
    /// and falls back to a default ("Demo", empty, false or 0) when none is found.
    /// </summary>
    public string ProductNameSuffix
    {
      get
      {
        string productNameSuffix = "Demo";

        LicenseMetadataAttribute metaData = GetLicenseMetadata();

        if (metaData != null)
        {
          productNameSuffix = metaData.ProductNameSuffix;
        }
        return productNameSuffix;
      }
    }

    public string Name
    {
      get
      {
        string name = string.Empty;

        LicenseMetadataAttribute metaData = GetLicenseMetadata();

        if (metaData != null && !string.IsNullOrEmpty(metaData.Name))
        {
          name = metaData.Name;
        }

        return name;
      }
    }

    public bool IsProduct
    {
      get
      {
        bool isProduct = false;

        LicenseMetadataAttribute metaData = GetLicenseMetadata();

        if (metaData != null)
        {
          isProduct = (metaData.LicenseType == LicenseType.Product);
        }

        return isProduct;
      }
    }

    public bool IsOption
    {
      // Also true when the level has no metadata, since IsProduct is then false.
      get { return (IsProduct == false); }
    }

    public bool IsEngine
    {
      get { return (productLevel == License.ProductLevel.SevenEngine); }
    }

    public bool IsTrial
    {
      get { return (productLevel == License.ProductLevel.SixTrial); }
    }

    public uint Weight
    {
      get
      {
        uint weight = 0;

        LicenseMetadataAttribute metaData = GetLicenseMetadata();

        if (metaData != null)
        {
          weight = metaData.Weight;
        }

        return weight;
      }
    }

    public string PublisherKey
    {
      get { return publisherKeysTable.GetPublisherKey(ProductLevel); }
    }

    public ProductLevel ProductLevel
    {
      get { return productLevel; }
    }

    /// <summary>
    /// A length-32 serial uses its first 3 characters plus the 4th; any other length uses the first
    /// 4 plus the 5th. A serial shorter than needed, a null serial, or a lookup failure throws
    /// inside the try and is rethrown with the serial in the message.
    /// </summary>
    private void InitializeAndValidateLicense()
    {
      if (SerialNumber == "DEMO")
      {
        return;
      }

      try
      {
        if (SerialNumber.Length == 32)
        {
          string firstPartOfLicense = SerialNumber.Substring(0, 3);
          string encryptedMonth = SerialNumber.Substring(3, 1);

          productLevel = productLevelsTable.GetProductLevel(firstPartOfLicense, encryptedMonth);
        }
        else
        {
          string firstPartOfLicense = SerialNumber.Substring(0, 4);
          string encryptedChar = SerialNumber.Substring(4, 1);

          productLevel = productLevelsTable.GetProductLevel(firstPartOfLicense, encryptedChar);
        }
      }
      catch (Exception e)
      {
        throw new Exception(string.Format("Serial number {0} is not a valid Episode license", SerialNumber), e);
      }

    }

    private LicenseMetadataAttribute GetLicenseMetadata()
    {
      LicenseMetadataAttribute metaData = null;

      // Finds the enum field named by the current level and accepts its metadata only when exactly
      // one attribute is present.
      FieldInfo fieldInfo = (productLevel.GetType().GetField(productLevel.ToString()));
      object[] attributes = fieldInfo.GetCustomAttributes(typeof(LicenseMetadataAttribute), false);
      if (attributes != null && attributes.Length == 1)
      {
        metaData = (LicenseMetadataAttribute)attributes[0];
      }

      return metaData;
    }
  }


  [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
  internal class PublisherKeyAttribute : Attribute
  {
    public PublisherKeyAttribute(string publisherKey)
    {
      PublisherKey = publisherKey;
    }

    public string PublisherKey { get; private set; }
  }
}
