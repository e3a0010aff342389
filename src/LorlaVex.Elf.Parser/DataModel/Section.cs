/*
 * One section header entry, plus its resolved Name and, when requested, its file bytes in Data.
 */
using System;

namespace LorlaVex.Elf.DataModel {
	public class Section {
		public string Name;
		public uint Type;
		public ulong Flags;
		public ulong Address;
		public ulong Offset;
		public ulong Size;
		public uint Link;
		public uint Info;
		public ulong AddressAlign;
		public ulong EntrySize;
		public byte[] Data;
	}
}
