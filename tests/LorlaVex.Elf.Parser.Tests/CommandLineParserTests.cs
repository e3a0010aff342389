/*
 * Checks CommandLineParser. With CaseInsensitive on, -L reaches the "l" handler as a list split on
 * commas with the spaces trimmed, and quoted spaces survive. The unknown -z is collected together
 * with its value, and an unclosed quote makes Parse throw.
 */
using System;
using Xunit;

namespace LorlaVex.Tests {
	public class CommandLineParserTests {
		[Fact]
		public void SplitsListsIgnoresCaseKeepsQuotedSpacesAndCollectsUnknownSwitches() {
			string[] list = null;
			string quoted = null;
			CommandLineParser p = new CommandLineParser("prog.exe -L a, b,c -Q \"x  y\" -z 1");
			p.CaseInsensitive = true;
			p.AddSwitch("l", (string @switch, string[] values) => { list = values; });
			p.AddSwitch("q", (string @switch, string value) => { quoted = value; });
			p.Parse();

			Assert.Equal(new[] { "a", "b", "c" }, list);
			Assert.Equal("x  y", quoted);
			Assert.Equal(new[] { "-z 1" }, p.UnrecognizedSwitches);
		}

		[Fact]
		public void UnbalancedQuoteThrows() {
			CommandLineParser p = new CommandLineParser("prog.exe -q \"x");
			p.AddSwitch("q", (string @switch, string value) => { });
			Assert.Throws<InvalidOperationException>(() => p.Parse());
		}
	}
}
