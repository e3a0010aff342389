/*
 * Runs the built parser DLL under dotnet as a child process and checks its exit code, its output
 * text and the XML it writes. By default the XML goes to the ELF path plus .xml, or to the -o path
 * instead when given. Section bytes appear only under -incl_sect_bin, and the program exits with
 * code 1 and a message for help, a missing path or a missing file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace LorlaVex.Elf.Tests {
	public class ProgramTests {
		private static int Run(out string output, params string[] args) {
			ProcessStartInfo start = new ProcessStartInfo("dotnet");
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "LorlaVex.Elf.Parser.dll"));
			foreach (string arg in args) {
				start.ArgumentList.Add(arg);
			}
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using (Process process = Process.Start(start)) {
				// Output joins stdout then stderr, so a message is found whichever stream carries
				// it.
				output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		[Fact]
		public void InputWritesXmlBesideTheElfFile() {
			string elf = ElfReaderTests.WriteElf(true, false);
			Assert.Equal(0, Run(out string output, "-i", elf));
			XDocument xml = XDocument.Load(elf + ".xml");
			Assert.Equal("2", xml.Root.Element("Header").Element("Class").Value);
			Assert.Equal(new[] { "", ".text", ".bss", ".shstrtab" }, xml.Descendants("Name").Select(e => e.Value));
			// Data stays null without -incl_sect_bin, and XmlSerializer writes no element for a
			// null field.
			Assert.Empty(xml.Descendants("Data"));
		}

		[Fact]
		public void OutputSwitchWritesWhereItSays() {
			string elf = ElfReaderTests.WriteElf(true, false);
			string xml = Path.Combine(Path.GetDirectoryName(elf), "chosen name.xml");
			Assert.Equal(0, Run(out string output, "-o", xml, "-i", elf));
			Assert.True(File.Exists(xml));
			Assert.False(File.Exists(elf + ".xml"));
		}

		[Fact]
		public void IncludeSectionBinaryAddsTheBytes() {
			string elf = ElfReaderTests.WriteElf(true, false);
			Assert.Equal(0, Run(out string output, "-i", elf, "-incl_sect_bin"));
			XElement text = XDocument.Load(elf + ".xml").Descendants("Section").ElementAt(1);
			// XmlSerializer writes byte arrays as base64, so the .text bytes appear encoded.
			Assert.Equal("QUJDRA==", text.Element("Data").Value);
		}

		[Theory]
		[InlineData("usage:", "-help")]
		[InlineData("Please provide the path to an ELF file.")]
		[InlineData("missing.elf does not exist", "-i", "missing.elf")]
		public void WithoutAnElfFileExitsWithTheMessage(string expected, params string[] args) {
			Assert.Equal(1, Run(out string output, args));
			Assert.Contains(expected, output);
		}
	}
}
