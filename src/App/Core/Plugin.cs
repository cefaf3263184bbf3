/*
 * Keeps named files as byte arrays in memory, loads and saves them as one archive file, and serves
 * them through integer handles that also wrap files on the host disk. Open finds or creates an
 * entry, then hands out a slot holding a SeekableBuffer. Read, Write and Seek act on that buffer,
 * and Close copies its bytes back into Entries and rewrites the archive. PluginHost carries plugin
 * calls to the emulator's CPU, memory, debugger, sprite, palette and settings state. PluginInfo
 * records a plugin's registration and orders plugins by Priority.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Config;
using Plugin;


namespace App.Core
{
	public class FileStore : IFileIO
	{
		public string FilePath;
		public List<FileEntry> Entries;
		public const int MaxHandles = 256;
		/// <summary>
		/// One slot per open file, null when free. Slot 0 is never filled, so valid handles run
		/// from 1 to MaxHandles - 1 (255), and 0 or a negative value can mark failure.
		/// </summary>
		SeekableBuffer[] handles;

		public FileStore(string _file)
		{
			FilePath = _file;
			Entries = new List<FileEntry>();
			// A failure to find or create the archive's directory is swallowed, leaving Entries
			// empty while the handle table is still set up below.
			try
			{
				string dir = Path.GetDirectoryName(FilePath);
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
				if (File.Exists(FilePath))
				{
					//Load data
					LoadEntries(FilePath);
				}
			}
			catch { }

			handles = new SeekableBuffer[MaxHandles];
			for (int i = 0; i < MaxHandles; i++)
				handles[i] = null;
		}

		/// <summary>
		/// Linear search with string ==, an ordinal and case-sensitive compare. The first entry
		/// with that name wins, and null means no match.
		/// </summary>
		public FileEntry FindEntry(string name)
		{
			foreach(var file in Entries)
			{
				if (file.Name == name)
				{
					return file;
				}
			}
			return null;
		}

		/// <summary>
		/// Archive layout: a version string, then repeated records of an Int32 record length, the
		/// name string, an Int32 data length and that many data bytes, until the buffer ends.
		/// </summary>
		public void LoadEntries(string path)
		{
			try
			{
				byte[] source = File.ReadAllBytes(path);

				SeekableBuffer s = new SeekableBuffer();
				s.Data = source;
				s.Length = source.Length;
				s.Position = 0;

				// Entries is replaced before parsing starts, so a read error part-way keeps the
				// records parsed so far, and the exception is swallowed.
				Entries = new List<FileEntry>();
				string version = s.ReadString();
				while (s.Position < s.Length)
				{
					//Read record length, file name, length then bytes
					int recordLength = s.ReadInt32();
					string name = s.ReadString();

					int dataLength = s.ReadInt32();
					byte[] bytes = new byte[dataLength];
					s.ReadBytes(bytes, 0, dataLength);
					FileEntry f = new FileEntry(name);
					f.Data = bytes;
					// Loaded entries start clean. Only Open's create and truncate paths, the
					// FileEntry(name, size) constructor and Close mark entries dirty.
					f.Dirty = false;
					Entries.Add(f);
				}
			}
			catch
			{
				
			}
		}

		/// <summary>
		/// Returns without writing unless at least one entry is dirty. Otherwise it rebuilds the
		/// whole archive from every entry, not only the dirty ones.
		/// </summary>
		public async void SaveToDiskAsync()
		{
			bool anythingPending = false;
			foreach (var f in Entries)
			{
				if (f.Dirty)
				{
					anythingPending = true;
					break;
				}
			}
			if (!anythingPending)
				return;

			var archive = new SeekableBuffer();
			archive.Data = new byte[16 * 1024];
			archive.Position = 0;
			archive.Length = 0;
			archive.WriteString(Application.ProductVersion);

			foreach (var f in Entries)
			{
				// Entries with no bytes get no record, so they are absent after the next load.
				if (f.Data.Length == 0)
					continue;
				// For example, a name of 5 characters with 10 data bytes gives 5 + 1 + 4 + 10 =
				// 20.
				archive.WriteInt32(f.Name.Length + 1 + 4 + f.Data.Length);
				archive.WriteString(f.Name);
				archive.WriteInt32(f.Data.Length);
				archive.WriteBytes(f.Data, 0, f.Data.Length);
			}
			// archive.Data is written whole, so TrimBuffer must run before WriteAllBytes.
			archive.TrimBuffer();
			File.WriteAllBytes(FilePath, archive.Data);
			archive.Dispose();
		}

		/// <summary>
		/// Unlike the other handle checks, this one accepts 0, which yields null because slot 0 is
		/// never filled.
		/// </summary>
		public string GetName(int h)
		{
			if (h < 0 || h >= MaxHandles)
				return null;

			var fs = handles[h];
			if (fs == null)
				return null;
			return fs.Name;
		}

		/// <summary>
		/// Returns the lowest empty slot from 1 upward, or -1 once all 255 usable slots are taken.
		/// </summary>
		public int FindFreeHandle()
		{
			//Start at 1 as 0 is invalid handle
			for (int i = 1; i < MaxHandles; i++)
			{
				if (handles[i] == null)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Wraps a stream the caller already opened, starting at that stream's current position.
		/// The buffer gets no Tag.
		/// </summary>
		public int SetFileHandle(Stream s, string name)
		{
			int nh = FindFreeHandle();
			if (nh <= 0)
				return -1;
			var fs = new SeekableBuffer();
			fs.BaseStream = s;
			fs.Name = name;
			fs.Length = s.Length;
			fs.Position = s.Position;
			handles[nh] = fs;
			return nh;
		}

		public bool IsOpen(int h)
		{
			if (h <= 0 || h >= MaxHandles)
				return false;
			if (handles[h] == null)
				return false;
			return true;
		}

		public long GetLength(int h)
		{
			if (h <= 0 || h >= MaxHandles)
				return -1;
			if (handles[h] == null)
				return -1;
			return handles[h].Length;
		}

		/// <summary>
		/// Returns a new handle, or -1 when no slot is free, the mode is refused or any step
		/// throws.
		/// </summary>
		public int Open(string path, FileMode fm, FileAccess fa, FileShare share)
		{
			int h = FindFreeHandle();
			if (h < 0)
				return -1;

			string f = path;
			// Names inside the store are relative to the SD card root, so the prefix is removed
			// before lookup. For example, a root of "C:\sd" and a path of "C:\sd\dir\a.bin" give
			// "\dir\a.bin".
			string cardRoot = AppState.configFileSDCardFileName;
			if (f.StartsWith(cardRoot))
			{
				f = f.Substring(cardRoot.Length, f.Length - cardRoot.Length);
			}

			try
			{
				var file = FindEntry(f);
				SeekableBuffer fs = null;
				if (file != null)
				{
					switch (fm)
					{
						// The buffer is given the entry's own array and starts at position 0.
						case FileMode.OpenOrCreate: //Assume we want to open the file
						case FileMode.Open: //Assume we want to open the file
							fs = new SeekableBuffer();
							fs.Data = file.Data;
							fs.Name = file.Name;
							fs.Length = file.Data.Length;
							fs.Position = 0;
							fs.Tag = file;
							break;
						case FileMode.Truncate: //Truncate the file
						// Starts from a fresh 16 KiB array with length 0. The entry's old bytes
						// stay in place until Close copies the new ones over them.
						case FileMode.Create: //Truncate the file
							fs = new SeekableBuffer();
							fs.Data = new byte[16 * 1024];  //Assume a length
							fs.Name = file.Name;
							fs.Length = 0;
							fs.Position = 0;
							fs.Tag = file;
							file.Dirty = true;
							break;
						// An existing entry can't be created anew. Append also lands here through
						// default and is refused.
						case FileMode.CreateNew: //Error
						default:
							return -1;
					}
				}
				else
				{
					switch (fm)
					{
						// The store has no such name, so the host disk is tried, using the
						// unstripped path.
						case FileMode.OpenOrCreate: //Open the file on disk, or create it here if it doesn't exist
							if (File.Exists(path))
							{
								var fsd = File.Open(path, fm, fa, share);
								fs = new SeekableBuffer();
								fs.BaseStream = fsd;
								fs.Length = fsd.Length;
								fs.Name = path;
								fs.Tag = null;
							}
							else
							{
								// The new entry isn't added to Entries here. Close adds it when
								// the handle is released.
								file = new FileEntry(path, 0);
								fs = new SeekableBuffer();
								fs.Data = new byte[16 * 1024];  //Assume a length
								fs.Name = f;
								fs.Length = 0;
								fs.Position = 0;
								fs.Tag = file;
								file.Dirty = true;
								file.Name = f;
							}
							break;
						case FileMode.Open: //Assume we want to open the file
							// Plain Open never creates anything. A name that is missing from both
							// the store and the disk fails.
							if (File.Exists(path))
							{
								var fsd = File.Open(path, fm, fa, share);
								fs = new SeekableBuffer();
								fs.BaseStream = fsd;
								fs.Length = fsd.Length;
								fs.Name = f;
								fs.Tag = null;
							}
							else
							{
								return -1;
							}
							break;
						// Every create-style mode makes a fresh in-memory entry, even if a file
						// with that path exists on disk.
						case FileMode.CreateNew: //Create the file as it doesn't exist yet
						case FileMode.Truncate: //Create the file as it doesn't exist yet
						case FileMode.Create: //Create the file as it doesn't exist yet
						case FileMode.Append: //Create the file as it doesn't exist yet
							file = new FileEntry(path, 0);
							fs = new SeekableBuffer();
							fs.Data = new byte[16 * 1024];  //Assume a length
							fs.Name = f;
							fs.Length = 0;
							fs.Position = 0;
							fs.Tag = file;
							file.Name = f;
							file.Dirty = true;
							break;
					}
				}
				// Every mode is handled above, so the stored handle always has a buffer.
				handles[h] = fs;
				return h;
			}
			catch
			{
				// Clears the slot that was reserved at the start so a failed open doesn't hold a
				// handle.
				handles[h] = null;
				return -1;
			}
		}

		/// <summary>
		/// Returns false for an out-of-range or already free handle.
		/// </summary>
		public bool Close(int h)
		{
			if (h <= 0 || h >= MaxHandles)
				return false;
			var fs = handles[h];
			if (fs == null)
				return false; //Not open
			// Trimming comes first so that the bytes copied back into the entry are the buffer's
			// Data as trimmed.
			fs.TrimBuffer();

			//If we found a pending file save it back to the file
			if (fs.Data != null)
			{
				var file = fs.Tag as FileEntry;
				file.Data = fs.Data;
				// Entries are matched by name. A first close of a newly created file adds it to
				// Entries, and a later one replaces the stored bytes and marks the entry dirty.
				var ufile = FindEntry(file.Name);
				if (ufile == null)
				{
					Entries.Add(file);
				}
				else
				{
					//Update  raw data and mark as dirty
					ufile.Data = file.Data;
					ufile.Dirty = true;
				}
			}

			// The slot is freed before the buffer is disposed, so GetName, IsOpen and the I/O
			// methods report the handle as closed from here on.
			handles[h] = null;
			fs.Dispose();
			// Every successful close starts a save, which writes the archive whenever any entry is
			// dirty.
			SaveToDiskAsync();
			return true;
		}

		/// <summary>
		/// Calls Close on each slot from 1 upward. Empty slots just return false, and each open one
		/// is written back and saved in turn.
		/// </summary>
		public void CloseAll()
		{
			for (int i = 1; i < MaxHandles; i++)
			{
				Close(i);
			}
		}

		/// <summary>
		/// Returns -1 for a bad or closed handle. Otherwise it returns whatever ReadBytes reports.
		/// </summary>
		public int Read(int h, byte[] buffer, int offset, int count)
		{
			if (h <= 0 || h >= MaxHandles)
				return -1;
			var fs = handles[h];
			if (fs == null)
				return -1;
			return fs.ReadBytes(buffer, offset, count);
		}

		/// <summary>
		/// Reports the requested count as written. The buffer's own result isn't consulted.
		/// </summary>
		public int Write(int h, byte[] buffer, int offset, int count)
		{
			if (h <= 0 || h >= MaxHandles)
				return -1;
			var fs = handles[h];
			if (fs == null)
				return -1;
			fs.WriteBytes(buffer, offset, count);
			return count;
		}

		/// <summary>
		/// Returns -1 for a bad or closed handle, otherwise the buffer's new position.
		/// </summary>
		public long Seek(int h, long offset, SeekOrigin origin)
		{
			if (h <= 0 || h >= MaxHandles)
				return -1;
			var fs = handles[h];
			if (fs == null)
				return -1;
			return fs.Seek(offset, origin);
		}

		public long GetPosition(int h)
		{
			if (h <= 0 || h >= MaxHandles)
				return -1;
			var fs = handles[h];
			if (fs == null)
				return -1;
			return fs.Position;
		}


		public bool Exists(string path)
		{
			//Strip path
			string f = path;
			string cardRoot = AppState.configFileSDCardFileName;
			if (f.StartsWith(cardRoot))
			{
				f = f.Substring(cardRoot.Length, f.Length - cardRoot.Length);
			}


			//Is it in the native stored file format
			var file = FindEntry(f);
			// The store is checked under the stripped name and the disk under the full path, so
			// either source is enough for true.
			if (file != null)
				return true;

			//Is it on disk
			if (File.Exists(path))
				return true;
			return false;
		}

		/// <summary>
		/// Trailing separators are removed from both paths, and leading ones from both sides of the
		/// compare, so the relative directory matches what Path.GetDirectoryName returns for entry
		/// names whether or not the root ends with a separator.
		/// </summary>
		public string[] GetFiles(string path)
		{
			//Strip path
			string f = path;
			string cardRoot = AppState.configFileSDCardFileName;
			if (cardRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
				cardRoot = cardRoot.Substring(0, cardRoot.Length -1);
			if (f.EndsWith(Path.DirectorySeparatorChar.ToString()))
				f = f.Substring(0, f.Length - 1);
			if(f.StartsWith(cardRoot))
			{
				f = f.Substring(cardRoot.Length, f.Length - cardRoot.Length);
			}

			// Example: a root of "C:\sd\" and a path of "C:\sd\games\" reduce to "\games". An
			// entry "\games\a.bin" has the directory "\games", both sides trim to "games", and
			// "C:\sd\games\a.bin" is added.
			List<string> ret = new List<string>();

			//First find files of this name
			foreach(var entry in Entries)
			{
				string d = Path.GetDirectoryName(entry.Name);
				if (d.TrimStart(Path.DirectorySeparatorChar) == f.TrimStart(Path.DirectorySeparatorChar))
				{
					ret.Add(Path.Combine(path, Path.GetFileName(entry.Name)));
				}
			}

			//then find files in the hard disk
			if (Directory.Exists(path))
				ret.AddRange(Directory.GetFiles(path));

			// Store matches come first, then disk files. A name present in both appears twice.
			return ret.ToArray();
		}

		/// <summary>
		/// Does nothing while no entry is dirty.
		/// </summary>
		public void FlushToDisk()
		{
			SaveToDiskAsync();
		}
	}

	/// <summary>
	/// One stored file: its name relative to the SD card root, its bytes, and whether it has
	/// changed since load.
	/// </summary>
	public class FileEntry
	{
		public byte[] Data;
		public string Name;
		public bool Dirty;

		public FileEntry(byte[] _bytes, string _name)
		{
			Data = _bytes;
			Name = _name;
			Dirty = false;
		}

		/// <summary>
		/// Makes a dirty entry, zero-filled at the given size, or with null Data when size is 0.
		/// Open then overwrites the name with the stripped form.
		/// </summary>
		public FileEntry(string _name, int size = 16 * 1024)
		{
			if(size == 0)
				Data = null;
			else
				Data = new byte[size];
			Name = _name;
			Dirty = true;
		}
	}


	/// <summary>
	/// iCSpect Interface
	/// </summary>
	public class PluginHost : iCSpect
	{
		public byte GetNextRegister(byte num)
		{
			// The register value is masked to its low 8 bits before the byte cast.
			return (byte)(Emulator.cpu.GetNextReg(num, false) & 255);
		}

		public void SetNextRegister(byte num, byte val)
		{
			Emulator.cpu.SetNextReg(num, val, false, false);
		}


		/// <summary>
		/// Receive Byte from Port
		/// </summary>
		/// <param name="port"></param>
		/// <returns></returns>
		public byte InPort(UInt16 port)
		{
			// Only the low 8 bits of the port value are returned.
			return (byte)(Emulator.cpu.InPort(port) & 255);
		}

		public void OutPort(UInt16 port, byte val)
		{
			Emulator.cpu.OutPort(port, val, 0, Z80.PortAccess.Normal);
		}

		/// <summary>
		/// Reads through the CPU's addressing with DebugOn switched off, then restores the caller's
		/// setting.
		/// </summary>
		public byte[] Peek(UInt16 addr, int num)
		{
			bool saveDebug = Emulator.DebugOn;
			Emulator.DebugOn = false;
			byte[] data = new byte[num];
			for (int i = 0; i < num; i++)
			{
				// addr is a UInt16, so in an unchecked context it wraps from 0xFFFF to 0 rather
				// than leaving the 64 KiB space.
				data[i] = Emulator.cpu.ReadByte(addr++);
			}
			Emulator.DebugOn = saveDebug;
			return data;
		}

		public byte Peek(UInt16 addr)
		{
			return Peek(addr, 1)[0];
		}

		/// <summary>
		/// Indexes the raw memory array, masking each address to 21 bits. For example, 0x200005
		/// reads the byte at 0x000005.
		/// </summary>
		public unsafe byte[] PeekPhysical(int addr, int num)
		{
			byte[] data = new byte[num];
			for (int i = 0; i < num; i++)
			{
				data[i] = Emulator.cpu.memory[addr++ & 0x1FFFFF];
			}
			return data;
		}

		public byte PeekPhysical(int addr)
		{
			return PeekPhysical(addr, 1)[0];
		}

		/// <summary>
		/// Reads a 16 KiB window at 0x3F0000, so 0x4001 reads 0x3F0001. A supplied data array is
		/// filled and returned instead of a new one.
		/// </summary>
		public unsafe byte[] PeekSprite(int addr, int num, byte[] data = null)
		{
			if (data == null)
				data = new byte[num];

			for (int i = 0; i < num; i++)
			{
				data[i] = Emulator.cpu.memory[0x3F0000 + (addr++ & 0x3FFF)];
			}
			return data;
		}

		/// <summary>
		/// Writes through the CPU with DebugOn off, restoring it afterwards, and wraps the address
		/// the same way as Peek.
		/// </summary>
		public void Poke(UInt16 addr, byte[] values)
		{
			bool savedebug = Emulator.DebugOn;
			Emulator.DebugOn = false;
			int l = values.Length;
			for (int i = 0; i < l; i++)
			{
				Emulator.cpu.WriteByte(addr++, values[i]);
			}
			Emulator.DebugOn = savedebug;
		}

		public void Poke(UInt16 addr, byte b)
		{
			byte[] data = new byte[1];
			data[0] = b;
			Poke(addr, data);
		}

		/// <summary>
		/// Uses the same 21-bit wrap as PeekPhysical.
		/// </summary>
		public unsafe void PokePhysical(int addr, byte[] values)
		{
			int l = values.Length;
			for (int i = 0; i < l; i++)
			{
				Emulator.cpu.memory[addr++ & 0x1FFFFF] = values[i];
			}
		}

		public void PokePhysical(int addr, byte b)
		{
			byte[] data = new byte[1];
			data[0] = b;
			PokePhysical(addr, data);
		}

		/// <summary>
		/// Uses the same 16 KiB window at 0x3F0000 as PeekSprite.
		/// </summary>
		public unsafe void PokeSprite(int addr, byte[] values)
		{
			int l = values.Length;
			for (int i = 0; i < l; i++)
			{
				Emulator.cpu.memory[0x3F0000 + (addr++ & 0x3FFF)] = values[i];
			}
		}

		/// <summary>
		/// The alternate set can only be read by swapping it in, so Exx and ExAFAF are called once
		/// to read it and once more to swap the main set back.
		/// </summary>
		public Z80Regs GetRegs()
		{
			Z80Regs regs = new Z80Regs();
			regs.AF = (UInt16)Emulator.cpu.GetAF();
			regs.BC = (UInt16)Emulator.cpu.GetBC();
			regs.DE = (UInt16)Emulator.cpu.GetDE();
			regs.HL = (UInt16)Emulator.cpu.GetHL();
			Emulator.cpu.Exx();
			Emulator.cpu.ExAFAF();

			regs._AF = (UInt16)Emulator.cpu.GetAF();
			regs._BC = (UInt16)Emulator.cpu.GetBC();
			regs._DE = (UInt16)Emulator.cpu.GetDE();
			regs._HL = (UInt16)Emulator.cpu.GetHL();
			// This second swap restores the CPU, so a plugin's read leaves the active register set
			// unchanged.
			Emulator.cpu.Exx();
			Emulator.cpu.ExAFAF();

			regs.IX = (UInt16)Emulator.cpu.IXValue;
			regs.IY = (UInt16)Emulator.cpu.IYValue;
			regs.PC = (UInt16)Emulator.cpu.PC;
			regs.SP = (UInt16)Emulator.cpu.SP;
			regs.R = (byte)Emulator.cpu.RegR;
			regs.I = (byte)Emulator.cpu.RegI;
			regs.IFF1 = Emulator.cpu.IFF1();
			regs.IFF2 = Emulator.cpu.IFF2();
			regs.IM = (byte)Emulator.cpu.InterruptMode;
			return regs;
		}

		/// <summary>
		/// Same swap-and-restore order as GetRegs: the main set is written, the swap brings in the
		/// alternate set, and a second swap brings the main set back.
		/// </summary>
		public void SetRegs(Z80Regs regs)
		{
			Emulator.cpu.SetAF(regs.AF);
			Emulator.cpu.SetBC(regs.BC);
			Emulator.cpu.SetDE(regs.DE);
			Emulator.cpu.SetHL(regs.HL);
			Emulator.cpu.Exx();
			Emulator.cpu.ExAFAF();

			Emulator.cpu.SetAF(regs._AF);
			Emulator.cpu.SetBC(regs._BC);
			Emulator.cpu.SetDE(regs._DE);
			Emulator.cpu.SetHL(regs._HL);
			Emulator.cpu.Exx();
			Emulator.cpu.ExAFAF();

			Emulator.cpu.IXValue = regs.IX;
			Emulator.cpu.IYValue = regs.IY;
			Emulator.cpu.PC = regs.PC;
			Emulator.cpu.SP = regs.SP;
			Emulator.cpu.RegR = regs.R;
			Emulator.cpu.RegI = regs.I;
			Emulator.cpu.iff1 = regs.IFF1;
			Emulator.cpu.iff2 = regs.IFF2;
			Emulator.cpu.InterruptMode = regs.IM;
		}

		/// <summary>
		/// Query commands return 1 or 0. Action commands all fall through to return 0.
		/// </summary>
		public int Debugger(eDebugCommand command, int extra = 0)
		{
			switch (command)
			{
				// Always answers 0, whatever the debugger state.
				case eDebugCommand.QUERY_DEBUG:  //Is debugger on?
					return 0;

				case eDebugCommand.SET_DEBUG:  //Debugger on and off
					if (extra == 0)
						Emulator.DebugRequest = false;
					else
						Emulator.DebugRequest = true;
					return 0;

				case eDebugCommand.QUERY_BREAK:   //Query break state
					if (Emulator.IsDebug)
						return 1;
					return 0;

				// STEP acts even when the emulator isn't stopped in the debugger, unlike STEP_INTO
				// and the other stepping commands.
				case eDebugCommand.STEP:  //Step instruction
					Emulator.debugger.SingleStep(Emulator.cpu);
					Emulator.IsForce = false;
					break;

				case eDebugCommand.AUTO:  //Run until break
					if (Emulator.IsDebug)
					{
						Emulator.debugger.ResumeExecution();
						Emulator.IsForce = false;
					}
					break;

				case eDebugCommand.STEP_INTO:  //Step into
					if (Emulator.IsDebug)
					{
						Emulator.debugger.SingleStep(Emulator.cpu);
						Emulator.IsForce = false;
					}
					break;

				case eDebugCommand.RUN_TO:  //Run To - sets one time breakpoint
					if (Emulator.IsDebug)
					{
						Emulator.debugger.RunToCursor(Emulator.cpu);
						Emulator.IsForce = false;
					}
					break;

				case eDebugCommand.STEP_OVER:  //Step to next instruction (skip over calls)
					if (Emulator.IsDebug)
					{
						Emulator.debugger.StepOver(Emulator.cpu);
						Emulator.IsForce = false;
					}
					break;

				case eDebugCommand.SET_BREAK_PC:  //Set Break at Addr (execute)
					// The address is masked to 16 bits, so 0x12345 sets the entry for 0x2345.
					Emulator.breakpoints[extra & 0xffff] = 1;
					break;

				case eDebugCommand.CLEAR_BREAK_PC:  //Clear break at Addr (execute)
					Emulator.breakpoints[extra & 0xffff] = 0;
					break;

				case eDebugCommand.QUERY_BREAK_PC: //Query is there a break at Addr (execute) -return true if so
					if (Emulator.breakpoints[extra & 0xffff] != 0)
						return 1;
					return 0;

				case eDebugCommand.SET_BREAK_PHYS:  //Set Break at physical memory location
					// Physical indexes aren't masked. Values at or beyond the array length are
					// ignored.
					if(extra < Emulator.physicalBreakpoints.Length)
						Emulator.physicalBreakpoints[extra] = 1;
					break;

				case eDebugCommand.CLEAR_BREAK_PHYS:  //Clear break at physical memory location
					if (extra < Emulator.physicalBreakpoints.Length)
						Emulator.physicalBreakpoints[extra] = 0;
					break;

				case eDebugCommand.QUERY_BREAK_PHYS: //Query is there a break at physical memory location
					if (extra < Emulator.physicalBreakpoints.Length)
					{
						if (Emulator.physicalBreakpoints[extra] != 0)
							return 1;
						return 0;
					}
					else
						return 0;

				case eDebugCommand.SET_BREAK_WRITE:  //Set Break on memory write addr
					Emulator.breakWrites[extra & 0xffff] = 1;
					break;

				case eDebugCommand.CLEAR_BREAK_WRITE:  //Clear Break on memory write addr
					Emulator.breakWrites[extra & 0xffff] = 0;
					break;

				case eDebugCommand.QUERY_BREAK_WRITE:  //Query is there a break on memory write
					// Returns the stored flag value itself rather than a forced 1 or 0.
					return Emulator.breakWrites[extra & 0xffff];

				case eDebugCommand.SET_BREAK_READ:  //Set Break on memory read addr
					Emulator.breakReads[extra & 0xffff] = 1;
					break;

				case eDebugCommand.CLEAR_BREAK_READ:  //Clear Break on memory read addr
					Emulator.breakReads[extra & 0xffff] = 0;
					break;

				case eDebugCommand.QUERY_BREAK_READ:  //Query is there a break on memory read
					return Emulator.breakReads[extra & 0xffff];

				case eDebugCommand.CLEAR_ALL:  //Clear all breaks
					// Clears all four breakpoint tables at once.
					Array.Clear(Emulator.breakWrites, 0, Emulator.breakWrites.Length);
					Array.Clear(Emulator.breakReads, 0, Emulator.breakReads.Length);
					Array.Clear(Emulator.breakpoints, 0, Emulator.breakpoints.Length);
					Array.Clear(Emulator.physicalBreakpoints, 0, Emulator.physicalBreakpoints.Length);
					break;

			}
			return 0;
		}

		public DissassemblyLine DissasembleMemory(int c, bool symbolic)
		{
			// Fields of the disassembler's result are mapped onto the plugin line: TStates and
			// OtherTStates become the two T-state counts and ByteCount becomes the byte count.
			ChannelState line = VoiceParams.Disassemble(c, symbolic);
			DissassemblyLine dl = new DissassemblyLine();
			dl.line = line.Name;
			dl.TStates1 = line.TStates;
			dl.TStates2 = line.OtherTStates;
			dl.bytes = line.ByteCount;
			return dl;
		}

		public string LookUpSymbol(int addr)
		{
			return Emulator.debugger.Labels.ResolveName(addr, false);
		}

		public SSprite GetSprite(int index)
		{
			// Only the low 7 bits are used, giving 128 slots, so index 130 maps to slot 2.
			return VideoMemory.Sprites[index & 0x7f];
		}

		public void SetSprite(int index, SSprite sprite)
		{
			VideoMemory.Sprites[index & 0x7f] = sprite;
		}

		public byte CopperRead(int idx)
		{
			return Emulator.tbblue.ReadByte(idx);
		}

		public void CopperWrite(int idx, byte bin)
		{
			Emulator.tbblue.WriteAt(idx, bin);
		}

		public bool CopperIsWritten(int idx)
		{
			return Emulator.tbblue.IsFlagged(idx);
		}

		/// <summary>
		/// Maps each setting to the emulator field or call behind it. Unknown values return null.
		/// </summary>
		public object GetGlobal(eGlobal global)
		{
			switch (global)
			{
				case eGlobal.FASTFORWARD_MODE:
					return Emulator.cpu.CliOptions[0].Value();

				case eGlobal.INSTANTLOAD_MODE:
					return Emulator.cpu.CliOptions[1].Value();

				case eGlobal.SDHOSTROOT:
					return AppState.configFileSDCardFileName;

				case eGlobal.UART_OVER_TCP_IP:
					return Emulator.uartTcpAddress;

				case eGlobal.ISSIM_SPECTRUM:
					return Emulator.uartTcpAddress;

				case eGlobal.UART_RAWMODE:
					return Emulator.uartRawMode;

				case eGlobal.UART_LOCKVIA_MODE:
					return Emulator.storeUsingArchive;

				case eGlobal.UART_PAUSE:
					return Emulator.uartPaused;

				case eGlobal.MAIN_CPU_SPEED:
					return Emulator.GetTurboMode();

				case eGlobal.USE_DXGI:
					return Emulator.useDxgi;

				case eGlobal.SDCARD_READONLY:
					return Emulator.sdCardReadOnly;

				case eGlobal.SDCARD_CONSOLE:
					return Emulator.sdCardConsole;

				case eGlobal.VERTICAL_SCALING:
					return Emulator.verticalScaling;

				case eGlobal.HORIZONTAL_SCALING:
					return Emulator.horizontalScaling;

				case eGlobal.HOST_OS:
					return Emulator.hostOs;

				case eGlobal.UART_RX_OUTPUT:
					return Emulator.uartRx;

				case eGlobal.UART_TX_OUTPUT:
					return Emulator.uartTx;

				case eGlobal.UART_TCP_CONNECTED:
					return Emulator.uartTcpConnected;

				case eGlobal.BASE_PATH:
					return Emulator.basePathMode;

				case eGlobal.UART_UDP_LOCALPORT:
					return Emulator.udpLocalPortMode;

				case eGlobal.UART_UDP_REMOTEPORT:
					return Emulator.udpRemotePortMode;

				case eGlobal.CLUT_8BIT:
					return Emulator.clut8BitMode;

				case eGlobal.CLUT_9BIT:
					return AppState.uart0Link.IsConnected();

				case eGlobal.CLUT_AY:
					return Emulator.clutAyStream;

				case eGlobal.CLUT_8BIT_BRIGHT:
					return Emulator.clutBrightPath;

				case eGlobal.DXGI_ZCOLOUR_MODE:
					return Emulator.zColourMode;

				case eGlobal.MEMORY_BANK_0:
					return Emulator.cpu.GetMemoryBlock(0);

				case eGlobal.MEMORY_BANK_1:
					return Emulator.cpu.GetMemoryBlock(8192);

				case eGlobal.CLUT_TABLE:
					return Emulator.clut;

				case eGlobal.NXRGB_TABLE:
					return Emulator.nxrgb;

				case eGlobal.AY_TABLE:
					return Emulator.ay;

				default:
					return null;
			}
		}

		/// <summary>
		/// Returns true after a change and false for settings that can't be set or are unknown.
		/// </summary>
		public bool SetGlobal(eGlobal global, object value)
		{
			try
			{
				switch (global)
				{
					case eGlobal.FASTFORWARD_MODE:
						return false;

					case eGlobal.INSTANTLOAD_MODE:
						return false;

					case eGlobal.SDHOSTROOT:
						AppState.configFileSDCardFileName = (string)value;
						break;
					case eGlobal.UART_OVER_TCP_IP:
						Emulator.uartTcpAddress = (string)value;
						break;
					case eGlobal.ISSIM_SPECTRUM:
						Emulator.uartTcpAddress = (string)value;
						break;
					case eGlobal.UART_RAWMODE:
						Emulator.uartRawMode = (bool)value;
						break;
					case eGlobal.UART_LOCKVIA_MODE:
						Emulator.storeUsingArchive = (bool)value;
						break;
					case eGlobal.UART_PAUSE:
						Emulator.uartPaused = (bool)value;
						break;
					case eGlobal.MAIN_CPU_SPEED:
						Emulator.SetTurboMode((bool)value);
						break;
					case eGlobal.USE_DXGI:
						Emulator.useDxgi = (bool)value;
						break;
					case eGlobal.SDCARD_READONLY:
						Emulator.sdCardReadOnly = (bool)value;
						break;

					case eGlobal.SDCARD_CONSOLE:
						Emulator.sdCardConsole = (bool)value;
						break;

					case eGlobal.VERTICAL_SCALING:
						Emulator.verticalScaling = (bool)value;
						break;

					case eGlobal.HORIZONTAL_SCALING:
						Emulator.horizontalScaling = (bool)value;
						break;

					case eGlobal.HOST_OS:
						Emulator.hostOs = (bool)value;
						break;

					case eGlobal.UART_RX_OUTPUT:
						Emulator.uartRx = (bool)value;
						break;

					case eGlobal.UART_TX_OUTPUT:
						Emulator.uartTx = (bool)value;
						break;

					case eGlobal.UART_TCP_CONNECTED:
						return false;

					case eGlobal.BASE_PATH:
						Emulator.basePathMode = (int)value;
						break;
					case eGlobal.UART_UDP_LOCALPORT:
						Emulator.udpLocalPortMode = (bool)value;
						break;
					case eGlobal.UART_UDP_REMOTEPORT:
						Emulator.udpRemotePortMode = (bool)value;
						break;
					case eGlobal.CLUT_8BIT:
						Emulator.clut8BitMode = (bool)value;
						break;
					case eGlobal.CLUT_9BIT:
						return false;
					case eGlobal.CLUT_AY:
						Emulator.clutAyStream = (FileStream)value;
						break;
					case eGlobal.CLUT_8BIT_BRIGHT:
						Emulator.clutBrightPath = (string)value;
						break;

					case eGlobal.DXGI_ZCOLOUR_MODE:
						Emulator.zColourMode = (int)value;
						break;

					case eGlobal.MEMORY_BANK_0:
						return false;

					case eGlobal.MEMORY_BANK_1:
						return false;

					case eGlobal.CLUT_TABLE:
						Emulator.clut = (int[])value;
						break;
					case eGlobal.NXRGB_TABLE:
						Emulator.nxrgb = (int[])value;
						break;
					case eGlobal.AY_TABLE:
						Emulator.ay = (int[])value;
						break;

					default:
						return false;
				}
			}
			catch
			{
				// A value of the wrong type makes its cast throw, and that is reported as false
				// rather than thrown.
				return false;
			}
			return true;
		}

		public unsafe UInt32 GetColour(int colour, int offset)
		{
			var c = VideoMemory.PaletteTable(colour);
			return c[offset];
		}

		public unsafe void SetColour(int colour, int offset, int argb)
		{
			var c = VideoMemory.PaletteTable(colour);
			// Only the low 9 bits are stored, so 0x3FF becomes 0x1FF.
			c[offset]= (UInt32)(argb & 0x1ff);
		}


		/// <summary>
		/// Hands out the palette pointer itself, so the caller reads and writes the live table.
		/// </summary>
		public unsafe UInt32* Get32BITColours()
		{
			return VideoMemory.Palette;
		}


		/// <summary>
		/// Returns null when the file is missing or can't be read from disk.
		/// </summary>
		public byte[] LoadFile(string name)
		{
			byte[] data = null;

			if (Emulator.storeUsingArchive)
			{
				// If the SD card setting is an absolute path, Path.Combine returns it unchanged
				// and exePath is ignored.
				var fullPath = Path.Combine(Emulator.exePath, AppState.configFileSDCardFileName);
				var sdcard = SDCardAccess.SDCard.Open(fullPath);
				data = sdcard.LoadFile(name);
				sdcard.Close();
			}
			else
			{
				var fullPath = Path.Combine(Emulator.exePath, AppState.configFileSDCardFileName);
				fullPath = Path.Combine(fullPath, name);
				if(File.Exists(fullPath))
				{
					try
					{
						data = File.ReadAllBytes(fullPath);
					}
					catch
					{
						data = null;
					}
				}
			}
			return data;

		}


		/// <summary>
		/// Hands the command line and arguments to PluginManager and returns its result as is.
		/// </summary>
		public object Execute(string cmdline, params object[] args)
		{
			return PluginManager.InvokeFunction(cmdline, args);
		}

	}

	/// <summary>
	/// Equality, hashing and ordering all use Priority only; two plugins with the same Priority
	/// count as equal.
	/// </summary>
	public class PluginInfo : IEquatable<PluginInfo>, IComparable<PluginInfo>
	{
		public eAccess Access;
		public int Address;
		public string Command;
		public int Id;
		public int Priority;
		public iPlugin Instance;

		public PluginInfo(eAccess access, int address, string command, iPlugin instance, int id, int priority)
		{
			Access = access;
			Address = address;
			Command = command;
			Id = id;
			Instance = instance;
			Priority = priority;
		}

		public override int GetHashCode()
		{
			// Hashes only Priority, which matches Equals, so equal objects always share a hash.
			return Priority.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			PluginInfo other = obj as PluginInfo;
			if (other == null)
				return false;
			return Equals(other);
		}

		public int CompareTo(PluginInfo other)
		{
			// A null other sorts before this instance.
			if (other == null)
				return 1;
			return Priority.CompareTo(other.Priority);
		}

		public bool Equals(PluginInfo other)
		{
			if (other == null)
				return false;
			return Priority.Equals(other.Priority);
		}
	}
}
