/*
 * Defines constraints that check IProperty values and convert to and from a compact text form.
 * Constraint.decode reads "kind:..." text and picks a subclass from the constraint kind. For most
 * kinds it also reads a property kind written before a parenthesised body, then hands that body to
 * the subclass constructor; unsupported or malformed text yields ConstraintNone. The static
 * Constraint.encode writes the reverse form and calls each subclass's encode for the body, so list
 * and db constraints recurse through both methods to nest constraints. StringUtils.TokenizeString
 * splits db bodies on ';' outside parentheses, and ConstraintDb.get_referenced follows a path of
 * {key} and [..] steps through nested db and list constraints.
 */
using System;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using Obratia.Outrun;

namespace Obratia.Outrun
{
	/// <summary>
	/// Holds the tokenizer that ConstraintDb uses to split its body into key entries.
	/// </summary>
	public class StringUtils
	{
		/// <summary>
		/// Tokenizes a string.
		/// </summary>
		/// <param name="aStr">A string to separate.</param>
		/// <param name="aSep">A separator.</param>
		/// <param name="aBegin">Begin of token escape.</param>
		/// <param name="aEnd">End of token escape.</param>
		/// <param name="aTokens">A token string list.</param>
		///
		public static void TokenizeString(String aStr, String aSep, String aBegin, String aEnd, List<String> aTokens)
		{
			String tokenStr = String.Empty;
			// lvl counts begin markers that are still open; separators split only while it is
			// zero.
			int lvl = 0;

			foreach (char letter in aStr)
			{
				// Each character is compared as a one-character string, so a begin, end or
				// separator argument longer than one character never matches. Begin and end
				// characters are still appended to the token, so nested text stays intact for a
				// later decode.
				if (aBegin.Equals(letter.ToString())) {
					lvl = lvl + 1;
				}
				else if (aEnd.Equals(letter.ToString())) {
					lvl = lvl - 1;
					// An unmatched end marker would drive the level negative; clamping at zero
					// lets later separators keep splitting.
					if (0 > lvl) {
						lvl = 0;
					}
				}
				// Example with ';', '(' and ')': "a=db:(x=none:1;y=none:1)1;b=none:0" splits into
				// two tokens, because the ';' inside the parentheses is seen at level 1 and kept.
				if ((0 == lvl) && (aSep.Equals(letter.ToString())))
				{
					aTokens.Add(tokenStr);
					tokenStr = String.Empty;
				}
				else
				{
					tokenStr += letter;
				}
			}
			// The last token is added unconditionally, so empty input yields one empty token, and
			// a trailing or doubled separator yields empty tokens.
			aTokens.Add(tokenStr);
		}
	}

