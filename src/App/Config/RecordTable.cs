/*
 * Builds the symbol tables that name addresses and map them to source lines, reading
 * Emulator.symbolFile through LoadData. LoadData handles three formats. A descriptor file goes
 * whole to ApplyDescriptors, which first runs ParseDescriptors to learn page-to-bank indexes. A
 * plain hex file goes to ReadHexRecords. A sectioned file has headers that dispatch to
 * ReadEntryRows, LoadTextFiles and ReadSlotRows, each returning the index of the next '[' line.
 * Every label path ends in AddEntry on the shared Emulator.asmLabels, which fills the name,
 * logical and physical dictionaries that ResolveName and FindByName query, while source data lands
 * in Emulator.asmLines, sourceFiles, sourceText and asmLabelsLines.
 */
using System.Collections.Generic;
using System.IO;
using App.Core;
using Decoding;

namespace App.Config
{
	/// <summary>
	/// Loads labels and source line information from a symbol file
	/// </summary>
	public class RecordTable
	{
		// <summary>
		/// Labels keyed by physical (paged) address
		/// </summary>
		public Dictionary<int, Record> EntriesByPhysicalAddress;
		// <summary>
		/// Labels keyed by logical (16-bit) address
		/// </summary>
		public Dictionary<int, Record> EntriesByLogicalAddress;
		// <summary>
		/// Find the label using the name string
		/// </summary>
		public Dictionary<string, Record> EntriesByName;

		/// <summary>
		/// Number of distinct upper-cased names stored by AddEntry; rejected duplicates do not
		/// count.
		/// </summary>
		public int EntryCount;
		public int SpareValue;
		public Record FirstEntry;
		/// <summary>
		/// Set by every AddEntry call before the duplicate-name check, so it holds the newest
		/// record even when that record was rejected and not stored.
		/// </summary>
		public Record LastAdded;

		/// <summary>
		/// Construct object to handle the label tables
		/// </summary>
		public RecordTable()
		{
			// Initialise the Arrays
			EntriesByPhysicalAddress = new Dictionary<int, Record>();
			EntriesByLogicalAddress = new Dictionary<int, Record>();
			EntriesByName = new Dictionary<string, Record>();
			EntryCount = 0;
		}

		
		// <summary>
		/// Find the given label by name
		/// </summary>
		public Record FindByName(string name)
		{
			Record value;
			// AddEntry stores upper-cased keys and this lookup is an exact match, so callers must
			// pass an upper-case name to get a hit.
			if (EntriesByName.TryGetValue(name, out value))
			{
				return value;
			}

			return null;
		}

		// <summary>
		/// Store a label
		/// </summary>
		public Record AddEntry(string name, int address, int physicalAddress, ResultCode type, uint flags)
		{
			Record label = new Record();
			LastAdded               = label;
			label.flags             = flags;
			label.address           = address;
			label.physicalAddress   = physicalAddress;
			label.type              = type;
			label.name              = name;
			label.upperName         = name.ToUpper();

			// Names are compared upper-cased, so "Loop" and "LOOP" collide; the second call
			// returns null and its record goes into none of the three dictionaries.
			if (!EntriesByName.ContainsKey(name.ToUpper()))
			{
				EntriesByName.Add(name.ToUpper(), label);
				EntryCount++;
			}
			else
			{
				return null; // alias
			}

			// Records typed ResultCode.Failed are findable by name only, never by address.
			if (type != ResultCode.Failed)
			{
				// Only type 0 labels are keyed by physical address; the first label seen for a
				// physical or logical address wins and later ones are ignored.
				if ((int)type == 0 && !EntriesByPhysicalAddress.ContainsKey(physicalAddress))
				{
					EntriesByPhysicalAddress.Add(physicalAddress, label);
				}

				if (!EntriesByLogicalAddress.ContainsKey(address))
				{
					EntriesByLogicalAddress.Add(address, label);
				}
			}

			return label;
		}

		// <summary>
		/// Find the label in the memory location
		/// </summary>
		private string GetLabel(int address)
		{
			Record value;
			// Reads only the logical map, so the current paging plays no part here.
			if (EntriesByLogicalAddress.TryGetValue(address, out value))
			{
				return value.name;
			}

			return null;
		}

