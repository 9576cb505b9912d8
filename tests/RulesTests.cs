/*
 * Unit tests check three engine helpers: splitting a command on a separator with backslash
 * escapes, building a parameter token, and keeping an SGML parse error's entity context through
 * serialization.
 */
using System.Linq;
using System.Runtime.Serialization;
using Branonor.RemoteLaunch.Engines.Selenium1;
using Xunit;

namespace Tests
{
    public class RulesTests
    {
        [Theory]
        [InlineData(@"type|id=q|a\|b", new[] { "type", "id=q", "a|b" })]
        [InlineData(@"type|a\|b\|c", new[] { "type", "a|b|c" })]
        [InlineData("open|/home|", new[] { "open", "/home", "" })]
        [InlineData(@"open|/home\", new[] { "open", "/home" })]
        public void SplitHonoursTheEscapeCharacter(string input, string[] expected)
        {
            Assert.Equal(expected, SeleniumEngine.Split(input, '|', '\\').ToArray());
        }

        [Fact]
        public void ParameterTokenIsDollarBraced()
        {
            Assert.Equal("${user}", SeleniumEngine.CreateParameterToken("user"));
        }

        /// <summary>
        /// Gives the test a way to call the deserializing constructor that takes SerializationInfo.
        /// </summary>
        private class Deserialized : SgmlParseException
        {
            public Deserialized(SerializationInfo info) : base(info, new StreamingContext()) { }
        }

        [Fact]
        public void SgmlParseExceptionKeepsItsEntityContextThroughSerialization()
        {
            Entity entity = new Entity("HTML", new System.IO.StringReader("<a\nb"));
            while (entity.ReadChar() != Entity.EOF) { }
            SerializationInfo info = new SerializationInfo(typeof(SgmlParseException), new FormatterConverter());
            new SgmlParseException("cut off", entity).GetObjectData(info, new StreamingContext());

            Assert.Equal(entity.Context(), new Deserialized(info).EntityContext);
            Assert.Contains("line 2", entity.Context());
        }
    }
}
