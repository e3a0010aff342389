/*
 * Builds a small ELF image byte by byte for either class and byte order, writes it to a temporary
 * file and checks that ElfReader gives back each header field, section name and the .text bytes.
 * ProgramTests also uses WriteElf. A separate test feeds in a shell script and expects the magic
 * check to fail.
 */
using LorlaVex.Elf.DataModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace LorlaVex.Elf.Tests {
	public class ElfReaderTests {
		// A small image: one LOAD program header; sections null, .text ("ABCD"), .bss (NOBITS) and .shstrtab.
		private static byte[] BuildElf(bool is64, bool bigEndian) {
			List<byte> bytes = new List<byte>();
			// Writes the low size bytes of value, most significant first when big-endian:
			// Put(0x1234, 2) gives 12 34, and otherwise 34 12.
			void Put(ulong value, int size) {
				for (int i = 0; i < size; i++) {
					bytes.Add((byte)(value >> (8 * (bigEndian ? size - 1 - i : i))));
				}
			}
			void PutAddress(ulong value) { Put(value, is64 ? 8 : 4); }
			// Writes one section header entry, 64 bytes when 64-bit and 40 otherwise, with link
			// and info 0, alignment 1 and entry size 0.
			void PutSection(uint name, uint type, ulong flags, ulong address, ulong offset, ulong size) {
				Put(name, 4); Put(type, 4); PutAddress(flags); PutAddress(address); PutAddress(offset); PutAddress(size);
				Put(0, 4); Put(0, 4); PutAddress(1); PutAddress(0);
			}

			int headerSize = is64 ? 64 : 52;
			int programHeaderSize = is64 ? 56 : 32;
			// .text follows the program header directly: 64+56 = 120 or 52+32 = 84.
			int textOffset = headerSize + programHeaderSize;
			string names = "\0.text\0.bss\0.shstrtab\0";
			// The name table is 22 bytes, so the section headers start at 146 or 110.
			int sectionsOffset = textOffset + 4 + names.Length;

			bytes.AddRange(new byte[] { 0x7F, (byte)'E', (byte)'L', (byte)'F', (byte)(is64 ? 2 : 1), (byte)(bigEndian ? 2 : 1), 1, 3, 0, 0, 0, 0, 0, 0, 0, 0 });
			Put(2, 2); Put(8, 2); Put(1, 4); PutAddress(0x1000); PutAddress((ulong)headerSize); PutAddress((ulong)sectionsOffset);
			Put(0x70001000, 4); Put((ulong)headerSize, 2); Put((ulong)programHeaderSize, 2); Put(1, 2); Put(is64 ? 64UL : 40UL, 2); Put(4, 2); Put(3, 2);
			Put(1, 4);
			// Flags placement mirrors the reader: after Type when 64-bit, and after MemorySize
			// when 32-bit.
			if (is64) { Put(5, 4); }
			PutAddress(0); PutAddress(0x1000); PutAddress(0x2000); PutAddress(0x30); PutAddress(0x40);
			if (!is64) { Put(5, 4); }
			PutAddress(0x10000);
			bytes.AddRange(Encoding.ASCII.GetBytes("ABCD" + names));
			PutSection(0, 0, 0, 0, 0, 0);
			PutSection(1, 1, 6, 0x1000, (ulong)textOffset, 4);
			PutSection(7, 8, 3, 0x2000, (ulong)textOffset + 4, 0x10);
			// Name offsets 1, 7 and 12 index .text, .bss and .shstrtab within the 22-byte table.
			PutSection(12, 3, 0, 0, (ulong)textOffset + 4, (ulong)names.Length);
			return bytes.ToArray();
		}

		public static string WriteElf(bool is64, bool bigEndian) {
			string path = Path.Combine(Directory.CreateTempSubdirectory("lorlavex").FullName, "sample.elf");
			File.WriteAllBytes(path, BuildElf(is64, bigEndian));
			return path;
		}

		/// <summary>
		/// The cases cover 32-bit big-endian and 64-bit little-endian.
		/// </summary>
		[Theory]
		[InlineData(false, true)]
		[InlineData(true, false)]
		public void ReadsBothClassesAndByteOrders(bool is64, bool bigEndian) {
			ElfReader reader = new ElfReader();
			reader.IncludeSectionBinary = true;
			Document document = reader.Parse(WriteElf(is64, bigEndian));

			Assert.Equal(is64 ? 2 : 1, document.Header.Class);
			Assert.Equal(8, document.Header.Machine);
			Assert.Equal(0x1000UL, document.Header.Entry);
			Assert.Equal(0x70001000U, document.Header.Flags);
			Assert.Equal(3, document.Header.SectionNameTableIndex);
			ProgramHeader load = Assert.Single(document.ProgramHeaders);
			Assert.Equal(new ulong[] { 1, 5, 0, 0x1000, 0x2000, 0x30, 0x40, 0x10000 }, new ulong[] { load.Type, load.Flags, load.Offset, load.VirtualAddress, load.PhysicalAddress, load.FileSize, load.MemorySize, load.Align });
			Assert.Equal(new[] { "", ".text", ".bss", ".shstrtab" }, document.Sections.Select(s => s.Name));
			Section text = document.Sections[1];
			Assert.Equal(new ulong[] { 1, 6, 0x1000, (ulong)(is64 ? 120 : 84), 4, 1 }, new ulong[] { text.Type, text.Flags, text.Address, text.Offset, text.Size, text.AddressAlign });
			Assert.Equal("ABCD", Encoding.ASCII.GetString(text.Data));
			// .bss has type 8, so the reader copies no Data for it.
			Assert.Null(document.Sections[2].Data);
		}

		[Fact]
		public void RefusesAFileThatIsNotElf() {
			string path = Path.GetTempFileName();
			File.WriteAllText(path, "#!/bin/sh\necho not an ELF file\n");
			InvalidDataException error = Assert.Throws<InvalidDataException>(() => new ElfReader().Parse(path));
			Assert.Contains("not an ELF file", error.Message);
		}
	}
}
