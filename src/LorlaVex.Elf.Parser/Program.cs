/*
 * Parses the process command line into Options, using case-insensitive dash switches, then reads
 * the ELF file and saves the result as XML. If there is no usable -i path, it prints usage and
 * sets exit code 1.
 */
using LorlaVex;
using LorlaVex.Elf;
using LorlaVex.Elf.DataModel;
using System;
using System.IO;

namespace LorlaVex.Elf.Parser {
	class Program {
		static void Main(string[] args) {
			// Environment.CommandLine includes the executable path, which Parse strips first.
			CommandLineParser p = new CommandLineParser(Environment.CommandLine);
			p.CaseInsensitive = true;
			p.SwitchTokens = new char[] { '-' };

			p.AddSwitch("i", SourceElfSwitch);
			p.AddSwitch("o", (@switch, value) => { Options.OutputPath = value; });
			p.AddSwitch("help", (string @switch, string value) => { ShowUsage(); });
			p.AddSwitch("incl_sect_bin", (string @switch, string value) => { Options.IncludeSectionBinary = true; });

			p.Parse();

			if (String.IsNullOrEmpty(Options.SourcePath)) {
				ShowUsage();
				Console.Error.WriteLine("\nPlease provide the path to an ELF file.\n");
				Environment.ExitCode = 1;
				return;
			}

			ElfReader reader = new ElfReader();
			reader.IncludeSectionBinary = Options.IncludeSectionBinary;
			Document document = reader.Parse(Options.SourcePath);
			document.Save(Options.OutputPath);
		}


		private static void SourceElfSwitch(string @switch, string value) {
			// If the file does not exist, SourcePath stays empty, and Main treats that as if no -i
			// was given.
			if (!File.Exists(value)) {
				Console.Error.WriteLine("{0} does not exist", value);
				return;
			}

			Options.SourcePath = value;

			// Handlers run in command-line order, so a later -o overwrites this default.
			if (String.IsNullOrEmpty(Options.OutputPath)) {
				Options.OutputPath = value + ".xml";
			}
		}

		static void ShowUsage() {
			Console.Write(Options.Help);
		}
	}
}
