/*
 * One program header entry; address-sized fields are ulong and also hold widened 32-bit values.
 */
using System;

namespace LorlaVex.Elf.DataModel {
	public class ProgramHeader {
		public uint Type;
		public uint Flags;
		public ulong Offset;
		public ulong VirtualAddress;
		public ulong PhysicalAddress;
		public ulong FileSize;
		public ulong MemorySize;
		public ulong Align;
	}
}
