using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Obratia.Outrun
{
	/// <summary>
	/// A constraint that a string value match a regular expression.
	/// Note that when this constraint is tested against a value,
	/// it is checked to see if it matches the entire value, and does
	/// not match just a subset of the value.  For example, the pattern
	/// "ABC" will match the value "ABC", but will not match the
	/// value "ABCD" or "ZABCZZ".
	/// </summary>
	public class ConstraintPatternString : Constraint
	{
		private string reg;

		public ConstraintPatternString(string value)
		{
			reg = value;
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.Pattern;
		}

		public override PropertyKind property_kind()
		{
			return PropertyKind.String;
		}

		public override bool is_valid(IProperty p)
		{
			// Kind is checked first so the casts to PropertyString below never see another
			// property type.
			if (p.kind() == property_kind())
			{
				Match m = Regex.Match(((PropertyString)p).Value, "\\A(?:" + reg + ")\\z");
				if (m.Success)
				{
					// A match as long as the value can only span it from start to end, so "ABC" is
					// accepted for "ABC" but not for "ZABCZZ".
					if (m.Length == ((PropertyString)p).Value.Length)
						return true;
				}
			}
			return false;
		}

		public override void encode(StringBuilder sb)
		{
			// The pattern is escaped so its special characters cannot clash with the surrounding
			// encoding.
			sb.Append(Uri.EscapeDataString(reg));
		}

		public override string ToString()
		{
			return "a string matching pattern " + reg;
		}
	}
}
