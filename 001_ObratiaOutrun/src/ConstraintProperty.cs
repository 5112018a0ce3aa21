/*
 * Requires a value to equal one fixed property: it matches when both the kind and the ToString
 * text agree, and it encodes as the kind's name followed by the property's own encoding in square
 * brackets.
 */
using System;
using System.Text;

namespace Obratia.Outrun
{
	public class ConstraintProperty : Constraint
	{
		private IProperty prop;

		public ConstraintProperty(IProperty p)
		{
			prop = p;
		}

		public ConstraintProperty(string value)
		{
			prop = Property.decode_string(value);
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.Property;
		}

		public override PropertyKind property_kind()
		{
			return prop.kind();
		}

		public override bool is_valid(IProperty p)
		{
			// Equality rests on string form, so values whose text matches count as equal.
			if (p.kind() == prop.kind() && p.ToString().Equals(prop.ToString()))
				return true;

			return false;
		}

		public override void encode(StringBuilder sb)
		{
			// A null property writes nothing at all.
			if (prop != null)
			{
				sb.Append(Property.StringKind(prop.kind()));
				sb.Append("[");
				prop.encode(sb);
				sb.Append("]");
			}
		}

		public override string ToString()
		{
			return "a value that is a " + Property.StringKind(prop.kind()) + " with value " + prop.ToString();
		}

	}
}