	/// <summary>
	/// Base of all constraints: subclasses report their constraint kind and the property kind they
	/// apply to, and test properties with is_valid.
	/// </summary>
	public abstract class Constraint
	{
		/// <summary>
		/// Maps a constraint kind to the prefix word of the text form, with Kind below as its
		/// inverse; any value outside the listed cases, including Invalid, becomes "invalid".
		/// </summary>
		public static string StringKind(ConstraintKind k)
		{
			switch (k)
			{
				case ConstraintKind.Type: return "type";
				case ConstraintKind.Property: return "property";
				case ConstraintKind.Pattern: return "pattern";
				case ConstraintKind.Enum: return "enum";
				case ConstraintKind.Range: return "range";
				case ConstraintKind.Series: return "series";
				case ConstraintKind.List: return "list";
				case ConstraintKind.Db: return "db";
				case ConstraintKind.None: return "none";
				default: return "invalid";
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive, and any unknown word returns Invalid, which decode
		/// turns into ConstraintNone.
		/// </summary>
		public static ConstraintKind Kind(String str)
		{
			if (str.Equals("type")) return ConstraintKind.Type;
			if (str.Equals("property")) return ConstraintKind.Property;
			if (str.Equals("pattern")) return ConstraintKind.Pattern;
			if (str.Equals("enum")) return ConstraintKind.Enum;
			if (str.Equals("range")) return ConstraintKind.Range;
			if (str.Equals("series")) return ConstraintKind.Series;
			if (str.Equals("list")) return ConstraintKind.List;
			if (str.Equals("db")) return ConstraintKind.Db;
			if (str.Equals("none")) return ConstraintKind.None;
			return ConstraintKind.Invalid;
		}

		public abstract ConstraintKind kind();

		public abstract PropertyKind property_kind();

		/// <summary>
		/// Most implementations compare p.kind() with property_kind() first and cast p to the
		/// concrete property type only after that check matches.
		/// </summary>
		public abstract bool is_valid(IProperty p);

		/// <summary>
		/// Writes only the body; the static encode below adds the kind prefix and any parentheses.
		/// </summary>
		public abstract void encode(StringBuilder sb);

		public static Constraint decode(string stringConstraint)
		{
			// Only the first ':' separates kind from body, so bodies may contain further ':'
			// characters, as nested list and db constraints do.
			int ind = stringConstraint.IndexOf(":");

			// if no ':' found in string constraint, we have an incorrect constraint
			if (ind == -1) {
				return new ConstraintNone();
			}

			ConstraintKind ckind = Kind(stringConstraint.Substring(0, ind));
			String substring = stringConstraint.Substring(ind + 1);
			PropertyKind pkind;

			switch (ckind)
			{
				case ConstraintKind.None: 
					return new ConstraintNone();
				case ConstraintKind.Type: 
					// Type bodies carry no parentheses: "type:<kind name>" passes the rest
					// straight to Property.Kind.
					return new ConstraintType(Property.Kind(substring));
				default:
					// Every other kind expects "<property kind>(<body>)". For property, list and
					// db, the text before '(' is parsed into pkind but not consulted, which
					// matches the static encode writing nothing there for those kinds.
					ind = substring.IndexOf("(");
					if (ind == -1) {
						return new ConstraintNone();
					}
					pkind = Property.Kind(substring.Substring(0, ind));
					ind = ind + 1;
					// Keeps the text between the first '(' and the final character, dropping that
					// last character without checking it. Example: "range:int(0..10)" leaves
					// substring "int(0..10)" of length 10, ind becomes 4, and Substring(4, 5)
					// gives "0..10".
					substring = substring.Substring(ind, substring.Length - ind - 1);
					switch (ckind) 
					{
						case ConstraintKind.Property: 
							return new ConstraintProperty(substring);
						case ConstraintKind.List: 
							return new ConstraintList(substring);
						case ConstraintKind.Db: 
							return new ConstraintDb(substring);
						case ConstraintKind.Enum:
							// Enum has subclasses for six property kinds; any other pkind breaks
							// out to ConstraintNone.
							switch (pkind)
							{
								case PropertyKind.String: 
									return new ConstraintEnumString(substring);
								case PropertyKind.Binary: 
									return new ConstraintEnumBinary(substring);
								case PropertyKind.FourCC:
									return new ConstraintEnumFourCC(substring);
								case PropertyKind.Int: 
									return new ConstraintEnumInt(substring);
								case PropertyKind.Real:
									return new ConstraintEnumReal(substring);
								case PropertyKind.Fraction:
									return new ConstraintEnumFraction(substring);
							}
							break;
						case ConstraintKind.Range:
							// Range has subclasses only for int, real and fraction properties.
							switch (pkind)
							{
								case PropertyKind.Int: 
									return new ConstraintRangeInt(substring);
								case PropertyKind.Real: 
									return new ConstraintRangeReal(substring);
								case PropertyKind.Fraction: 
									return new ConstraintRangeFraction(substring);
							}
							break;
						case ConstraintKind.Series:
							// Series has subclasses only for int and fraction properties.
							switch (pkind)
							{
								case PropertyKind.Int: 
									return new ConstraintSeriesInt(substring);
								case PropertyKind.Fraction: 
									return new ConstraintSeriesFraction(substring);
							}
							break;
						case ConstraintKind.Pattern:
							if (pkind == PropertyKind.String)
							{
								// Pattern bodies are URI-unescaped here, and only string
								// properties get a pattern constraint.
								return new ConstraintPatternString(Uri.UnescapeDataString(substring));
							}
							break;
					}
					// Reached when the constraint kind and property kind pair has no subclass, so
					// such text yields a constraint that accepts every property.
					return new ConstraintNone();
			}
		}

		/// <summary>
		/// Writes the full text form that decode reads back: the kind word, ':', the property kind
		/// name for enum, range, series and pattern, then the body. Example: ConstraintRangeInt(0,
		/// 10) gives "range:", the int kind name, then "(0..10)".
		/// </summary>
		public static void encode(StringBuilder sb, Constraint c)
		{
			sb.Append(StringKind(c.kind()));
			sb.Append(":");
			if ( (c.kind() == ConstraintKind.Enum) || 
				(c.kind() == ConstraintKind.Range) || 
				(c.kind() == ConstraintKind.Series) || 
				(c.kind() == ConstraintKind.Pattern))
			{
				sb.Append(Property.StringKind(c.property_kind()));
			}
			// None and Type write their body without parentheses, giving "none:" and "type:<kind
			// name>", the two forms decode handles before it looks for '('.
			if ((c.kind() != ConstraintKind.None) && (c.kind() != ConstraintKind.Type))
			{
				sb.Append("(");
				c.encode(sb);
				sb.Append(")");
			}
			else
			{
				c.encode(sb);
			}
		} 

		/// <summary>
		/// Each subclass supplies a readable description, which ConstraintDb and ConstraintList
		/// embed when printing nested constraints.
		/// </summary>
		public abstract override string ToString();
	}


	/// <summary>
	/// Accepts every property and encodes an empty body. decode also returns it for malformed or
	/// unsupported text.
	/// </summary>
	public class ConstraintNone : Constraint
	{
		public ConstraintNone()
		{}
			
		public override ConstraintKind kind()
		{
			return ConstraintKind.None;
		}

		public override PropertyKind property_kind()
		{
			// Special is never written by the static encode, because None is not in the enum,
			// range, series or pattern group.
			return PropertyKind.Special;
		}

		public override bool is_valid(IProperty p)
		{
			return true;
		}

		public override void encode(StringBuilder sb)
		{}

		public override string ToString()
		{
			return "any value";
		}
	}

	/// <summary>
	/// Accepts a property exactly when its kind equals the stored kind, without looking at its
	/// value.
	/// </summary>
	public class ConstraintType : Constraint
	{
		private PropertyKind pkind;

		public ConstraintType (PropertyKind p)
		{
			pkind = p;
		}
			
		public override ConstraintKind kind()
		{
			return ConstraintKind.Type;
		}

		public override PropertyKind property_kind()
		{
			return pkind;
		}

		public override bool is_valid(IProperty p)
		{
			return (p.kind() == pkind);
		}

		public override void encode(StringBuilder sb)
		{
			sb.Append(Property.StringKind(pkind));
		}

		public override string ToString()
		{
			return ("a " + Property.StringKind(pkind) + " value");
		}
	}

	/// <summary>
	/// Constrains a Properties value key by key. Each entry pairs a constraint with a flag that
	/// is_valid treats as "required".
	/// </summary>
	public class ConstraintDb : Constraint
	{
		/// <summary>
		/// Maps each key to a (constraint, required) pair. Decoded entries get the flag from a
		/// trailing '1', the same character encode writes for true, so a round trip keeps the flag.
		/// </summary>
		private Dictionary<String, KeyValuePair<Constraint, bool>> constraintMap = new Dictionary<String, KeyValuePair<Constraint, bool>>();
		/// <summary>
		/// Non-null only when the string constructor saw a leading '!'. It then records keys in
		/// parse order for ToString; keys added through Add are not recorded in it.
		/// </summary>
		private List<String> keyOrder;

		public ConstraintDb() {}
		public ConstraintDb(String str)
		{
			List<String> propConstList = new List<String>();
			// A leading '!' is stripped and turns on keyOrder. The rest is split on ';' outside
			// parentheses, so a nested db or list constraint stays inside one entry.
			if (str.StartsWith("!")) {
				keyOrder = new List<string>();
				StringUtils.TokenizeString (str.Substring(1), ";", "(", ")", propConstList);
			} else {
				StringUtils.TokenizeString (str, ";", "(", ")", propConstList);
			}
			foreach (String prop_const in propConstList) 
			{
				int ind = prop_const.IndexOf ("=");
				// The first entry without '=' ends parsing and drops all later entries. An empty
				// body gives one empty token and so an empty map.
				if (ind == -1) {
					break;
				}
				String key = prop_const.Substring (0, ind);
				// Each entry is "key=<encoded constraint><flag>", and the constraint text runs
				// from after '=' up to, but not including, the last character. Example: "w=none:1"
				// gives key "w", constraint text "none:" via Substring(2, 5), and flag "1".
				String constraintValue = prop_const.Substring (ind + 1, prop_const.Length - ind - 2);
				// A final '1' makes the stored flag true, which is_valid reads as required and
				// encode writes back as '1'.
				bool optional = prop_const.Substring (prop_const.Length - 1).Equals ("1");
				if (keyOrder != null) {
					keyOrder.Add (key);
				}
				// Dictionary.Add throws ArgumentException on a repeated key, so duplicate keys in
				// the text fail the whole constructor.
				constraintMap.Add (key, new KeyValuePair<Constraint, bool> (Constraint.decode (constraintValue), optional));
			}
		}

		/// <summary>
		/// Returns the map object itself, so changes made through it alter this constraint.
		/// </summary>
		public Dictionary<String, KeyValuePair<Constraint, bool>> getConstraintMap()
		{
			return constraintMap;
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.Db;
		}

		public override PropertyKind property_kind()
		{
			return PropertyKind.Properties;
		}

		/// <summary>
		/// The two-argument form adds a required entry.
		/// </summary>
		public void Add(String key, Constraint c)
		{
			Add (key, c, false);
		}

		public void Add(String key, Constraint c, bool optional)
		{
			// Stores the negation of optional, keeping the flag in the required sense that
			// is_valid and encode use.
			constraintMap.Add(key, new KeyValuePair<Constraint, bool>(c, !optional));
		}

		/// <summary>
		/// Every required key must be present and satisfy its constraint. Optional entries are
		/// skipped even when present, and keys outside the map are ignored, so an empty map accepts
		/// any Properties value.
		/// </summary>
		public override bool is_valid(IProperty p)
		{
			if (p.kind() == property_kind())
			{
				Properties pp = (Properties) p;
				foreach (KeyValuePair<String, KeyValuePair<Constraint, bool>> element in constraintMap)
				{
					if (element.Value.Value) // is required.
					{
						if (pp.hasProperty (element.Key)) {
							if (!element.Value.Key.is_valid (pp.getProperty (element.Key)))
								return false;
						}else
							return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes entries in dictionary enumeration order as "key=&lt;full
		/// encoding&gt;&lt;flag&gt;", joined by ';', which is the form the string constructor
		/// parses. No '!' is written, so a decoded copy has no keyOrder.
		/// </summary>
		public override void encode(StringBuilder sb)
		{
			int count = 0;
			foreach (KeyValuePair<String, KeyValuePair<Constraint, bool>> element in constraintMap)
			{
				sb.Append(element.Key);
				sb.Append("=");
				Constraint.encode(sb, element.Value.Key);
                sb.Append(element.Value.Value ? "1" : "0");
				if (count < (constraintMap.Count - 1))
					sb.Append(";");
				count++;
			}

		}

		/// <summary>
		/// Lists one "key = description" line per entry inside braces, in parse order when keyOrder
		/// exists and in dictionary order otherwise. Entries whose flag is false are marked
		/// optional.
		/// </summary>
		public override string ToString()
		{
			String s = String.Empty;
			s += "{" + Environment.NewLine;
			if (keyOrder != null) 
			{
				foreach (String key in keyOrder) 
				{
					s += key;
					s += " = ";
					s += constraintMap[key].Key.ToString();
					KeyValuePair<Constraint, bool> pair = constraintMap [key];
					if (!pair.Value) {
						s += " (optional)";
					}
					s += Environment.NewLine;
				}
			} 
			else
			{
				foreach (KeyValuePair<String, KeyValuePair<Constraint, bool>> element in constraintMap)
				{
					s += element.Key;
					s += " = ";
					s += element.Value.Key.ToString ();
					if (!element.Value.Value) {
						s += " (optional)";
					}
					s += Environment.NewLine;

				}
			}
			s += "}" + Environment.NewLine;
			return s;
		}

		/// <summary>
		/// Scans the keys with ordinal string equality, giving the same answer as a key lookup.
		/// </summary>
		public bool hasConstraint(string con) {
			foreach (KeyValuePair<String, KeyValuePair<Constraint, bool>> element in constraintMap)
			{
				if(element.Key == con) {
					return true;
				}

			}
			return false;
		}

		/// <summary>
		/// Resolves a reference such as "a{b}[0]": the part before the first '{' or '[' names a
		/// top-level key, and internal_get_referenced walks the rest. In that example, key "a" must
		/// hold a db with key "b" whose constraint is a list, and the list's element constraint is
		/// returned.
		/// </summary>
		public Constraint get_referenced(string aRef)
		{
			int o = aRef.IndexOfAny("{[".ToCharArray());
			if (-1 == o) {
				// A plain key goes through the indexer, which throws KeyNotFoundException when the
				// key is absent; an unknown head key in a path returns null instead.
				KeyValuePair<Constraint, bool> pair = constraintMap [aRef];
				return pair.Key;
			} 
			else {
				string key = aRef.Substring (0, o);
				if (hasConstraint (key)) 
				{
					return internal_get_referenced (constraintMap[key].Key, aRef.Substring(o));
				}
			}
			return null;
		}

		/// <summary>
		/// Consumes one path step per call and recurses on the remainder, returning c once the path
		/// is empty. A step that starts with any other character returns null.
		/// </summary>
		private Constraint internal_get_referenced(Constraint c, string aRef)
		{
			if (aRef.Equals (string.Empty)) 
			{
				return c;
			}

			switch (aRef.ToCharArray () [0]) 
			{
				case '[':
					// The text between '[' and ']' is skipped rather than read as an index, since
					// a list constraint has one element constraint for every item. Example: in
					// "[0]" the ']' is at 2, and Substring(3) leaves an empty remainder.
					int o = aRef.IndexOf (']');
					if (-1 == o) 
					{
						throw new ArgumentException("malformed property reference '" + aRef + "'");
					}
					// A malformed bracket is reported before a kind mismatch, while the '{' branch
					// below checks the kind first.
					if (ConstraintKind.List != c.kind ()) 
					{
						throw new ArgumentException ("bad property reference '" + aRef + "' not a list");
					}
					ConstraintList tmpCl = (ConstraintList) c;
					return internal_get_referenced (tmpCl.getConstraint(), aRef.Substring (o + 1));
				case '{':
					if (ConstraintKind.Db != c.kind ()) 
					{
						throw new ArgumentException ("bad property reference '" + aRef + "' not a properties");
					}
					int o2 = aRef.IndexOf ('}');
					if (-1 == o2) 
					{
						throw new ArgumentException ("malformed property reference '" + aRef + "'");
					}
					// The key is the text between '{' and the first '}', so a key containing '}'
					// cannot be referenced.
					string element = aRef.Substring(1, o2 - 1);
					ConstraintDb tmpC = (ConstraintDb) c;
					if (!tmpC.hasConstraint (element)) 
					{
						throw new ArgumentException ("bad property reference '" + aRef + "', key ('" + element + "') not found");
					}
					return internal_get_referenced (tmpC.constraintMap[element].Key, aRef.Substring (o2 + 1));
				default:
					return null;
			}
		}
	}

	/// <summary>
	/// Applies one element constraint to every item of a list property.
	/// </summary>
	public class ConstraintList : Constraint
	{
		Constraint listConstraint;

		public ConstraintList (Constraint c)
		{
			listConstraint = c;
		}

		public ConstraintList (String str)
		{
			listConstraint = Constraint.decode(str);
		}

		public Constraint getConstraint()
		{
			return listConstraint;
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.List;
		}

		public override PropertyKind property_kind()
		{
			return PropertyKind.List;
		}

		/// <summary>
		/// An empty list passes, and the first failing item stops the scan.
		/// </summary>
		public override bool is_valid(IProperty p)
		{
			if (p.kind() == property_kind())
			{
				PropertyList pl = (PropertyList) p;
				foreach (IProperty prop in pl.Value)
				{
					if(!listConstraint.is_valid(prop)) {
						return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The body is the element's full encoding, so the outer form is "list:(&lt;element
		/// encoding&gt;)", and decode decodes the body recursively.
		/// </summary>
		public override void encode(StringBuilder sb)
		{
			Constraint.encode(sb, listConstraint);
		}

		public override string ToString()
		{
			return "[" + Environment.NewLine + listConstraint.ToString() + Environment.NewLine + "]";
		}
	}

	/// <summary>
	/// Accepts string properties whose value equals one of a fixed set.
	/// </summary>
	public class ConstraintEnumString : Constraint
	{
		private List<PropertyString> enumValues = new List<PropertyString>();

		public ConstraintEnumString (String value)
		{
			// Values are split on '|' and URI-unescaped one by one, so an empty body gives a
			// single empty value.
			String[] vs = value.Split('|');
			foreach (String enumValue in vs)
			{
				enumValues.Add(new PropertyString(Uri.UnescapeDataString(enumValue)));
			}
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.Enum;
		}

		public override PropertyKind property_kind()
		{
			return PropertyKind.String;
		}

		public void Add(String s)
		{
			// Add also unescapes, so text passed here is read as URI-encoded, the same as the
			// decoded form.
			enumValues.Add(new PropertyString(Uri.UnescapeDataString(s)));
		}

		/// <summary>
		/// A property of another kind, or a value not in the set, returns false. Matching uses
		/// Equals on the stored values.
		/// </summary>
		public override bool is_valid(IProperty p)
		{
			if (p.kind() == property_kind())
			{
				PropertyString ps = (PropertyString) p;
				foreach (PropertyString enumValue in enumValues)
				{
					if (enumValue.Value.Equals(ps.Value)) 
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Joins values with '|', the separator the constructor splits on.
		/// </summary>
		public override void encode(StringBuilder sb)
		{
			foreach (PropertyString ps in enumValues)
			{
				sb.Append(ps.ToString());
				if (enumValues.LastIndexOf(ps) != (enumValues.Count - 1))
				{
					sb.Append("|");
				}
			}
		}

		public override string ToString()
		{
			String s = "a string with value (";
			foreach (PropertyString enumValue in enumValues)
			{
				s += enumValue.Value;
				if ((enumValues.Count - 1) != enumValues.LastIndexOf(enumValue)) 
				{
					s += " or ";
				}
			}
			return s + ")";
		}
	}

	/// <summary>
	/// Accepts int properties whose value equals one of a fixed set.
	/// </summary>
	public class ConstraintEnumInt : Constraint
	{
		private List<PropertyInt> enumValues = new List<PropertyInt>();

		public ConstraintEnumInt (String value)
		{
			String[] vs = value.Split('|');
			foreach (String enumValue in vs)
			{
				// Each piece is parsed with Int32.Parse before widening, so pieces outside the
				// 32-bit range throw OverflowException, and non-numeric or empty pieces throw
				// FormatException.
				Int64 parsed = Int32.Parse(enumValue);
				enumValues.Add(new PropertyInt(parsed));
			}
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.Enum;
		}

		public override PropertyKind property_kind()
		{
			return PropertyKind.Int;
		}

		public void Add(Int64 i)
		{
			enumValues.Add(new PropertyInt(i));
		}

		public override bool is_valid(IProperty p)
		{
			if (p.kind() == property_kind())
			{
				PropertyInt gi = (PropertyInt) p;
				foreach (PropertyInt enumValue in enumValues)
				{
					if (enumValue.Value == gi.Value) 
					{
						return true;
					}
				}
			}
			return false;
		}

		public override void encode(StringBuilder sb)
		{
			foreach (PropertyInt gi in enumValues)
			{
				sb.Append(gi.ToString());
				if (enumValues.LastIndexOf(gi) != (enumValues.Count - 1))
				{
					sb.Append("|");
				}
			}
		}

		public override string ToString()
		{
			String s = "a int with value (";
			foreach (PropertyInt enumValue in enumValues)
			{
				s += enumValue.Value;
				if ((enumValues.Count - 1) != enumValues.LastIndexOf(enumValue)) 
				{
					s += " or ";
				}
			}
			return s + ")";
		}
	}

	/// <summary>
	/// Accepts real properties equal to one of a fixed set of doubles under exact ==, so a computed
	/// 0.1 + 0.2 would not match 0.3.
	/// </summary>
	public class ConstraintEnumReal : Constraint
	{
		private List<PropertyReal> enumValues = new List<PropertyReal>();

		public ConstraintEnumReal (String value)
		{
			String[] vs = value.Split('|');
			foreach (String enumValue in vs)
			{
				// The split on '|' happens first. Each piece then has commas turned into dots and
				// is parsed with the invariant culture, so "1,5" and "1.5" both give 1.5.
				enumValues.Add(new PropertyReal(Double.Parse(enumValue.Replace(',', '.'), CultureInfo.InvariantCulture)));
			}
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.Enum;
		}

		public override PropertyKind property_kind()
		{
			return PropertyKind.Real;
		}

		public void Add(Double d)
		{
			enumValues.Add(new PropertyReal(d));
		}

		public override bool is_valid(IProperty p)
		{
			if (p.kind() == property_kind())
			{
				PropertyReal gr = (PropertyReal) p;
				foreach (PropertyReal enumValue in enumValues)
				{
					if (enumValue.Value == gr.Value) 
					{
						return true;
					}
				}
			}
			return false;
		}

		public override void encode(StringBuilder sb)
		{
			foreach (PropertyReal gr in enumValues)
			{
				// Commas in each value's ToString become dots, matching the constructor's
				// normalisation.
				sb.Append(gr.ToString().Replace(",", "."));
				if (enumValues.LastIndexOf(gr) != (enumValues.Count - 1))
				{
					sb.Append("|");
				}
			}
		}

		public override string ToString()
		{
			String s = "a double with value (";
			foreach (PropertyReal enumValue in enumValues)
			{
				s += enumValue.ToString().Replace(',', '.');
				if ((enumValues.Count - 1) != enumValues.LastIndexOf(enumValue)) 
				{
					s += " or ";
				}
			}
			return s + ")";
		}
	}
	/// <summary>
	/// Accepts binary properties matching one of a fixed set of byte values written in base64.
	/// </summary>
	public class ConstraintEnumBinary : Constraint
	{
		private List<PropertyBinary> enumValues = new List<PropertyBinary>();

		public ConstraintEnumBinary (String value)
		{
			String[] vs = value.Split('|');
			foreach (String enumValue in vs)
			{
				// Each piece is base64-decoded, so invalid base64 throws FormatException.
				enumValues.Add(new PropertyBinary(Convert.FromBase64String(enumValue)));
			}
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.Enum;
		}

		public override PropertyKind property_kind()
		{
			return PropertyKind.Binary;
		}

		public void Add(Byte[] b)
		{
			enumValues.Add(new PropertyBinary(b));
		}

		public void Add(String s)
		{
			enumValues.Add(new PropertyBinary(s));
		}

		public override bool is_valid(IProperty p)
		{
			if (p.kind() == property_kind())
			{
				PropertyBinary gb = (PropertyBinary) p;
				foreach (PropertyBinary enumValue in enumValues)
				{
					// Matching compares the ToString forms of the two properties, not the byte
					// arrays.
					if (enumValue.ToString().Equals(gb.ToString())) 
					{
						return true;
					}
				}
			}
			return false;
		}

		public override void encode(StringBuilder sb)
		{
			foreach (PropertyBinary gb in enumValues)
			{
				sb.Append(gb.ToString().Replace(",", "."));
				if (enumValues.LastIndexOf(gb) != (enumValues.Count - 1))
				{
					sb.Append("|");
				}
			}
		}

		public override string ToString()
		{
			String s = "a binary with value (";
			foreach (PropertyBinary enumValue in enumValues)
			{
				s += enumValue.ToString();
				if ((enumValues.Count - 1) != enumValues.LastIndexOf(enumValue)) 
				{
					s += " or ";
				}
			}
			return s + ")";
		}
	}

	/// <summary>
	/// Accepts fourcc properties whose Value equals one of a fixed set; each piece is parsed by the
	/// PropertyFourCC string constructor.
	/// </summary>
	public class ConstraintEnumFourCC : Constraint
	{
		private List<PropertyFourCC> enumValues = new List<PropertyFourCC>();

		public ConstraintEnumFourCC (String value)
		{
			String[] vs = value.Split('|');
			foreach (String enumValue in vs)
			{
				enumValues.Add(new PropertyFourCC(enumValue));
			}
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.Enum;
		}

		public override PropertyKind property_kind()
		{
			return PropertyKind.FourCC;
		}

		public void Add(Int32 b)
		{
			enumValues.Add(new PropertyFourCC(b));
		}

		public void Add(String s)
		{
			enumValues.Add(new PropertyFourCC(s));
		}

		public override bool is_valid(IProperty p)
		{
			if (p.kind() == property_kind())
			{
				PropertyFourCC gb = (PropertyFourCC) p;
				foreach (PropertyFourCC enumValue in enumValues)
				{
					if (enumValue.Value == gb.Value) 
					{
						return true;
					}
				}
			}
			return false;
		}

		public override void encode(StringBuilder sb)
		{
			foreach (PropertyFourCC gb in enumValues)
			{
				sb.Append(gb.ToString().Replace(",", "."));
				if (enumValues.LastIndexOf(gb) != (enumValues.Count - 1))
				{
					sb.Append("|");
				}
			}
		}

		public override string ToString()
		{
			String s = "a fourcc with value (";
			foreach (PropertyFourCC enumValue in enumValues)
			{
				s += enumValue.ToString();
				if ((enumValues.Count - 1) != enumValues.LastIndexOf(enumValue)) 
				{
					s += " or ";
				}
			}
			return s + ")";
		}
	}
	/// <summary>
	/// Accepts fraction properties equal, under PropertyFraction's == operator, to one of a fixed
	/// set.
	/// </summary>
	public class ConstraintEnumFraction : Constraint
	{
		private List<PropertyFraction> enumValues = new List<PropertyFraction>();

		public ConstraintEnumFraction (String value)
		{
			String[] vs = value.Split('|');
			foreach (String enumValue in vs)
			{
				enumValues.Add(new PropertyFraction(enumValue));
			}
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.Enum;
		}

		public override PropertyKind property_kind()
		{
			return PropertyKind.Fraction;
		}

		public void Add(long num, long den)
		{
			enumValues.Add(new PropertyFraction(num, den));
		}

		public void Add(String s)
		{
			enumValues.Add(new PropertyFraction(s));
		}

		public override bool is_valid(IProperty p)
		{
			if (p.kind() == property_kind())
			{
				PropertyFraction gf = (PropertyFraction) p;
				foreach (PropertyFraction enumValue in enumValues)
				{
					if (enumValue == gf) 
					{
						return true;
					}
				}
			}
			return false;
		}

		public override void encode(StringBuilder sb)
		{
			foreach (PropertyFraction gf in enumValues)
			{
				sb.Append(gf.ToString().Replace(",", "."));
				if (enumValues.LastIndexOf(gf) != (enumValues.Count - 1))
				{
					sb.Append("|");
				}
			}
		}

		public override string ToString()
		{
			String s = "a fraction with value (";
			foreach (PropertyFraction enumValue in enumValues)
			{
				s += enumValue.ToString();
				if ((enumValues.Count - 1) != enumValues.LastIndexOf(enumValue)) 
				{
					s += " or ";
				}
			}
			return s + ")";
		}
	}

	/// <summary>
	/// Accepts int properties inside an inclusive range.
	/// </summary>
	public class ConstraintRangeInt : Constraint
	{
		private PropertyInt min = new PropertyInt();
		private PropertyInt max = new PropertyInt();

		public ConstraintRangeInt (string value)
		{
			// The first ".." splits the bounds, so a negative bound parses: "-5..5" has ".." at 2,
			// giving -5 and 5. Without "..", both bounds stay as freshly constructed PropertyInt
			// values.
			int o = value.IndexOf("..");
			if (-1 != o)
			{
				min.Value = Int64.Parse(value.Substring(0, o));
				max.Value = Int64.Parse(value.Substring(o + 2));
			}
		}

		public ConstraintRangeInt(Int64 start, Int64 end)
		{
			min.Value = start;
			max.Value = end;
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.Range;
		}

		public override PropertyKind property_kind()
		{
			return PropertyKind.Int;
		}

		public override bool is_valid(IProperty p)
		{
			if (p.kind() == property_kind())
			{
				PropertyInt gi = (PropertyInt) p;
				// Both ends are inclusive: with 0..10, 0 and 10 pass and 11 fails. If min exceeds
				// max, nothing passes.
				if ((min.Value <= gi.Value) && (max.Value >= gi.Value)) 
				{
					return true;
				}
			}
			return false;
		}

		public override void encode(StringBuilder sb)
		{     
			// Writes "min..max", the form the string constructor splits.
			sb.Append(min.ToString());
			sb.Append("..");
			sb.Append(max.ToString());
		}

 		public override string ToString()
		{
			return "a int with value from " + min.ToString() + " to " + max.ToString();
		}
	}

	/// <summary>
	/// Accepts real properties inside an inclusive range.
	/// </summary>
	public class ConstraintRangeReal : Constraint
	{
		private PropertyReal min = new PropertyReal();
		private PropertyReal max = new PropertyReal();

		public ConstraintRangeReal (string value)
		{
			int o = value.IndexOf("..");
			if (-1 != o)
			{
				// Commas are normalised per bound after the split, so "1,5..2,5" finds ".." at 3
				// and gives 1.5 and 2.5.
				min.Value = Double.Parse(value.Substring(0, o).Replace(',', '.'), CultureInfo.InvariantCulture);
				max.Value = Double.Parse(value.Substring(o + 2).Replace(',', '.'), CultureInfo.InvariantCulture);
			}
		}

		public ConstraintRangeReal(Double start, Double end)
		{	
			min.Value = start;
			max.Value = end;
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.Range;
		}

		public override PropertyKind property_kind()
		{
			return PropertyKind.Real;
		}

		public override bool is_valid(IProperty p)
		{
			if (p.kind() == property_kind())
			{
				PropertyReal gr = (PropertyReal) p;
				if ((min.Value <= gr.Value) && (max.Value >= gr.Value)) 
				{
					return true;
				}
			}
			return false;
		}

		public override void encode(StringBuilder sb)
		{
			sb.Append(min.ToString().Replace(",", "."));
			sb.Append("..");
			sb.Append(max.ToString().Replace(",", "."));
		}

		public override string ToString()
		{
			return "a float with value from " + min.ToString().Replace(',', '.') + " to " + max.ToString().Replace(',', '.');
		}
	}

	/// <summary>
	/// Inclusive range over fractions, ordered by PropertyFraction's &lt;= and &gt;= operators,
	/// with bound text parsed by the PropertyFraction string constructor.
	/// </summary>
	public class ConstraintRangeFraction : Constraint
	{
		private PropertyFraction min = new PropertyFraction();
		private PropertyFraction max = new PropertyFraction();

		public ConstraintRangeFraction (string value)
		{
			int o = value.IndexOf("..");
			if (-1 != o)
			{
				min = new PropertyFraction(value.Substring(0, o));
				max = new PropertyFraction(value.Substring(o + 2));
			}
		}

		public ConstraintRangeFraction(long numStart, long denStart, long numEnd, long denEnd)
		{
			min = new PropertyFraction(numStart, denStart);
			max = new PropertyFraction(numEnd, denEnd);
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.Range;
		}

		public override PropertyKind property_kind()
		{
			return PropertyKind.Fraction;
		}

		public override bool is_valid(IProperty p)
		{
			if (p.kind() == property_kind())
			{
				PropertyFraction gf = (PropertyFraction) p;
				if ((min <= gf) && (max >= gf)) 
				{
					return true;
				}
			}
			return false;
		}

		public override void encode(StringBuilder sb)
		{
			sb.Append(min.ToString());
			sb.Append("..");
			sb.Append(max.ToString());
		}

		public override string ToString()
		{
			return "a fraction with value from " + min.ToString().Replace(',', '.') + " to " + max.ToString().Replace(',', '.');
		}
	}	

	/// <summary>
	/// Accepts int properties equal to min, to max, or to min plus a whole number of steps while
	/// below max.
	/// </summary>
	public class ConstraintSeriesInt : Constraint
	{
		private PropertyInt min = new PropertyInt();
		private PropertyInt max = new PropertyInt();
		private PropertyInt step = new PropertyInt();

		public ConstraintSeriesInt (string value)
		{
			int o = value.IndexOf("..");
			if (-1 != o)
			{
				// The text form is "min..max+step" or "min..max". The search for '+' starts after
				// "..", so a leading sign on min is not mistaken for the step.
				int o2 = value.IndexOf("+", o);
				min.Value = Int64.Parse(value.Substring(0, o));
				// Example: "0..10+3" has ".." at 1 and '+' at 5, so max is Substring(3, 2) = "10"
				// and step is "3". Without '+', max runs to the end of the text.
				max.Value = Int64.Parse(value.Substring(o + 2, (-1 != o2 ? o2 : value.Length) - o - 2));		
				if (-1 != o2)
				{
					step.Value = Int64.Parse(value.Substring(o2 + 1));
				}
			}
		}

		public ConstraintSeriesInt(Int64 start, Int64 end, Int64 stepSize)
		{
			this.min.Value = start;
			this.max.Value = end;
			this.step.Value = stepSize;
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.Series;
		}

		public override PropertyKind property_kind()
		{
			return PropertyKind.Int;
		}

		public override bool is_valid(IProperty p)
		{
			if (p.kind() == property_kind())
			{
				PropertyInt gi = (PropertyInt) p;
				// Example with 0..10+3: 0 and 10 pass here. The walk below tries 3, 6 and 9 and
				// stops at 12, so 5 fails, as does any value outside 0..10.
				if ((min.Value == gi.Value) || (max.Value == gi.Value)) // Start and end are always valids
				{
					return true;
				}
				// The walk starts one step above min, since min has already been tested. Without a
				// positive step (as in "min..max") only min and max are valid.
				Int64 v = min.Value + step.Value;
				while (step.Value > 0 && v < max.Value) // Already checked above
				{
					if (v == gi.Value)
					{
						return true;
					}
					v = v + step.Value;
				}
			}
			return false;
		}

		public override void encode(StringBuilder sb)
		{
			// Always writes "+step", so text that had no step re-encodes with the step field's
			// current value.
			sb.Append(min.ToString());
			sb.Append("..");
			sb.Append(this.max.ToString());
			sb.Append("+");
			sb.Append(step.ToString());
		}

		public override string ToString()
		{
			return "a int with value from " + min.ToString() + " to " + max.ToString() + ", with step: " + step.ToString();
		}
	}

	/// <summary>
	/// Fraction counterpart of ConstraintSeriesInt, walking the series with PropertyFraction's +,
	/// &lt; and == operators.
	/// </summary>
	public class ConstraintSeriesFraction : Constraint
	{
		private PropertyFraction min = new PropertyFraction();
		private PropertyFraction max = new PropertyFraction();
		private PropertyFraction step = new PropertyFraction();

		public ConstraintSeriesFraction (string value)
		{
			int o = value.IndexOf("..");
			if (-1 != o)
			{
				// '+' is searched from the ".." position on, as in the integer series, and a
				// missing step leaves step freshly constructed.
				int o2 = value.IndexOf("+", o);
				min = new PropertyFraction(value.Substring(0, o));
				max = new PropertyFraction(value.Substring(o + 2, (-1 != o2 ? o2 : value.Length) - o - 2));
				if (-1 != o2)
				{
					step = new PropertyFraction(value.Substring(o2 + 1));
				}
			}
		}

		public ConstraintSeriesFraction(long numStart, long denStart, long numEnd, long denEnd, long numStep, long denStep)
		{
			this.min = new PropertyFraction(numStart, denStart);
			this.max = new PropertyFraction(numEnd, denEnd);
			this.step = new PropertyFraction(numStep, denStep);
		}

		public override ConstraintKind kind()
		{
			return ConstraintKind.Series;
		}

		public override PropertyKind property_kind()
		{
			return PropertyKind.Fraction;
		}

		public override bool is_valid(IProperty p)
		{
			if (p.kind() == property_kind())
			{
				PropertyFraction gf = (PropertyFraction) p;
				if ((min == gf) || (max == gf)) // Start and end are always valids
				{
					return true;
				}
				PropertyFraction v = min + step;
				// The guard compares step with a freshly constructed PropertyFraction, where the
				// integer version tests step > 0. Each pass adds step with PropertyFraction's +
				// operator.
				while (new PropertyFraction() < step && v < max) // Already checked above
				{
					if (v == gf)
					{
						return true;
					}
					v = v + step;
				}
			}
			return false;
		}

		public override void encode(StringBuilder sb)
		{
			// Writes "min..max+step" using each fraction's ToString, the form the string
			// constructor splits.
			sb.Append(min.ToString());
			sb.Append("..");
			sb.Append(this.max.ToString());
			sb.Append("+");
			sb.Append(step.ToString());
		}

		public override string ToString()
		{
			return "a fraction with value from " + min.ToString() + " to " + max.ToString() + ", with step: " + step.ToString();
		}
	}
}
