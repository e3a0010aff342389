/*
 * Fields of the ELF file header: the five identification bytes after the magic, then the header
 * fields, with address-sized ones as ulong so 32-bit and 64-bit files both fit.
 */
using System;

namespace LorlaVex.Elf.DataModel {
	public class ElfHeader {
		public byte Class;
		public byte DataEncoding;
		public byte IdentVersion;
		public byte OsAbi;
		public byte AbiVersion;
		public ushort Type;
		public ushort Machine;
		public uint Version;
		public ulong Entry;
		public ulong ProgramHeaderOffset;
		public ulong SectionHeaderOffset;
		public uint Flags;
		public ushort HeaderSize;
		public ushort ProgramHeaderEntrySize;
		public ushort ProgramHeaderCount;
		public ushort SectionHeaderEntrySize;
		public ushort SectionHeaderCount;
		public ushort SectionNameTableIndex;
	}
}
