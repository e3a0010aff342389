/*
 * Turns an ELF file, read whole into memory, into a Document. After the magic check, the class and
 * data-encoding bytes set is64 and bigEndian. Those two flags steer every ReadHalf, ReadWord and
 * ReadAddress call, and each call reads at the shared position cursor and advances it. Program and
 * section header entries are found by setting position to the table offset plus index times entry
 * size. Section names are filled in last, once the name table section has been read.
 */
using LorlaVex.Elf.DataModel;
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace LorlaVex.Elf {
	public class ElfReader {
		private const uint SectionTypeNoBits = 8;

		private bool includeSectionBinary;
		private byte[] data;
		/// <summary>
		/// Offset of the next read; each Read method advances it past the bytes it took.
		/// </summary>
		private int position;
		private bool is64;
		private bool bigEndian;

		public bool IncludeSectionBinary {
			get { return includeSectionBinary; }
			set { includeSectionBinary = value; }
		}

		public Document Parse(string path) {
			data = File.ReadAllBytes(path);
			if (data.Length < 16 || data[0] != 0x7F || data[1] != 'E' || data[2] != 'L' || data[3] != 'F') {
				throw new InvalidDataException(String.Format("{0} is not an ELF file: it does not start with 0x7F 'E' 'L' 'F'.", path));
			}

			Document document = new Document();
			ElfHeader header = new ElfHeader();
			header.Class = data[4];
			header.DataEncoding = data[5];
			header.IdentVersion = data[6];
			header.OsAbi = data[7];
			header.AbiVersion = data[8];
			// Class 2 means 64-bit and encoding 2 means big-endian; any other value falls back to
			// 32-bit or little-endian.
			is64 = header.Class == 2;
			bigEndian = header.DataEncoding == 2;

			position = 16;
			header.Type = ReadHalf();
			header.Machine = ReadHalf();
			header.Version = ReadWord();
			header.Entry = ReadAddress();
			header.ProgramHeaderOffset = ReadAddress();
			header.SectionHeaderOffset = ReadAddress();
			header.Flags = ReadWord();
			header.HeaderSize = ReadHalf();
			header.ProgramHeaderEntrySize = ReadHalf();
			header.ProgramHeaderCount = ReadHalf();
			header.SectionHeaderEntrySize = ReadHalf();
			header.SectionHeaderCount = ReadHalf();
			header.SectionNameTableIndex = ReadHalf();
			document.Header = header;

			for (int i = 0; i < header.ProgramHeaderCount; i++) {
				// Seeking per entry skips any bytes beyond the fields read; in the 64-bit test
				// image the one entry starts at 64.
				position = (int)(header.ProgramHeaderOffset + (ulong)(i * header.ProgramHeaderEntrySize));
				ProgramHeader programHeader = new ProgramHeader();
				programHeader.Type = ReadWord();
				// Flags follows Type in 64-bit entries but comes after MemorySize in 32-bit ones.
				if (is64) {
					programHeader.Flags = ReadWord();
				}
				programHeader.Offset = ReadAddress();
				programHeader.VirtualAddress = ReadAddress();
				programHeader.PhysicalAddress = ReadAddress();
				programHeader.FileSize = ReadAddress();
				programHeader.MemorySize = ReadAddress();
				if (!is64) {
					programHeader.Flags = ReadWord();
				}
				programHeader.Align = ReadAddress();
				document.ProgramHeaders.Add(programHeader);
			}

			// Offsets wait until every section exists, as the name table may come after the
			// sections it names.
			uint[] nameOffsets = new uint[header.SectionHeaderCount];
			for (int i = 0; i < header.SectionHeaderCount; i++) {
				position = (int)(header.SectionHeaderOffset + (ulong)(i * header.SectionHeaderEntrySize));
				Section section = new Section();
				nameOffsets[i] = ReadWord();
				section.Type = ReadWord();
				section.Flags = ReadAddress();
				section.Address = ReadAddress();
				section.Offset = ReadAddress();
				section.Size = ReadAddress();
				section.Link = ReadWord();
				section.Info = ReadWord();
				section.AddressAlign = ReadAddress();
				section.EntrySize = ReadAddress();
				// NOBITS sections get no Data; all others copy Size bytes from Offset.
				if (includeSectionBinary && section.Type != SectionTypeNoBits) {
					section.Data = data.AsSpan((int)section.Offset, (int)section.Size).ToArray();
				}
				document.Sections.Add(section);
			}

			// Index 0 leaves every Name null.
			if (header.SectionNameTableIndex != 0) {
				int names = (int)document.Sections[header.SectionNameTableIndex].Offset;
				for (int i = 0; i < nameOffsets.Length; i++) {
					// .text at name offset 1 ends at the zero byte at offset 6, giving 5 bytes.
					int start = names + (int)nameOffsets[i];
					document.Sections[i].Name = Encoding.UTF8.GetString(data, start, Array.IndexOf(data, (byte)0, start) - start);
				}
			}

			return document;
		}

		private ushort ReadHalf() {
			Span<byte> bytes = data.AsSpan(position, 2);
			position += 2;
			return bigEndian ? BinaryPrimitives.ReadUInt16BigEndian(bytes) : BinaryPrimitives.ReadUInt16LittleEndian(bytes);
		}

		private uint ReadWord() {
			Span<byte> bytes = data.AsSpan(position, 4);
			position += 4;
			return bigEndian ? BinaryPrimitives.ReadUInt32BigEndian(bytes) : BinaryPrimitives.ReadUInt32LittleEndian(bytes);
		}

		/// <summary>
		/// 32-bit files store addresses in four bytes, which are widened here to ulong; 64-bit
		/// files use eight.
		/// </summary>
		private ulong ReadAddress() {
			if (!is64) {
				return ReadWord();
			}

			Span<byte> bytes = data.AsSpan(position, 8);
			position += 8;
			return bigEndian ? BinaryPrimitives.ReadUInt64BigEndian(bytes) : BinaryPrimitives.ReadUInt64LittleEndian(bytes);
		}
	}
}
