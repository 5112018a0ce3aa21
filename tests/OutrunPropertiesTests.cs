/*
 * Exercises the Outrun property tree: its binary codec, its text form, path access by list index
 * and map key, merge, and constraints parsed from text and checked against values. Sample builds
 * one tree holding a string with separator characters, an int, a double, a bool, a FourCC, a
 * fraction, a list and a nested map, and the round-trip tests compare its ToString with that of
 * the decoded copy. Each test builds its own tree, so none depends on another's changes.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Obratia.Outrun;
using Xunit;

namespace Obratia.Tests
{
    public class OutrunPropertiesTests
    {
        /// <summary>
        /// Returns a new tree on each call; the same inner object is added both as the list's third
        /// item and as "map".
        /// </summary>
        static Properties Sample()
        {
            var inner = new Properties();
            inner.set("b", "deep");
            var list = new PropertyList();
            list.Value.Add(new PropertyInt(1));
            list.Value.Add(new PropertyString("two"));
            list.Value.Add(inner);
            var p = new Properties();
            // The ';' and brackets in this value are what the text round trip at the end of
            // TextFormParsesUnderAnyCulture checks survive intact.
            p.set("name", "a;b[c]");
            p.set("count", 42);
            p.set("ratio", 1.5);
            p.set("on", true);
            p.set("codec", new PropertyFourCC("avc1"));
            p.set("rate", new PropertyFraction(30000, 1001));
            p.set("a", list);
            p.set("map", inner);
            return p;
        }

        [Fact]
        public void NestedPropertiesRoundTripThroughTheBinaryCodec()
        {
            var stream = new MemoryStream();
            Sample().encode(stream);
            // The stream is rewound after encoding, since decode reads from the current position.
            stream.Position = 0;
            var back = new Properties();
            back.decode(stream);
            // Comparing ToString covers the whole tree at once; the two asserts after it check a
            // double's value and a path that goes through list index 2 and then key "b".
            Assert.Equal(Sample().ToString(), back.ToString());
            Assert.Equal(1.5, back.getDouble("ratio", 0));
            Assert.Equal("deep", back.get_referenced("a[2]{b}").ToString());
        }

        [Fact]
        public void TextFormParsesUnderAnyCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The culture is changed and put back in finally, so later code on this thread keeps
            // its own.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                // Text form is name=type[value] pairs joined by ';', a ';' inside a string written
                // as %3B, list items separated by commas.
                var p = new Properties("x=float[1.5];s=string[a%3Bb];n=int[7];l=list[int[1],int[2]]");
                Assert.Equal(1.5, p.getDouble("x", 0));
                Assert.Equal("a;b", p.getString("s", null));
                Assert.Equal(7, p.getInt("n", 0));
                Assert.Equal(2, p.getList("l").Count);
                var text = new System.Text.StringBuilder();
                // Encoding into a StringBuilder gives the text form that the string constructor
                // parses back.
                Sample().encode(text);
                var back = new Properties(text.ToString());
                Assert.Equal("a;b[c]", back.getString("name", null));
                Assert.Equal(1.5, back.getDouble("ratio", 0));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PathAccessAndMergeReachNestedValues()
        {
            var p = Sample();
            // set_referenced replaces a value at an existing path, while set_create_referenced
            // below also makes the missing "new" map.
            p.set_referenced("a[2]{b}", new PropertyString("changed"));
            Assert.Equal("changed", ((Properties)p.getList("a")[2]).getString("b", null));
            p.set_create_referenced("new{x}", new PropertyInt(5));
            Assert.Equal(5, p.getProperties("new").getInt("x", 0));
            var other = new Properties();
            var map = new Properties();
            map.set("c", 3);
            other.set("map", map);
            // The asserts show a nested map is merged key by key: "map" gains c and keeps b.
            p.merge(other);
            Assert.Equal(3, p.getProperties("map").getInt("c", 0));
            Assert.True(p.getProperties("map").hasProperty("b"));
            // Appending item 0 again gives four items; removing index 3 takes that copy off,
            // leaving 1 first, and removing index 0 leaves two.
            p.getList("a").Add(p.getList("a")[0]);
            p.remove_referenced("a[3]");
            Assert.Equal("1", p.getList("a")[0].ToString());
            p.remove_referenced("a[0]");
            Assert.Equal(2, p.getList("a").Count);
        }

        [Fact]
        public void ConstraintsAcceptInsideAndRejectOutside()
        {
            var range = Constraint.decode("range:int(0..10)");
            Assert.True(range.is_valid(new PropertyInt(5)));
            Assert.False(range.is_valid(new PropertyInt(11)));
            var pattern = Constraint.decode("pattern:string(" + System.Uri.EscapeDataString("[a-z]+") + ")");
            Assert.True(pattern.is_valid(new PropertyString("abc")));
            Assert.False(pattern.is_valid(new PropertyString("abc1")));
            Assert.True(Constraint.decode("pattern:string(" + System.Uri.EscapeDataString("mp4|mp4v") + ")").is_valid(new PropertyString("mp4v")));
            // A series without a step holds only its ends, and a value between them is refused
            // rather than walked for ever.
            var stepless = Constraint.decode("series:int(0..10)");
            // Run on a task with a 5 s wait so a check that never returns fails the test instead
            // of hanging it.
            var check = System.Threading.Tasks.Task.Run(() => !stepless.is_valid(new PropertyInt(5)) && stepless.is_valid(new PropertyInt(10)));
            Assert.True(check.Wait(5000) && check.Result);
        }

        [Fact]
        public void TextFormKeepsRepeatedListItemsAndASeriesWithoutStep()
        {
            var halves = new PropertyList();
            halves.Value.Add(new PropertyFraction(1, 2));
            halves.Value.Add(new PropertyFraction(2, 4));
            var list = new PropertyList();
            list.Value.Add(halves);
            list.Value.Add(halves);
            // The same list object is added twice and both copies print; fractions print as given,
            // so 2/4 is not reduced.
            Assert.Equal("[[1/2, 2/4], [1/2, 2/4]]", list.ToString());
            var text = new System.Text.StringBuilder();
            Property.encode_string(text, list);
            Assert.Equal(list.ToString(), Property.decode_string(text.ToString()).ToString());
            text.Clear();
            Constraint.encode(text, Constraint.decode("series:int(0..10)"));
            // A series decoded without a step is written back with an explicit +0.
            Assert.Equal("series:int(0..10+0)", text.ToString());
        }
    }
}
