/*
 * Checks ParseHTML by feeding it one line of markup and calling Parse until Eof. A tag is
 * collected each time Parse returns 0.
 */
using Xunit;
using WebUtil;

namespace WebUtil.Tests
{
    public class ParseHTMLTests
    {
        [Fact]
        public void ReadsEachTagsAttributesAndStepsOverTextAndComments()
        {
            ParseHTML parse = new ParseHTML();
            parse.Source = "a<A HREF=\"x.htm\" Title='t' id=u disabled>b<!-- <a href=\"c.htm\"> --></a><br/>";
            string read = "";
            var tags = new System.Collections.Generic.List<AttributeList>();
            while (!parse.Eof())
            {
                char c = parse.Parse();
                // Only letters are kept, so the result shows which text characters reach the
                // caller.
                if (c == 0) tags.Add(parse.GetTag());
                else if (char.IsLetter(c)) read += c;
            }

            Assert.Equal("ab", read);
            // The anchor inside the comment produces no tag, which leaves the opening A, the
            // closing a and br.
            Assert.Equal(3, tags.Count);
            AttributeList a = tags[0];
            Assert.Equal("A", a.Name);
            Assert.Equal(4, a.Count);
            // Attribute lookup ignores case, while Name keeps the case as written. Delim holds the
            // quote character, or '\0' when the value is unquoted, and an attribute with no value
            // gives an empty string.
            Assert.Equal("x.htm", a["href"].Value);
            Assert.Equal('"', a["href"].Delim);
            Assert.Equal("t", a["title"].Value);
            Assert.Equal('\'', a["TITLE"].Delim);
            Assert.Equal("u", a["id"].Value);
            Assert.Equal('\0', a["id"].Delim);
            Assert.Equal("", a["disabled"].Value);
            // A closing tag's name keeps its slash, and the trailing slash of br/ marks the tag as
            // empty.
            Assert.Equal("/a", tags[1].Name);
            Assert.Equal("br", tags[2].Name);
            Assert.True(tags[2].IsEmpty());
        }
    }
}
