/*
 * Compares two copies of TelriNia.Xrm.Common.Utility, one from the CompleteSurvey assembly and one
 * from the SettingQuestionAnswer assembly, reached through extern aliases because they share a
 * namespace and type name. Their GetParm methods read the value after a name with different
 * delimiter rules. Each returns the index of the name, or -1 with the default when the name is
 * absent, and can optionally cut the item out of the text.
 */
extern alias CompleteSurvey;
extern alias SettingQuestionAnswer;

using Xunit;

namespace TelriNia.Xrm.PowerPack.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// The character after the name is taken as the delimiter and the value runs to its next
        /// occurrence; { nests until the matching }, and with no delimiter the value runs to } or
        /// to the end.
        /// </summary>
        [Theory]
        [InlineData("name=value=rest", "value")]
        [InlineData("name:value:rest", "value")]
        [InlineData("name]value]rest", "value")]
        [InlineData("name'value'rest", "value")]
        [InlineData("name\"value\"rest", "value")]
        [InlineData("name{va{l}ue}rest", "va{l}ue")]
        [InlineData("namevalue}rest", "value")]
        [InlineData("namevalue", "value")]
        public void CompleteSurveyGetParmReadsEachDelimiter(string text, string expected)
        {
            string value;
            int position = CompleteSurvey::TelriNia.Xrm.Common.Utility.GetParm(ref text, "name", out value);

            Assert.Equal(0, position);
            Assert.Equal(expected, value);
        }

        [Fact]
        public void CompleteSurveyGetParmRemovesTheItemOrGivesTheDefault()
        {
            string text = "a=1= name=value= b=2=";
            string value;

            // "name" starts at index 5 ("a=1= " is five characters); passing true removes
            // "name=value=" and leaves two spaces between the other items.
            Assert.Equal(5, CompleteSurvey::TelriNia.Xrm.Common.Utility.GetParm(ref text, "name", "none", true, out value));
            Assert.Equal("value", value);
            Assert.Equal("a=1=  b=2=", text);

            // In this overload the default comes before the name, so "missing" is the name
            // searched for and "none" is returned.
            Assert.Equal(-1, CompleteSurvey::TelriNia.Xrm.Common.Utility.GetParm(ref text, "none", "missing", out value));
            Assert.Equal("none", value);
        }

        /// <summary>
        /// A space or newline after the name ends the value at the line end; quotes and brackets
        /// close on their match, with brackets nesting, while "=" is not a delimiter and stays in
        /// the value.
        /// </summary>
        [Theory]
        [InlineData("--item all the value\r\nrest", "all the value")]
        [InlineData("--item\nvalue\nrest", "value")]
        [InlineData("--item\"all the value\"rest", "all the value")]
        [InlineData("--item'all the value'rest", "all the value")]
        [InlineData("--item[all [the] value]rest", "all [the] value")]
        [InlineData("--item=all the value\r\nrest", "=all the value")]
        [InlineData("--item=all the value", "=all the value")]
        public void SettingQuestionAnswerGetParmReadsEachDelimiter(string text, string expected)
        {
            string value;
            int position = SettingQuestionAnswer::TelriNia.Xrm.Common.Utility.GetParm(ref text, "--item", out value);

            Assert.Equal(0, position);
            Assert.Equal(expected, value);
        }

        [Fact]
        public void SettingQuestionAnswerGetParmRemovesTheItemOrGivesTheDefault()
        {
            string text = "--a 1 --item 'value' --b 2";
            string value;

            // "--a 1 " is six characters, so "--item " is found at 6; the quoted value is returned
            // without its quotes, and the item is cut out with its quotes.
            Assert.Equal(6, SettingQuestionAnswer::TelriNia.Xrm.Common.Utility.GetParm(ref text, "--item ", "none", true, out value));
            Assert.Equal("value", value);
            Assert.Equal("--a 1  --b 2", text);

            Assert.Equal(-1, SettingQuestionAnswer::TelriNia.Xrm.Common.Utility.GetParm(ref text, "none", "--missing", out value));
            Assert.Equal("none", value);
        }
    }
}
