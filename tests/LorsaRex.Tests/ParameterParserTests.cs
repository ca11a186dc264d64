/*
 * Checks ParameterParser's static state after one Parse call.
 */
using System.Collections.Generic;
using Xunit;

namespace LorsaRex.Tests
{
    public class ParameterParserTests
    {
        [Fact]
        public void ParseKeepsOptionsValuesAndAliases()
        {
            // AliasDic is static and must be set before Parse so that "p" maps to "port".
            ParameterParser.AliasDic = new Dictionary<string, string> { { "p", "port" } };

            // "-verbose" is followed by another option, so it becomes a flag without a value. The
            // second "-count" overrides the first. "fast" cannot be read as an int, so
            // GetParam<int> yields 0.
            ParameterParser.Parse(new[] { "stray", "-p", "COM3", "extra", "-verbose", "-count", "5", "-count", "7", "-baud", "fast" });

            Assert.Equal("COM3", ParameterParser.GetParam<string>("port"));
            Assert.Equal("COM3", ParameterParser.GetParam<string>("p"));
            Assert.True(ParameterParser.FlagEnabled("verbose"));
            Assert.Null(ParameterParser.GetParam<string>("verbose"));
            Assert.Equal(7, ParameterParser.GetParam<int>("count"));
            Assert.Equal(0, ParameterParser.GetParam<int>("baud"));
            Assert.False(ParameterParser.FlagEnabled("missing"));
        }
    }
}
