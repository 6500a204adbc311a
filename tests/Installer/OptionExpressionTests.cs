// Option expressions of the installer (005_OpenTapInstaller): an Install entry's Option text, parsed
// by OptionParser and matched against the selected names, as the Install page picks its entries.
using System;
using System.Collections.Generic;
using OpenTap.Installer;
using Xunit;

namespace Tests.Installer
{
    public class OptionExpressionTests
    {
        private static bool Matches(string expression, string selected)
        {
            return OptionParser.ParseString(expression).Matches(new HashSet<string>(selected.Split(',')));
        }

        [Fact]
        public void Expression_SelectsAnEntryByOptionOrEmbeddedData()
        {
            Assert.True(Matches("Examples | $(license)", "Examples"));
            // Embedded data named license is selected as "$(license)".
            Assert.True(Matches("Examples | $(license)", "$(license)"));
            Assert.False(Matches("Examples | $(license)", "license,Other"));
        }

        [Theory]
        // "&" binds tighter than "|"; parentheses group.
        [InlineData("a | b & c", "b", false)]
        [InlineData("a | b & c", "a", true)]
        [InlineData("(a | b) & c", "a", false)]
        [InlineData("(a | b) & c", "a,c", true)]
        // The words and, or and not, in any case, are operators.
        [InlineData("a AND b Or c", "c", true)]
        [InlineData("not a", "b", true)]
        // "!" negates the whole expression after it: not (a and b).
        [InlineData("!a & b", "a", true)]
        [InlineData("!a & b", "a,b", false)]
        // Quoted names keep spaces and operators; names compare with their case.
        [InlineData("\"x & y\"", "x & y", true)]
        [InlineData("\"x & y\"", "x,y", false)]
        [InlineData("Opt_1-x", "opt_1-x", false)]
        [InlineData("$(key)", "key", false)]
        public void Expression_Rules(string expression, string selected, bool expected)
        {
            Assert.Equal(expected, Matches(expression, selected));
        }

        [Theory]
        [InlineData("", "Failed to get license.")]
        [InlineData("a &", "Failed to get license.")]
        [InlineData("a b", "Invalid option string. Unexpected token: Identifier")]
        [InlineData("a )", "Invalid option string. Unexpected token: )")]
        [InlineData("a # b", "Error while parsing option string at position 2.")]
        [InlineData("a | \"b", "Error while parsing option string at position 6.")]
        [InlineData("$(a", "Failed to get license.")]
        [InlineData("$(a b)", "Failed to get license.")]
        public void Expression_ParseErrors(string expression, string message)
        {
            Assert.Equal(message, Assert.Throws<Exception>(() => OptionParser.ParseString(expression)).Message);
        }
    }
}
