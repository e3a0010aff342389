/*
 * Stores parsed option values in static fields that Program's switch handlers write and Main
 * reads, and builds the usage text. Each time Help is read, it looks up the running assembly's
 * file name and file version and inserts them into the template as {0} and {1}.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace LorlaVex.Elf.Parser {
	static class Options {
		public static string SourcePath;
		public static string OutputPath;
		public static bool IncludeSectionBinary = false;

		public static string Help {
			get {
				Assembly asm = Assembly.GetExecutingAssembly();
				FileVersionInfo info = FileVersionInfo.GetVersionInfo(asm.Location);
				string exe = Path.GetFileName(info.FileName);

				return String.Format(@"{0} - LorlaVex ELF Parser
    Version: {1}

usage:
{0} -i <elffile> [-o <xmlfile>] [-incl_sect_bin] [-help]

where:
-i <elffile>   The path to the ELF file to be parsed
-o <xmlfile>   The path to the XML file to be generated (defaults to
                 <elffile>.xml)
-help          Displays this help message
-incl_sect_bin Flag to enable output of binary data in <xmlfile> (defaults
                to not including binary data)
", exe, info.FileVersion);
			}
		}
	}
}
