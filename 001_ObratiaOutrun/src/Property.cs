/*
 * Static helpers that convert between property kinds and their names, and between properties and
 * their binary and text encodings. decode_property reads a kind byte and lets the matching class
 * decode the rest, which is how Properties.decode rebuilds each value. decode_string and
 * encode_string handle the "kind[payload]" text used by the string constructor and
 * encode(StringBuilder) of Properties, and PropertyFromObject wraps plain .NET values.
 */
using System;
using System.IO;
using System.Text;

namespace Obratia.Outrun
{
	[Serializable]
	public class Property
	{
		/// <summary>
		/// Maps a kind name to its kind, case-sensitively; any unknown name, including "invalid",
		/// gives Special.
		/// </summary>
		public static PropertyKind Kind(string str)
		{
			if (str.Equals("special"))
			{
				return PropertyKind.Special;
			}
			else if (str.Equals("string"))
			{
				return PropertyKind.String;
			}
			else if (str.Equals("binary"))
			{
				return PropertyKind.Binary;
			}
			else if (str.Equals("bool"))
			{
				return PropertyKind.Boolean;
			}
			else if (str.Equals("int"))
			{
				return PropertyKind.Int;
			}
			else if (str.Equals("fourcc"))
			{
				return PropertyKind.FourCC;
			}
			else if (str.Equals("float"))
			{
				return PropertyKind.Real;
			}
			else if (str.Equals("fraction"))
			{
				return PropertyKind.Fraction;
			}
			else if (str.Equals("list"))
			{
				return PropertyKind.List;
			}
			else if (str.Equals("properties"))
			{
				return PropertyKind.Properties;
			}
			else if (str.Equals("constraint"))
			{
				return PropertyKind.Constraint;
			}

			return PropertyKind.Special;
		}


		/// <summary>
		/// Inverse of Kind for the eleven kinds; any other value, such as an alias numbered 11 or
		/// above, gives "invalid".
		/// </summary>
		public static string StringKind(PropertyKind k)
		{
			switch(k)
			{
				case PropertyKind.Special:
					return "special";
				case PropertyKind.String:
					return "string";
				case PropertyKind.Binary:
					return "binary";
				case PropertyKind.Boolean:
					return "bool";
				case PropertyKind.Int:
					return "int";
				case PropertyKind.FourCC:
					return "fourcc";
				case PropertyKind.Real:
					return "float";
				case PropertyKind.Fraction:
					return "fraction";
				case PropertyKind.List:
					return "list";
				case PropertyKind.Properties:
					return "properties";
				case PropertyKind.Constraint:
					return "constraint";
				default:
					return "invalid";
			}
		}

		public static IProperty decode_property(MemoryStream stream)
		{
			// ReadByte returns -1 at the end of the stream, which becomes kind 255 and lands in
			// the default throw.
			PropertyKind kind = (PropertyKind)(byte)stream.ReadByte();

			switch (kind)
			{
				case PropertyKind.Special:
					PropertySpecial p = new PropertySpecial();
					p.decode(stream);
					return p;
				case PropertyKind.String:
					PropertyString ps = new PropertyString();
					ps.decode(stream);
					return ps;
				case PropertyKind.Binary:
					PropertyBinary pb = new PropertyBinary();
					pb.decode(stream);
					return pb;
				case PropertyKind.Boolean:
					PropertyBool pl = new PropertyBool();
					pl.decode(stream);
					return pl;
				case PropertyKind.Int:
					PropertyInt pi = new PropertyInt();
					pi.decode(stream);
					return pi;
				case PropertyKind.FourCC:
					PropertyFourCC pfcc = new PropertyFourCC();
					pfcc.decode(stream);
					return pfcc;
				case PropertyKind.Real:
					PropertyReal pr = new PropertyReal();
					pr.decode(stream);
					return pr;
				case PropertyKind.Fraction:
					PropertyFraction pf = new PropertyFraction();
					pf.decode(stream);
					return pf;
				case PropertyKind.List:
					PropertyList plist = new PropertyList();
					plist.decode(stream);
					return plist;
				case PropertyKind.Properties:
					Properties pd = new Properties();
					pd.decode(stream);
					return pd;
				case PropertyKind.Constraint:
					PropertyConstraint pc = new PropertyConstraint();
					pc.decode(stream);
					return pc;
				default:
					throw new Exception("Unknown property: " + kind);
			}
		}


		public static IProperty decode_string(string str)
		{
			// Parses "kind[payload]": the name runs up to the first '[' and the payload is
			// everything after it except the final character, taken to be ']'. For "int[42]" lb is
			// 3, the name is "int" and the payload is the 2 characters "42". Text with no '['
			// yields an empty PropertySpecial.
			int lb = str.IndexOf("[");
			if (-1 != lb)
			{
				PropertyKind kind = Kind(str.Substring(0, lb));
				string remaining = str.Substring(lb + 1, str.Length - lb - 2);
				switch (kind)
				{
					case PropertyKind.Special:
						return new PropertySpecial(remaining);
					case PropertyKind.String:
						return new PropertyString(Uri.UnescapeDataString(remaining));
					case PropertyKind.Binary:
						return new PropertyBinary(remaining);
					case PropertyKind.Boolean:
						// Only these four exact spellings mean true; anything else, including
						// "True", gives false.
						if (remaining.Equals("yes") || remaining.Equals("true") || remaining.Equals("on") || remaining.Equals("1"))
						{
							return new PropertyBool(true);
						}
						return new PropertyBool(false);
					case PropertyKind.Int:
						return new PropertyInt(Int64.Parse(remaining));
					case PropertyKind.FourCC:
						return new PropertyFourCC(remaining);
					case PropertyKind.Real:
						// Encoded with '.' whatever the culture, so parsed with the invariant one.
						return new PropertyReal(double.Parse(remaining.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture));
					case PropertyKind.Fraction:
						return new PropertyFraction(remaining);
					case PropertyKind.List:
						return new PropertyList(remaining);
					case PropertyKind.Properties:
						return new Properties(remaining);
					case PropertyKind.Constraint:
						// Constraint text comes back as a PropertyString holding the unescaped
						// text, not as a PropertyConstraint.
						return new PropertyString(Uri.UnescapeDataString(remaining));
					default:
						throw new Exception("Unknown property: " + kind);
				}
			}
			else
			{
				return new PropertySpecial();
			}
		}


		/// <summary>
		/// Wraps common values: int is widened to long, float to double, and a List&lt;string&gt;
		/// becomes a PropertyList of PropertyString. Other types, including long and null, throw.
		/// </summary>
		public static IProperty PropertyFromObject(object value)
		{
			if (value is string)
			{
				return new PropertyString(value as string);
			}
			else if (value is int)
			{
				return new PropertyInt((long)(int)value);
			}
			else if (value is double)
			{
				return new PropertyReal((double)value);
			}
			else if (value is float)
			{
				return new PropertyReal((double)(float)value);
			}
			else if (value is bool)
			{
				return new PropertyBool((bool)value);
			}
            else if (value is System.Collections.Generic.List<string>)
            {
                PropertyList p = new PropertyList();
                foreach (string element in value as System.Collections.Generic.List<string>)
                {
                    p.Value.Add(new PropertyString(element));
                }

                return p;
            }

			throw new Exception("unable to create property from object: " + value);
		}

		/// <summary>
		/// Writes the form decode_string reads: the kind name, then the payload between '[' and
		/// ']'.
		/// </summary>
		public static void encode_string(StringBuilder sb, IProperty p)
		{
			sb.Append(StringKind(p.kind()));
			sb.Append("[");
			p.encode(sb);
			sb.Append("]");
		}
	}
}