		/// <summary>
		/// Return the label name of this routine
		/// </summary>
		public unsafe string ResolveName(int address, bool calling)
		{
			// Splits the 16-bit address into an 8K slot number (top three bits) and the offset
			// inside it; e.g. 0xC123 gives slot 6, offset 0x0123.
			int slot   = (address >> 13) & 0x07;
			int offset = address & 0x1fff;
		   
			int bank = Emulator.cpu.mmu[slot];

			if (bank == 0xff)
			{
				// For an mmu value of 0xff the bank is the slot number's low bit, so slot 6 gives
				// bank 0 and slot 7 gives bank 1.
				bank = (address / 0x2000) & 0x01;
			}

			// Physical address is bank times 8K plus offset; e.g. bank 5, offset 0x0123 gives
			// 0xA123, the key used by EntriesByPhysicalAddress.
			int physical = bank * 0x2000 + offset;

			Record value = null;

			// When paging has been altered, the lookup uses the plain 16-bit address in
			// EntriesByLogicalAddress instead of the paged address.
			if (Emulator.PagingAltered)
			{
				if (EntriesByLogicalAddress.TryGetValue(address, out value))
				{
					if (calling)
					{
						return value.name;
					}

					return value.name;
				}
				else
				{
					return null;
				}
			}

			// Keyed by physical address, so the same 16-bit address can resolve to different names
			// depending on which bank the mmu maps into its slot.
			if (EntriesByPhysicalAddress.TryGetValue(physical, out value))
			{
				if (calling)
				{
					return value.name;
				}

				return value.name;
			}
			else
			{
				return null;
			}
		}

		// <summary>
		// load labels from a plain hex format file
		// </summary>
		public static void ReadHexRecords()
		{
			// No symbol file means no labels are added.
			if (Emulator.symbolFile == null)
			{
				return;
			}

			byte[] bytes;
			try
			{
				// Reads the whole file as raw bytes and treats each byte as one character; a read
				// failure silently adds nothing.
				bytes = File.ReadAllBytes(Emulator.symbolFile);
			}
			catch
			{
				return;
			}

			// Each outer pass reads one record: three whitespace-separated hex numbers (logical
			// address, physical address, type), then the rest of the line as the label.
			int index = 0;
			while (index < bytes.Length)
			{
				while (index < bytes.Length && (bytes[index] == ' ' || bytes[index] == '\t' || bytes[index] == '\n' || bytes[index] == '\r'))
					index++;// ignore leading whitespace
				if (index >= bytes.Length)
					break;

                int address = 0;			
                char c;
				// Digits accumulate four bits at a time until the first non-hex character; "C0A0"
				// gives 0xC0A0, and a field with no digits yields 0 without consuming input.
				while (index < bytes.Length)
				{
					c = (char)bytes[index];
					if (c >= '0' && c <= '9')
					{
						address <<= 4;
						address |= c - '0';
					}
					else if (c >= 'a' && c <= 'f')
					{
						address <<= 4;
						address |= c - 'a' + 10;
					}
					else if (c >= 'A' && c <= 'F')
					{
						address <<= 4;
						address |= c - 'A' + 10;
					}
					else
					
						    break;
					
					index++;
				}
				while (index < bytes.Length && (bytes[index] == ' ' || bytes[index] == '\t' || bytes[index] == '\n' || bytes[index] == '\r'))
					index++;// ignore whitespace
				int physicalAddress = 0;
				while (index < bytes.Length)
				{
					c = (char)bytes[index];
					if (c >= '0' && c <= '9')
					{
						physicalAddress <<= 4;
						physicalAddress |= c - '0';
					}
					else if (c >= 'a' && c <= 'f')
					{
						physicalAddress <<= 4;
						physicalAddress |= c - 'a' + 10;
					}
					else if (c >= 'A' && c <= 'F')
					{
						physicalAddress <<= 4;
						physicalAddress |= c - 'A' + 10;
					}
					else
					
						    break;
					
					index++;
				}
				while (index < bytes.Length && (bytes[index] == ' ' || bytes[index] == '\t' || bytes[index] == '\n' || bytes[index] == '\r'))
					index++;// ignore whitespace
				int type = 0;
				while (index < bytes.Length)
				{
					c = (char)bytes[index];
					if (c >= '0' && c <= '9')
					{
						type <<= 4;
						type |= c - '0';
					}
					else if (c >= 'a' && c <= 'f')
					{
						type <<= 4;
						type |= c - 'a' + 10;
					}
					else if (c >= 'A' && c <= 'F')
					{
						type <<= 4;
						type |= c - 'A' + 10;
					}
					else
					
						    break;
					
					index++;
				}
				while (index < bytes.Length && (bytes[index] == ' ' || bytes[index] == '\t' || bytes[index] == '\n' || bytes[index] == '\r'))
					index++;// ignore whitespace
				// The label starts from the Text69() string and gets every byte up to the line end
				// appended, trailing spaces included.
				string label = StringDecryptor.Text69();
				while (index < bytes.Length && (bytes[index] != '\n' && bytes[index] != '\r'))
				{
					label = label + (char) bytes[index++];
				}

				label = label.ToUpper();
				// Only the logical address is masked to 16 bits, so 0x1C0A0 is stored as 0xC0A0;
				// the physical address and type go in unmasked.
				Emulator.asmLabels.AddEntry(label, (address & 0xffff), physicalAddress, (ResultCode) type, 0);
			}
		}
		public static long ParseHex(string text)
		{
			// Each character's position in the Text76() string is its digit value; parsing stops
			// at the first character not found and returns what was built so far, so empty text
			// gives 0.
			string hexDigits = StringDecryptor.Text76();
			int index = 0;
			long value = 0;
			while (index < text.Length)
			{
				char c = text[index++];
				int pos = hexDigits.IndexOf(c);
				if (pos < 0)
				{
					return value;
				}

				// A long shifted four bits per digit holds 16 digits before high bits are lost.
				value <<= 4;
				value += pos;
			}

			return value;
		}

