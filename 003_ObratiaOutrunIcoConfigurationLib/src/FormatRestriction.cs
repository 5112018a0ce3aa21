/*
 * Holds one format restriction: its kind and a value kept only as text. The integer and float
 * properties parse or write that one string on each access, so setting 2.5 as float and then
 * reading it as integer throws a FormatException.
 */
using System;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
   public class FormatRestriction
   {
      private FormatRestrictionType type;
      private string restrictionValue;

      #region types
      public enum FormatRestrictionType
      {
         length,
         minLength,
         maxLength,
         pattern,
         enumeration,
         maxInclusive,
         maxExclusive,
         minExclusive,
         minInclusive,
         totalDigits,
         fractionDigits,
         /// <summary>
         /// These two names alias minInclusive and maxInclusive; they are not new kinds.
         /// </summary>
         rMIN_VALUE_INCL = minInclusive, rMAX_VALUE_INCL = maxInclusive
      };
      #endregion


      #region Properties methods

      public FormatRestrictionType Type
      {
         get { return type; }
         set { type = value; }
      }



      public string RestrictionValueAsString
      {
         get { return restrictionValue; }
         set { restrictionValue = value; }
      }


      public int RestrictionValueAsInteger
      {
         get { return Int32.Parse(restrictionValue); }
         set { restrictionValue = "" + value; }
      }


      public float RestrictionValueAsFloat
      {
         // Both the parse and the setter's concatenation use the current culture.
         get { return float.Parse(restrictionValue); }
         set { restrictionValue = "" + value; }
      }
      #endregion

   }
}
