/*
 * Holds a string-keyed map of IProperty values that can nest further Properties and PropertyList
 * nodes, forming a tree. Typed setters and getters work on one level. The *_referenced methods
 * split a path such as "jobs[2]{name}" at its first bracket, look up the top key here, and hand
 * the rest to recursive helpers that step through list indexes in [] and keys in {}. The tree
 * converts both ways to a binary stream, where Property.decode_property picks each value's type
 * from its kind byte. It also converts to a "key=kind[value];…" text form that the string
 * constructor reads back through Property.decode_string, and DeepClone and merge build on these to
 * copy or combine trees.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace Obratia.Outrun
{
    [Serializable]
    public class Properties : IProperty
    {
        /// <summary>
        /// Backing map for this level; the reference helpers reach into it directly on other
        /// instances through properties.properties, and getDict hands out this same object, so
        /// changes made through either show up here.
        /// </summary>
        Dictionary<string, IProperty> properties;

        public Properties()
        {
            properties = new Dictionary<string, IProperty>();
        }

        /// <summary>
        /// Reads the text produced by encode(StringBuilder): StringUtils.TokenizeString splits on
        /// ';' (given '[' and ']' as well), each piece is cut at its first '=' so a value may
        /// itself contain '=', and the rest is decoded by Property.decode_string. For example
        /// "a=int[7]" gives key "a" and the decoded value of "int[7]".
        /// </summary>
        public Properties(string aValue)
        {
            properties = new Dictionary<string, IProperty>();

            List<string> tmpList = new List<string>();
            StringUtils.TokenizeString(aValue, ";", "[", "]", tmpList);

            foreach (string s in tmpList)
            {
                int valueIndex = s.IndexOf("=");
                // Pieces with no '=' are dropped silently; a key seen twice makes Add throw
                // ArgumentException.
                if (-1 != valueIndex)
                {
                    string key = s.Substring(0, valueIndex);
                    string value = s.Substring(valueIndex + 1);
                    properties.Add(key, Property.decode_string(value));
                }
            }
        }


        public PropertyKind kind()
        {
            return PropertyKind.Properties;
        }


        /// <summary>
        /// Each typed set wraps the value in its property class; the indexer assignment inserts a
        /// new key or replaces the old value, so an existing key of another kind is simply
        /// overwritten.
        /// </summary>
        public void set(string aKey, string aValue)
        {
            PropertyString value = new PropertyString(aValue);
            try
            {
                properties[aKey] = value;
            }
            catch
            {
                properties.Add(aKey, value);
            }
        }


        /// <summary>
        /// The Int64 and int overloads both store a PropertyInt.
        /// </summary>
        public void set(string aKey, Int64 aValue)
        {
            PropertyInt value = new PropertyInt(aValue);
            try
            {
                properties[aKey] = value;
            }
            catch
            {
                properties.Add(aKey, value);
            }
        }


        public void set(string aKey, int aValue)
        {
            PropertyInt value = new PropertyInt(aValue);
            try
            {
                properties[aKey] = value;
            }
            catch
            {
                properties.Add(aKey, value);
            }
        }


        /// <summary>
        /// Stores a PropertyReal; getDouble reads it back, while getInt on the same key throws
        /// because of its cast.
        /// </summary>
        public void set(string aKey, double aValue)
        {
            PropertyReal value = new PropertyReal(aValue);
            try
            {
                properties[aKey] = value;
            }
            catch
            {
                properties.Add(aKey, value);
            }
        }


        public void set(string aKey, bool aValue)
        {
            PropertyBool value = new PropertyBool(aValue);
            try
            {
                properties[aKey] = value;
            }
            catch
            {
                properties.Add(aKey, value);
            }
        }


        /// <summary>
        /// Stores the given instance itself, so later changes to aValue are seen through this key.
        /// </summary>
        public void set(string aKey, Properties aValue)
        {
            try
            {
                properties[aKey] = aValue;
            }
            catch
            {
                properties.Add(aKey, aValue);
            }
        }


        /// <summary>
        /// Dispatches on the runtime type in the order shown, with float widened to double;
        /// IProperty is tested before Constraint, and any type not listed, a boxed long for
        /// example, reaches the throw at the end.
        /// </summary>
        public void set(string aKey, object aValue)
        {
            if (aValue is string)
            {
                set(aKey, aValue as string);
                return;
            }

            if (aValue is float || aValue is double)
            {
                set(aKey, Convert.ToDouble(aValue));
                return;
            }

            if (aValue is bool)
            {
                set(aKey, (bool)aValue);
                return;
            }

            if (aValue is int)
            {
                set(aKey, (int)aValue);
                return;
            }

            if (aValue is IProperty)
            {
                set(aKey, (IProperty)aValue);
                return;
            }

            // A Constraint is stored in its text form through PropertyConstraint.
            if (aValue is Constraint)
            {
                set(aKey, (IProperty)new PropertyConstraint((Constraint)aValue));
                return;
            }

            throw new Exception("Cannot set value of type: " + aValue.GetType() + ", for key/value: " + aKey + "/" + aValue.ToString());
        }

        public void set(string aKey, IProperty aValue)
        {
            try
            {
                properties[aKey] = aValue;
            }
            catch (Exception)
            {
                properties.Add(aKey, aValue);
            }
        }


        /// <summary>
        /// Removes along a path: without any '{' or '[' it removes the plain key; otherwise the
        /// part before the first bracket names the top entry here and the remainder is walked by
        /// internal_remove_referenced. For "jobs[2]{name}" the top key is "jobs", and "name" is
        /// removed from the Properties at list index 2, which itself stays in the list.
        /// </summary>
        public void remove_referenced(string aKey)
        {
            int refIndex = aKey.IndexOfAny("{[".ToCharArray());

            if (-1 == refIndex)
            {
                remove(aKey);
                return;
            }

            string key = aKey.Substring(0, refIndex);

            if (hasProperty(key))
            {
                internal_remove_referenced(getProperty(key), aKey.Substring(refIndex));
                return;
            }

            // Unlike remove, a missing top key on a path is an error.
            throw new ArgumentException("remove_referenced property '" + key + "' not found");
        }


        /// <summary>
        /// Removing a missing key does nothing; any exception, such as the one for a null key, is
        /// swallowed, so this never throws.
        /// </summary>
        public void remove(string aKey)
        {
            try
            {
                properties.Remove(aKey);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the value at an existing path. A plain key is assigned directly and may be new,
        /// but with brackets the top key and each step must already exist, else ArgumentException;
        /// the helper returns the updated container, which is written back under the top key.
        /// </summary>
        public void set_referenced(string aRef, IProperty value)
        {
            int refIndex = aRef.IndexOfAny("{[".ToCharArray());

            if (-1 == refIndex)
            {
                properties[aRef] = value;
                return;
            }

            string key = aRef.Substring(0, refIndex);

            if (hasProperty(key))
            {
                properties[key] = internal_set_referenced(value, getProperty(key), aRef.Substring(refIndex));
                return;
            }

            throw new ArgumentException("property '" + key + "' not found");
        }


        /// <summary>
        /// Like set_referenced but builds what is missing: an absent top key gets a new
        /// PropertyList when the next step starts with '[' and a new Properties otherwise, and the
        /// helper does the same at each deeper step, padding lists as needed. For example "a{b}[1]"
        /// on an empty object makes a Properties under "a" holding a list under "b", with a
        /// placeholder at index 0 and the value at index 1.
        /// </summary>
        public void set_create_referenced(string aRef, IProperty value)
        {
            int refIndex = aRef.IndexOfAny("{[".ToCharArray());

            if (-1 == refIndex)
            {
                properties[aRef] = value;
                return;
            }

            IProperty p = null;

            string key = aRef.Substring(0, refIndex);

            if (!hasProperty(key))
            {
                if (aRef.Substring(refIndex).StartsWith("["))
                {
                    p = new PropertyList();
                }
                else
                {
                    p = new Properties();
                }
            }
            else
            {
                p = getProperty(key);
            }

            properties[key] = internal_set_create_referenced(value, p, aRef.Substring(refIndex));
        }

        public Dictionary<string, IProperty> getDict()
        {
            return properties;
        }

        /// <summary>
        /// Walks the dictionary's enumeration order up to the given position, so each call is
        /// linear in the position; an index below zero or at least Count throws
        /// IndexOutOfRangeException.
        /// </summary>
        public KeyValuePair<string, IProperty> GetKeyAndPropertyAt(int index)
        {
            int i = 0;
            foreach (KeyValuePair<string, IProperty> kvp in properties)
            {
                if (i == index)
                {
                    return kvp;
                }
                i++;
            }
            throw new IndexOutOfRangeException("Properties index out of range");
        }


        /// <summary>
        /// Scans for the key linearly, and aDefault is returned only when the key is absent. A key
        /// holding another property kind makes the cast throw InvalidCastException rather than fall
        /// back to the default; the same holds for the other typed getters below.
        /// </summary>
        public Int64 getInt(string aKey, Int64 aDefault)
        {
            foreach (KeyValuePair<string, IProperty> kvp in properties)
            {
                if (kvp.Key == aKey)
                {
                    PropertyInt value = (PropertyInt)kvp.Value;
                    return value.Value;
                }
            }

            return aDefault;
        }


        public double getDouble(string aKey, double aDefault)
        {
            foreach (KeyValuePair<string, IProperty> kvp in properties)
            {
                if (kvp.Key == aKey)
                {
                    PropertyReal value = (PropertyReal)kvp.Value;
                    return value.Value;
                }
            }

            return aDefault;
        }


        public string getString(string aKey, string aDefault)
        {
            foreach (KeyValuePair<string, IProperty> kvp in properties)
            {
                if (kvp.Key == aKey)
                {
                    PropertyString value = (PropertyString)kvp.Value;
                    return value.Value;
                }
            }

            return aDefault;
        }

        /// <summary>
        /// Decodes the stored text with Constraint.decode on each call; returns null when the key
        /// is absent.
        /// </summary>
        public Constraint getConstraint(string aKey)
        {
            foreach (KeyValuePair<string, IProperty> kvp in properties)
            {
                if (kvp.Key == aKey)
                {
                    PropertyConstraint value = (PropertyConstraint)kvp.Value;
                    return value.ToConstraint();
                }
            }

            return null;
        }

        public bool getBoolean(string aKey, bool aDefault)
        {
            foreach (KeyValuePair<string, IProperty> kvp in properties)
            {
                if (kvp.Key == aKey)
                {
                    PropertyBool value = (PropertyBool)kvp.Value;
                    return value.Value;
                }
            }

            return aDefault;
        }


        /// <summary>
        /// Returns the nested instance itself, not a copy, so edits to it change this tree.
        /// </summary>
        public Properties getProperties(string aKey)
        {
            foreach (KeyValuePair<string, IProperty> kvp in properties)
            {
                if (kvp.Key == aKey)
                {
                    return (Properties)kvp.Value;
                }
            }

            return null;
        }


        /// <summary>
        /// Unlike get_referenced with a plain key, this returns null rather than throwing when the
        /// key is absent.
        /// </summary>
        public IProperty getProperty(string aKey)
        {
            foreach (KeyValuePair<string, IProperty> kvp in properties)
            {
                if (kvp.Key == aKey)
                {
                    return kvp.Value;
                }
            }

            return null;
        }


        /// <summary>
        /// Resolves a path without changing anything. A plain key uses the dictionary indexer,
        /// which throws KeyNotFoundException when the key is absent; a bracketed path needs its top
        /// key here and then each step to exist, else ArgumentException.
        /// </summary>
        public IProperty get_referenced(string aRef)
        {
            int refIndex = aRef.IndexOfAny("{[".ToCharArray());
            if (-1 == refIndex)
            {
                return properties[aRef];
            }

            string key = aRef.Substring(0, refIndex);

            if (hasProperty(key))
            {
                return internal_get_referenced(getProperty(key), aRef.Substring(refIndex));
            }

            throw new ArgumentException("property '" + key + "' not found");
        }


        /// <summary>
        /// Returns the live list held by the PropertyList, so adding to it changes this tree; null
        /// when the key is absent.
        /// </summary>
        public List<IProperty> getList (string aKey)
        {
            foreach (KeyValuePair<string, IProperty> kvp in properties)
            {
                if (kvp.Key == aKey)
                {
                    PropertyList value = (PropertyList)kvp.Value;
                    return value.Value;
                }
            }

            return null;
        }


        /// <summary>
        /// Folds p into this object: where both sides hold Properties under a key they are merged
        /// recursively, any other clash takes p's value, and new keys are added. Values from p are
        /// shared, not copied, so a nested Properties added from p is the same instance in both
        /// trees. Merging x holding a and y=1 with x holding b and y=2 leaves x holding a and b,
        /// and y=2.
        /// </summary>
        public void merge(Properties p)
        {
            foreach (KeyValuePair<string, IProperty> kvp in p.getDict())
            {
                if ( properties.ContainsKey(kvp.Key) )
                {
                    if ( (properties[kvp.Key] is Properties) && (kvp.Value is Properties) )
                    {
                        ((Properties)properties[kvp.Key]).merge((Properties)kvp.Value);
                    }
                    else
                    {
                        properties[kvp.Key] = kvp.Value;
                    }
                }
                else
                {
                    properties.Add(kvp.Key, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Linear scan giving the same answer as a ContainsKey lookup.
        /// </summary>
        public bool hasProperty(string aKey)
        {
            foreach (KeyValuePair<string, IProperty> kvp in properties)
            {
                if (kvp.Key == aKey)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Writes a five-byte header, then for each non-null entry the key as a PropertyString, one
        /// kind byte and the value's own encoding. The count is only known after the entries are
        /// written, so the header starts as placeholders and is patched by seeking back to
        /// oldPosition, after which the stream is returned to its end.
        /// </summary>
        public void encode(MemoryStream stream)
        {
            long oldPosition = stream.Position;

            // Placeholder for the four count bytes, followed by one byte that decode reads and
            // discards.
            stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(0)), 0, 4);
            stream.WriteByte(0);

            int size = 0;

            foreach (KeyValuePair<string, IProperty> kvp in properties)
            {
                // Null values are skipped and not counted, so they vanish after a round trip.
                if (null != kvp.Value)
                {
                    PropertyString ps = new PropertyString(kvp.Key);
                    ps.encode(stream);

                    // Only the first byte of the two-byte char is written; on a little-endian
                    // machine that is the kind value Property.decode_property reads back.
                    stream.Write(BitConverter.GetBytes((char)(byte)kvp.Value.kind()), 0, 1);
                    kvp.Value.encode(stream);

                    size++;
                }
            }

            long newPosition = stream.Position;
            stream.Seek(oldPosition, SeekOrigin.Begin);

            // The low 24 bits of the count go into bytes 0, 2 and 3, with byte 1 fixed at 0xff,
            // and decode reads the same three bytes. On a little-endian machine a count of 3 gives
            // 00 ff 00 03.
            stream.Write(BitConverter.GetBytes((size & 0xff0000) >> 16), 0, 1);
            stream.WriteByte(0xff);
            stream.Write(BitConverter.GetBytes((size & 0xff00) >> 8), 0, 1);
            stream.Write(BitConverter.GetBytes(size & 0xff), 0, 1);

            stream.Seek(newPosition, SeekOrigin.Begin);
        }


        /// <summary>
        /// Reads what encode writes: the count from header bytes 0, 2 and 3, one ignored byte, then
        /// that many key/value pairs, each value typed by its kind byte. Entries are added to
        /// whatever this object already holds, so a key already present or repeated in the stream
        /// makes Add throw ArgumentException. DeepClone and decode_property always decode into a
        /// fresh instance.
        /// </summary>
        public void decode(MemoryStream stream)
        {
            byte[] bytes = new byte[4];
            stream.Read(bytes, 0, 4);
            int size = bytes[0] << 16 | bytes[2] << 8 | bytes[3];

            stream.ReadByte();

            for (int i = 0; i < size; ++i)
            {
                PropertyString ps = new PropertyString();
                ps.decode(stream);

                IProperty p = Property.decode_property(stream);

                properties.Add(ps.ToString(), p);
            }
        }


        /// <summary>
        /// Produces "key=kind[value]" pairs joined by ';' with none after the last, the form the
        /// string constructor parses back; each value is written by Property.encode_string.
        /// </summary>
        public void encode(StringBuilder str)
        {
            int i = 0;
            foreach (KeyValuePair<string, IProperty> kvp in properties)
            {
                str.Append(kvp.Key);
                str.Append("=");

                Property.encode_string(str, kvp.Value);

                if (i < (properties.Count - 1))
                {
                    str.Append(";");
                }

                i++;
            }
        }


        public override string ToString()
        {
            return this.ToString(0);
        }


        /// <summary>
        /// Lists each entry as "key = value," on its own line between braces, with nested values
        /// using their own ToString.
        /// </summary>
        private string ToString(int indentationLevel)
        {
            string s = "{ " + Environment.NewLine;

            foreach (KeyValuePair<string, IProperty> kvp in properties)
            {
                s += kvp.Key;
                s += " = ";
                s += kvp.Value.ToString();
                s += ", " + Environment.NewLine;
            }
            s += Environment.NewLine + " }" + Environment.NewLine;

            return s;
        }

        private string Indent(int count)
        {
            return "".PadLeft(count);
        }


        /// <summary>
        /// Recursive step for remove_referenced, where p is the node reached so far and aRef the
        /// path left. It returns p only when the path is used up and null otherwise, so a container
        /// deletes a child only when that child was the last step. Deeper steps remove inside the
        /// child and leave the child in place.
        /// </summary>
        private IProperty internal_remove_referenced(IProperty p, string aRef)
        {
            if (aRef.Equals(String.Empty))
            {
                return p;
            }

            char refKind = aRef.ToCharArray()[0];

            switch (refKind)
            {
                case '[':
                    {
                        if (PropertyKind.List != p.kind())
                        {
                            throw new ArgumentException("internal_remove_referenced bad property reference '" + aRef + "' not a list");
                        }

                        int index = aRef.IndexOf(']');
                        if (-1 == index)
                        {
                            throw new ArgumentException("internal_remove_referenced malformed property reference '" + aRef + "'");
                        }

                        string numStr = aRef.Substring(1, index - 1);
                        // The index must be an unsigned number or UInt32.Parse throws; the bound
                        // check below then rejects indexes past the end.
                        UInt32 number = UInt32.Parse(numStr);

                        PropertyList pl = (PropertyList)p;

                        if ((UInt64)pl.Value.Count <= number)
                        {
                            throw new ArgumentException("internal_remove_referenced bad property reference '" + aRef + "' list index out of bounds (index=" + number + ", size=" + pl.Value.Count + ")");
                        }

                        // Moving the enumerator once plus number more times lands on the element
                        // at index number, which the bound check guarantees exists.
                        List<IProperty>.Enumerator e = pl.Value.GetEnumerator();
                        e.MoveNext();

                        while (number > 0)
                        {
                            e.MoveNext();
                            number--;
                        }

                        IProperty r = internal_remove_referenced(e.Current, aRef.Substring(index + 1));
                        // numStr is parsed again for the removal because number was counted down
                        // to zero by the walk above.
                        if (null != r)
                        {
                            // Removes the element at the given position.
                            pl.Value.RemoveAt((int)UInt32.Parse(numStr));
                        }
                        break;
                    }

                case '{':
                    {
                        if (PropertyKind.Properties != p.kind())
                        {
                            throw new ArgumentException("internal_remove_referenced bad property reference '" + aRef + "' not a properties");
                        }

                        int index = aRef.IndexOf('}');
                        if (-1 == index)
                        {
                            throw new ArgumentException("internal_remove_referenced malformed property reference '" + aRef + "'");
                        }

                        string key = aRef.Substring(1, index - 1);

                        Properties properties = (Properties)p;

                        if (!properties.hasProperty(key))
                        {
                            throw new ArgumentException("internal_remove_referenced bad property reference '" + aRef + "', key ('" + key + "') not found");
                        }

                        IProperty r = internal_remove_referenced(properties.getProperty(key), aRef.Substring(index + 1));
                        // Non-null means the key was the last step, so the whole entry is removed
                        // from this level.
                        if (null != r)
                        {
                            properties.remove(key);
                        }
                        break;
                    }
            }

            // Also reached when the path left starts with any other character, in which case
            // nothing is removed.
            return null;
        }


        /// <summary>
        /// Recursive step for get_referenced: it consumes one "[n]" or "{key}" segment, checks that
        /// p has the matching kind and that the index or key exists, and recurses on the child with
        /// the rest; an empty rest returns p itself. For "[1]{id}" on a list it takes element 1,
        /// then that element's "id" entry.
        /// </summary>
        private IProperty internal_get_referenced(IProperty p, string aRef)
        {
            if (aRef.Equals(String.Empty))
            {
                return p;
            }

            char refKind = aRef.ToCharArray()[0];

            switch (refKind)
            {
                case '[':
                    {
                        if (PropertyKind.List != p.kind())
                        {
                            throw new ArgumentException("bad property reference '" + aRef + "' not a list");
                        }

                        int index = aRef.IndexOf(']');
                        if (-1 == index)
                        {
                            throw new ArgumentException("malformed property reference '" + aRef + "'");
                        }

                        string numStr = aRef.Substring(1, index - 1);
                        UInt32 number = UInt32.Parse(numStr);

                        PropertyList pl = (PropertyList)p;

                        if ((UInt64)pl.Value.Count <= number)
                        {
                            throw new ArgumentException("bad property reference '" + aRef + "' list index out of bounds (index=" + number + ", size="+pl.Value.Count+")");
                        }

                        List<IProperty>.Enumerator e = pl.Value.GetEnumerator();
                        e.MoveNext();

                        while (number > 0)
                        {
                            e.MoveNext();
                            number--;
                        }
                        
                        return internal_get_referenced(e.Current, aRef.Substring(index + 1));
                    }

                case '{':
                    {
                        if (PropertyKind.Properties != p.kind())
                        {
                            throw new ArgumentException("bad property reference '" + aRef + "' not a properties");
                        }

                        int index = aRef.IndexOf('}');
                        if (-1 == index)
                        {
                            throw new ArgumentException("malformed property reference '" + aRef + "'");
                        }

                        string key = aRef.Substring(1, index - 1);

                        Properties properties = (Properties)p;

                        if (!properties.hasProperty(key))
                        {
                            throw new ArgumentException("bad property reference '" + aRef + "', key ('" + key + "') not found");
                        }

                        return internal_get_referenced(properties.getProperty(key), aRef.Substring(index + 1));
                    }

                // A rest beginning with any other character, such as the "x" left from "a{b}x",
                // yields null instead of an error.
                default:
                    return null;
            }
        }

        // Recursive
        private IProperty internal_set_referenced (IProperty value, IProperty p, string aRef)
        {
            // Recursive step for set_referenced; an empty path returns p unchanged. Each level
            // checks kind, bounds or key as the getter does, then either stores value in place
            // when this segment is the last or recurses and writes the returned child back into
            // its slot. Each bracket level returns its container, so the parent can write the
            // updated node back.
            if (aRef.Equals(String.Empty))
            {
                return p;
            }

            char refKind = aRef.ToCharArray()[0];

            switch (refKind)
            {
                case '[':
                    {
                        if (PropertyKind.List != p.kind())
                        {
                            throw new ArgumentException("bad property reference '" + aRef + "' not a list");
                        }

                        int index = aRef.IndexOf(']');
                        if (-1 == index)
                        {
                            throw new ArgumentException("malformed property reference '" + aRef + "'");
                        }

                        string numStr = aRef.Substring(1, index - 1);
                        UInt32 number = UInt32.Parse(numStr);

                        PropertyList pl = (PropertyList)p;

                        if ((UInt64)pl.Value.Count <= number)
                        {
                            throw new ArgumentException("bad property reference '" + aRef + "' list index out of bounds (index=" + number + ", size=" + pl.Value.Count + ")");
                        }

                        string tmpStr = aRef.Substring(index + 1);

                        // A last segment stores value directly; otherwise the existing element is
                        // updated through recursion and reassigned.
                        if (tmpStr.Equals(String.Empty))
                        {
                            pl.Value[(int)number] = value;
                        }
                        else
                        {
                            pl.Value[(int)number] = internal_set_referenced(value, pl.Value[(int)number], tmpStr);
                        }
                        return pl;
                    }

                case '{':
                    {
                        if (PropertyKind.Properties != p.kind())
                        {
                            throw new ArgumentException("bad property reference '" + aRef + "' not a properties");
                        }

                        int index = aRef.IndexOf('}');
                        if (-1 == index)
                        {
                            throw new ArgumentException("malformed property reference '" + aRef + "'");
                        }

                        string key = aRef.Substring(1, index - 1);

                        Properties properties = (Properties)p;

                        // Unlike set_create_referenced, a missing key is an error even on the last
                        // step.
                        if (!properties.hasProperty(key))
                        {
                            throw new ArgumentException("bad property reference '" + aRef + "', key ('" + key + "') not found");
                        }

                        string tmpStr = aRef.Substring(index + 1);

                        if (tmpStr.Equals(String.Empty))
                        {
                            properties.properties[key] = value;
                        }
                        else
                        {
                            properties.properties[key] = internal_set_referenced(value, properties.getProperty(key), tmpStr);
                        }
                        return properties;
                    }

                default:
                    return null;
            }
        }

        // Recursive
        private IProperty internal_set_create_referenced(IProperty value, IProperty p, string aRef)
        {
            // Recursive step for set_create_referenced. Callers only pass a non-empty rest, which
            // the indexing of its first character relies on. Missing keys and list slots are
            // created on the way, and a new container's type is chosen by whether the next segment
            // starts with '['.
            char refKind = aRef.ToCharArray()[0];

            switch (refKind)
            {
                case '[':
                    {
                        if (PropertyKind.List != p.kind())
                        {
                            throw new ArgumentException("bad property reference '" + aRef + "' not a list");
                        }

                        int index = aRef.IndexOf(']');
                        if (-1 == index)
                        {
                            throw new ArgumentException("malformed property reference '" + aRef + "'");
                        }

                        string numStr = aRef.Substring(1, index - 1);
                        int number = int.Parse(numStr);

                        PropertyList pl = (PropertyList)p;

                        // add enough pad
                        int d = (number - pl.Value.Count);
                        // Pads with PropertySpecial placeholders until index number exists: with 2
                        // elements and index 4, d is 2 and three placeholders are added, giving 5
                        // elements; an index already in range adds none.
                        for (int i = 0; i < d + 1; i++)
                        {
                            pl.Value.Add(new PropertySpecial());
                        }

                        string tmpStr = aRef.Substring(index + 1);

                        if (tmpStr.Equals(String.Empty))
                        {
                            pl.Value[number] = value;
                        }
                        else
                        {
                            IProperty t = null;
                            // A placeholder slot, as judged by PropertySpecial.IsNull, is replaced
                            // by a fresh list or Properties before recursing; any other element is
                            // reused, and a kind mismatch there throws in the next step.
                            if (PropertySpecial.IsNull(pl.Value[number]))
                            {
                                if (tmpStr.StartsWith("["))
                                {
                                    t = new PropertyList();
                                }
                                else
                                {
                                    t = new Properties();
                                }
                                pl.Value[number] = internal_set_create_referenced(value, t, tmpStr);
                            }
                            else
                            {
                                t = pl.Value[number];
                                pl.Value[number] = internal_set_create_referenced(value, t, tmpStr);
                            }
                        }

                        return pl;
                    }

                case '{':
                    {
                        if (PropertyKind.Properties != p.kind())
                        {
                            throw new ArgumentException("bad property reference '" + aRef + "' not a properties");
                        }

                        int index = aRef.IndexOf('}');
                        if (-1 == index)
                        {
                            throw new ArgumentException("malformed property reference '" + aRef + "'");
                        }

                        string key = aRef.Substring(1, index - 1);

                        Properties properties = (Properties)p;

                        // The key is the last segment, so value is stored whether or not the key
                        // already exists.
                        if (index + 1 >= aRef.Length)
                        {
                            properties.properties[key] = value;
                        }
                        else
                        {
                            string tmpStr = aRef.Substring((index + 1));

                            if (!properties.hasProperty(key))
                            {
                                IProperty t = null;
                                if (tmpStr.StartsWith("["))
                                {
                                    t = new PropertyList();
                                }
                                else
                                {
                                    t = new Properties();
                                }
                                properties.properties[key] = internal_set_create_referenced(value, t, tmpStr);
                            }
                            else
                            {
                                properties.properties[key] = internal_set_create_referenced(value, properties.getProperty(key), tmpStr);
                            }

                        }
                        return properties;
                    }

                default:
                    return null;
            }
        }


        public Properties DeepClone()
        {
            // The property tree's own binary encoding gives an independent copy.
            MemoryStream stream = new MemoryStream();
            // Round-tripping through encode drops entries whose value is null, so the clone can
            // hold fewer keys than this object.
            encode(stream);
            stream.Position = 0;
            Properties clone = new Properties();
            clone.decode(stream);
            return clone;
        }
    }
}