		//Read Labels in from a file section
		public static int ReadEntryRows(string[] lines, int index)
		{
			// Reads rows until a line starting with '[' and returns that line's index so LoadData
			// can dispatch the next section, or lines.Length at the end; each row must be
			// non-empty because its first character is read.
			for (; index < lines.Length; index++)
			{
				string line = lines[index];
				if (line[0] == '[') // new section??
					return index;

				// Rows need at least four space-separated fields: address, physical address, type and name;
				// fewer throws.
				string[] fields = line.Split(' ');


				string sAddress  = fields[0];
				string sPhysical = fields[1];
				string sType     = fields[2];
				string name      = fields[3].ToUpper();

				// Same rule as the hex format: logical address masked to 16 bits, physical
				// unmasked, type cast straight to ResultCode.
				Emulator.asmLabels.AddEntry(name, (int)ParseHex(sAddress) & 0xffff, (int)ParseHex(sPhysical), (ResultCode)ParseHex(sType), 0);
			}
			
			return index;
		}
		//Load the listed source files
		public static int LoadTextFiles(string[] lines, int index)
		{
			for (; index < lines.Length; index++)
			{
				// Each line is a file name; its position in sourceFiles matches the position of
				// its lines in sourceText, which ReadSlotRows relies on when it looks files up by
				// index.
				string fileName = lines[index];
				if (fileName[0] == '[') // new section??
					return index;

				Emulator.sourceFiles.Add(fileName);
				
				string[] fileLines;
				try
				{
					fileLines = File.ReadAllLines(fileName);
				}
				catch
				{
					// A file that cannot be read still gets a one-line placeholder from
					// GetString398(), keeping sourceFiles and sourceText the same length.
					fileLines    = new string[1];
					fileLines[0] = StringDecryptor.GetString398();
				}
				
				// expand tabs to 4 column tab stops
				for (int lineIndex = 0; lineIndex < fileLines.Length; lineIndex++)
				{
					string text = fileLines[lineIndex];

					while (true)
					{
						int tab = text.IndexOf('\t');
						if (tab < 0)
						{
							break;
						}

						text = text.Remove(tab, 1);
						// Counts characters to the next multiple of four; a tab at column 5 gives
						// (8 >> 2) * 4 - 5 = 3, while a tab already on a stop (column 0 or 4)
						// yields 0 and is raised to a full 4.
						int spaces = (tab + 3 >> 2) * 4 - tab;
						
						if (spaces == 0)
						{
							spaces += 4;
						}

						for (int i = 0; i < spaces; i++)
						{
							// Inserts one text per step at the same position, so that many
							// copies end up at tab.
							text = text.Insert(tab, StringDecryptor.Text92());
						}

						// tab is recomputed from IndexOf on the next pass, so this update has no
						// effect on the loop.
						tab += spaces;
					}

					fileLines[lineIndex] = text;
				}

				Emulator.sourceText.Add(fileLines);
			}
			
			return index;
		}

		
		// <summary>
		/// Map memory addresses to source file lines
		/// </summary>
		public static int ReadSlotRows(string[] lines, int index)
		{
			for (; index < lines.Length; index++)
			{
				string line = lines[index];
				if (line[0] == '[') // new section??
					return index;

				string[] fields = line.Split(' ');
				// Each row holds a hex address, a hex line number and a hex file index, so at
				// least three fields are needed.
				string   sAddress = fields[0];
				string   sLine = fields[1];
				string   sFile = fields[2].ToUpper();


				Slot slot = new Slot();
				slot.address = (int)ParseHex(sAddress);
				slot.line = (int)ParseHex(sLine);
				slot.file = (int)ParseHex(sFile);
				// The file index must refer to a file added by an earlier LoadTextFiles section.
				slot.fileName = Emulator.sourceFiles[slot.file];
				// Add to the line numbers it appears

				Emulator.asmLines[slot.address] = slot;

				uint lineKey = (uint) (slot.file << 22 | slot.line);

				int known;

				// For a given file and line only the first address seen is kept.
				if (!Emulator.asmLabelsLines.TryGetValue(lineKey, out known))
				{
					Emulator.asmLabelsLines.Add(lineKey, slot.address);
				}
			}

			return index;
		}

