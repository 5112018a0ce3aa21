/*
 * Represents a signed 64-bit fraction as a separate numerator and denominator, in the text form
 * "num/den" and in a 16-byte big-endian binary form. Comparisons cross-multiply instead of
 * dividing. Addition puts both sides over a common denominator. Values are never reduced, so 1/2
 * and 2/4 compare equal but print differently.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.IO;

namespace Obratia.Outrun
{
    [Serializable]
    public class PropertyFraction : IProperty
    {
        public PropertyFraction()
        {
            num = 0;
            den = 1;
        }

        /// <summary>
        /// The string is split at its first '/', so "3/4" gives 3 and 4; a string with no '/' makes
        /// Substring throw.
        /// </summary>
        public PropertyFraction(string str)
        {
            int n = str.IndexOf("/");
            num = Int64.Parse(str.Substring(0, n));
            den = Int64.Parse(str.Substring(n + 1));
        }

        public PropertyFraction(Int64 aNum, Int64 aDen)
        {
            num = aNum;
            den = aDen;
        }

        public PropertyKind kind()
        {
            return PropertyKind.Fraction;
        }

        /// <summary>
        /// Writes the numerator, then the denominator, as 8 big-endian bytes each; decode reads
        /// them back in that same order.
        /// </summary>
        public void encode(MemoryStream stream)
        {
            stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(num)), 0, 8);
            stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(den)), 0, 8);
        }

        public void decode(MemoryStream stream)
        {
            byte[] data = new byte[8];

            stream.Read(data, 0, 8);
            num = IPAddress.NetworkToHostOrder(BitConverter.ToInt64(data, 0));
            stream.Read(data, 0, 8);
            den = IPAddress.NetworkToHostOrder(BitConverter.ToInt64(data, 0));
        }

        public void encode(StringBuilder str)
        {
            str.Append(this.ToString());
        }

        public override String ToString()
        {
            return num + "/" + den;
        }

        public Int64 Numerator
        {
            get
            {
                return num;
            }
        }

        public Int64 Denominator
        {
            get
            {
                return den;
            }
        }

        public double AsDouble
        {
            get
            {
                return (double)num / (double)den;
            }
        }

        /// <summary>
        /// C# % keeps the dividend's sign, so 7/2 gives 1 and -7/2 gives -1.
        /// </summary>
        public Int64 Modulus
        {
            get
            {
                return num % den;
            }
        }

        override public Int32 GetHashCode()
        {
            // not ideal but fractions doesn't need to be used as hashmap keys
            return base.GetHashCode();
        }

        /// <summary>
        /// Cross-multiplying makes 1/2 equal 2/4, since 1*4 == 2*2.
        /// </summary>
        override public bool Equals(Object obj)
        {
            PropertyFraction target = obj as PropertyFraction;
            if (target == null)
                return false;
            return Numerator * target.Denominator == Denominator * target.Numerator;
        }

        /// <summary>
        /// The reference check comes first, so two nulls compare equal and a single null is handled
        /// before any member is read.
        /// </summary>
        static public bool operator ==(PropertyFraction a, PropertyFraction b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.Numerator * b.Denominator == a.Denominator * b.Numerator;
        }

        static public bool operator !=(PropertyFraction a, PropertyFraction b)
        {
            return !(a == b);
        }

        /// <summary>
        /// The ordering holds only when both denominators are positive: 1/2 &lt; 2/3 because 1*3
        /// &lt; 2*2.
        /// </summary>
        static public bool operator <(PropertyFraction a, PropertyFraction b)
        {
            return a.Numerator * b.Denominator < a.Denominator * b.Numerator;
        }

        static public bool operator >(PropertyFraction a, PropertyFraction b)
        {
            return (b < a);
        }

        static public bool operator <=(PropertyFraction a, PropertyFraction b)
        {
            return !(b < a);
        }

        static public bool operator >=(PropertyFraction a, PropertyFraction b)
        {
            return !(a < b);
        }

        /// <summary>
        /// The copy c absorbs the in-place division of its denominator, leaving a unchanged. For
        /// 1/4 + 1/6, g=2, na=1*3+1*2=5, c.den becomes 2, nd=2*6=12, giving 5/12.
        /// </summary>
        static public PropertyFraction operator +(PropertyFraction a, PropertyFraction b)
        {
            PropertyFraction c = new PropertyFraction(a.Numerator, a.Denominator);
            Int64 g = gcd(c.den, b.den);
            Int64 na = c.num * (b.den / g) + b.num * (c.den /= g);
            Int64 nd = c.den * b.den;
            return new PropertyFraction(na, nd);
        }

        /// <summary>
        /// Euclid's algorithm, for example gcd(4,6): the pairs go (6,4), (4,2), (2,0) and it
        /// returns 2; a zero second argument throws on the first %.
        /// </summary>
        static public Int64 gcd(Int64 num, Int64 den)
        {
            for (; ; )
            {
                Int64 na = num % den; num = den; Int64 nb = na; den = nb;
                if (nb <= 0) break;
            }
            return num;
        }

        private Int64 num;
        private Int64 den = 1;
    }
}
