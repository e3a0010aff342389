/*
 * Root of the parsed model: the ELF header plus program headers and sections in table order, which
 * Save serializes to an XML file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel {
	public class Document {
		public ElfHeader Header;
		public List<ProgramHeader> ProgramHeaders = new List<ProgramHeader>();
		public List<Section> Sections = new List<Section>();

		public void Save(string path) {
			XmlSerializer serializer = new XmlSerializer(typeof(Document));
			using (StreamWriter writer = new StreamWriter(path)) {
				serializer.Serialize(writer, this);
			}
		}
	}
}