		public static void ParseDescriptors(string[] lines,
													out Dictionary<string, Descriptor> descriptors)
		{
			// Collects per-name bank indexes from all lines so ApplyDescriptors can turn page
			// names into physical addresses; the first descriptor for a name wins.
			descriptors = new Dictionary<string, Descriptor>();
			
			Dictionary<string, bool> pages;
			pages = new Dictionary <string, bool>();

			int index = 0;
			while (index < lines.Length)
			{
				string line = lines[index++];

				// Splits on '=', ';', ',' and ':'; a line needs at least eight fields, and a ninth
				// when the eighth (source file) is non-empty.
				string[] fields = line.Split(new[] {'=', ';', ',', ':'});
				
				string name      = fields[0].Trim();
				string address   = fields[1].Trim();
				string symtype   = fields[2].Trim();
				string value     = fields[3].Trim();
				string val1      = fields[4].Trim();
				string src       = fields[5].Trim();
				string pageName  = fields[6].Trim();
				string sourceFile = fields[7].Trim();
				
				string fileIndexText = string.Empty;
				if (!string.IsNullOrEmpty(sourceFile))
				{
					fileIndexText = fields[8].Trim(); //not used yet
				}

				// A leading '$' is stripped before ParseHex.
				if (address[0] == '$')
				{
					address = address.Substring(1);
				}

				long addressValue = ParseHex(address);
				
				// Only lines with an empty page name can define descriptors.
				if (!string.IsNullOrEmpty(pageName))
				{
					bool seen;
					if (pages.TryGetValue(pageName, out seen) == false)
					{
						pages.Add(pageName, true);
					}
				}
				else
				{
					if (name.StartsWith(StringDecryptor.GetString399()) && name.EndsWith(StringDecryptor.GetString400()))
					{
						string[] parts = name.Split(new []{'_'});
						// The index comes from the fourth underscore-separated part of the name; a
						// non-numeric part skips the line.
						string bankText = parts[3];

						int bank = -1;
						if (int.TryParse(bankText, out bank))
						{
							Descriptor descriptor = new Descriptor();
							descriptor.Name = name;
							descriptor.Index = bank; 
							descriptor.Address = (int) addressValue;

							Descriptor existing;
							if (!descriptors.TryGetValue(name, out existing))
							{
								descriptors.Add(name, descriptor);
							}
						}
					}
					else if (name.StartsWith(StringDecryptor.GetString401()) && name.EndsWith(StringDecryptor.GetString400()))
					{
						string[] parts = name.Split(new[] {'_'});
						string numberText = parts[3];

						int number = -1;

						if (int.TryParse(numberText, out number))
						{
							Descriptor descriptor = new Descriptor();
							descriptor.Name    = name;
							// The number is doubled, so a part of "3" gives Index 6.
							descriptor.Index   = number * 2;
							descriptor.Address = (int) addressValue;

							Descriptor existing;
							if (descriptors.TryGetValue(name, out existing) == false)
							{
								descriptors.Add(name, descriptor);
							}
						}
					}
					else if (name.StartsWith(StringDecryptor.GetString402()) && name.EndsWith(StringDecryptor.GetString400()))
					{
						Descriptor descriptor = new Descriptor();

						descriptor.Name    = name;
						// Index -1 marks a descriptor whose bank ApplyDescriptors must borrow from
						// another descriptor.
						descriptor.Index   = -1;
						descriptor.Address = (int) addressValue;

						Descriptor existing;
						if (descriptors.TryGetValue(name, out existing) == false)
						{
							descriptors.Add(name, descriptor);
						}
					}
				}
			}
		}

		
		//So we can do both global and logical page numbering
		// <summary>
		/// Add the labels of a descriptor format file
		/// </summary>
		public static void ApplyDescriptors(string[] lines)
		{
			Dictionary<string, Descriptor> descriptors;
			// Descriptors are gathered from the whole file first, so a label line can use a
			// descriptor defined further down.
			ParseDescriptors(lines, out descriptors);

			int index = 0;
			while (index < lines.Length)
			{
				string line = lines[index++];

				string[] fields = line.Split(new[] {'=', ';', ',', ':'});
				
				string name		 = fields[0].Trim();
				string address   = fields[1].Trim();
				string symtype   = fields[2].Trim();
				string value     = fields[3].Trim();
				string val1      = fields[4].Trim();
				string src       = fields[5].Trim();
				string pageName  = fields[6].Trim();
				string sourceFile = fields[7].Trim();
				
				string fileIndexText = string.Empty;
				
				if (!string.IsNullOrEmpty(sourceFile))
				{
					fileIndexText = fields[8].Trim();
				}

				if (address[0] == '$')
				{
					address = address.Substring(1);
				}
				
				long addressValue = ParseHex(address);
				// With no usable page information the physical address stays equal to the logical
				// one.
				long physical = addressValue;

				if (pageName.ToUpper().StartsWith(StringDecryptor.GetString404()))
				{
					string[] parts = pageName.Split(new []{'_'});
					string bankText = parts[1];
					int bank = 0;
					if (int.TryParse(bankText, out bank) == false)
					{
						physical = addressValue;
					}
					else
					{
						// The bank comes from the second underscore part of the page name; bank 3
						// with address 0xC010 gives offset 0x0010 and physical 0x6010.
						int offset = (int) addressValue & 0x1fff;
						physical = offset + (bank * 0x2000);
					}
				}
				else
				{
					// Builds the name that matches the third descriptor pattern in
					// ParseDescriptors, from the GetString402() prefix, the page name and the
					// GetString400() suffix.
					string descriptorName = StringDecryptor.GetString402() + pageName + StringDecryptor.GetString400();
					Descriptor descriptor;
					if (descriptors.TryGetValue(descriptorName, out descriptor))
					{
						if (descriptor.Index == -1)
						{
							// Scans every descriptor whose name contains the page name and has a
							// real index; the last match in dictionary order sets the physical
							// address. The index is written onto the shared descriptor object, so
							// later lines of the same page take the direct branch below.
							foreach (var entry in descriptors)
							{
								Descriptor other = entry.Value;
								if (other.Name.Contains(pageName) && other.Index != - 1)
								{
									descriptor.Index = other.Index;
									int offset = (int)addressValue & 0x1fff;
									physical = (offset + (other.Index * 0x2000));
								}
							}
						}
						else
						{
							int offset = (int) addressValue & 0x1fff;
							physical = offset + (descriptor.Index * 0x2000);
						}
					}
				}

				if (name.StartsWith(StringDecryptor.GetString405()))
				{
					// Drops exactly one leading character when the name starts with the
					// GetString405() string.
					name = name.Substring(1);
				}

				// Symbol types other than the two recognised strings stay Failed, so those labels
				// are reachable only by name.
				ResultCode labelType = ResultCode.Failed;
				if (symtype == StringDecryptor.GetString406())
				{
					labelType = ResultCode.Pending;
				}

				if (symtype == StringDecryptor.GetString407())
				{
					labelType = ResultCode.Success;
				}

				// Unlike the other readers, this path does not mask the logical address to 16
				// bits.
				Record label;
				// The logical address goes to EntriesByLogicalAddress and the physical one to
				// EntriesByPhysicalAddress.
				label = Emulator.asmLabels.AddEntry(name, (int)addressValue, (int)physical, labelType, 0);

				// Source details are attached only to newly stored labels, since a duplicate name
				// returns null; a missing or non-numeric file index leaves the record's fileIndex
				// untouched.
				if (label != null && !string.IsNullOrEmpty(sourceFile))
				{
					int fileIndex = -1;
					if (!string.IsNullOrEmpty(fileIndexText)
						&& !int.TryParse(fileIndexText, out fileIndex))
					{
						fileIndex = -1;
					}

					label.sourceFileName = sourceFile;

					if (fileIndex != -1)
					{
						label.fileIndex = fileIndex;
					}
				}
			}


		}

		public static void LoadData(bool singlefile = false)
		{
			if (Emulator.symbolFile == null)
			{
				return;
			}

			string[] lines;
			try
			{
				lines = File.ReadAllLines(Emulator.symbolFile);
			}
			catch
			{
				return;
			}

			// In single-file mode the whole file is read as descriptor lines with no header check.
			if (singlefile == true)
			{
				ApplyDescriptors(lines);
				return;
			}
			
			
			// An empty file, or one whose first line lacks the GetString409() header, is read
			// again as raw bytes by ReadHexRecords.
			if (lines.Length == 0 || !lines[0].StartsWith(StringDecryptor.GetString409()))
			{
				// Old plain hex format
				ReadHexRecords();
			    return;
			}
				// load a new format file with some special sections
			int index = 0;
			bool cleared = false;
			while (index < lines.Length)
			{
				if (lines[index] == StringDecryptor.GetString410() || lines[index] == StringDecryptor.GetString411() && !(cleared))
				{
					cleared = true;
					// asmLines gets 0x2000 * 0x100 = 2,097,152 entries, 256 banks of 8K, indexed
					// by the addresses ReadSlotRows stores.
					Emulator.asmLines = new Slot[0x2000 * 0x100];

					Emulator.sourceFiles = new List<string>();
					Emulator.sourceText = new List<string[]>();
					Emulator.asmLabelsLines = new Dictionary<uint, int>();
				}
				if (lines[index] == StringDecryptor.GetString412())
				{
					index++;
					// Each reader returns the index of the next '[' line, so the loop resumes on
					// that header; unknown lines are skipped one at a time, and the GetString413()
					// line ends parsing.
					index = ReadEntryRows(lines, index);
				}
				else if(lines[index] == StringDecryptor.GetString410())
				{
					index++;
					index = LoadTextFiles(lines, index);
				}
				else if(lines[index] == StringDecryptor.GetString411())
				{
					index++;
					index = ReadSlotRows(lines, index);
				}
				else if(lines[index] == StringDecryptor.GetString413())
				{
					break;
				}
				else
				{
					index++;
				}
			}

			// finally populate the blanks
			Slot lastSlot = null;
			int lastFilled = 0;
			// Finds the highest index holding a slot, which bounds the fill pass below.
			for (int i = 0; i < 0x2000 * 0x100; i++)
			{
				if (Emulator.asmLines[i] != null)
					lastFilled = i;
			}

			// Each empty entry below lastFilled takes the nearest filled slot before it, so every
			// address between two mapped ones reports the lower one's source line; entries before
			// the first filled one stay null.
			for (int i = 0; i < lastFilled; i++)
			{
				if (Emulator.asmLines[i] == null)
				{
					Emulator.asmLines[i] = lastSlot;
				}
				else
				{
					lastSlot = Emulator.asmLines[i];
				}
			}
		}

		/// <summary>
		/// Page descriptor from ParseDescriptors: Name is its symbol name, Index its bank number or
		/// -1 until resolved, Address its parsed address.
		/// </summary>
		public class Descriptor
		{
			public string Name;
			public int    Index;
			public int    Address;
		}
	}

}
