using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using App.Config;

namespace App.Core
{
	public static partial class Emulator
	{
		private static string loadedFile;

		/// <summary>
		/// The 16K banks of a NEX file in the order the file holds them.
		/// </summary>
		private static readonly int[] nexBankOrder = new[] { 5, 2, 0, 1, 3, 4, 6, 7 }.Concat(Enumerable.Range(8, 104)).ToArray();

		/// <summary>
		/// Loads a NEX file or a 48K/128K snapshot into the machine and starts it; null resets the
		/// video state and the machine and loads again what was last loaded. A file IsNextImage
		/// refuses, or one shorter than its header says, leaves the machine as it was.
		/// </summary>
		public static void LoadFile(string path)
		{
			if (path == null)
			{
				VideoMemory.ResetState();
				cpu.Reset();
				path = loadedFile;
			}
			if (!EmulatorHost.IsNextImage(path))
			{
				return;
			}
			byte[] data = File.ReadAllBytes(path);
			bool nex = data[0] == 'N' && data[1] == 'e' && data[2] == 'x' && data[3] == 't';
			if (nex ? LoadNex(data) : LoadSnapshot(data))
			{
				loadedFile = path;
			}
		}

		/// <summary>
		/// The 512-byte header, the palette and loading screens it lists, then the banks present
		/// in nexBankOrder; the entry bank goes to 0xC000.
		/// </summary>
		private static bool LoadNex(byte[] d)
		{
			if (d.Length < 512 || d[139] >= 112)
			{
				return false;
			}
			int flags = d[10];
			bool palette = (flags & 0x80) == 0 && (flags & 0x45) != 0;
			int[] screenSizes = { 49152, 6912, 12288, 12288, 12288 };
			long end = palette ? 1024 : 512;
			for (int i = 0; i < screenSizes.Length; i++)
			{
				end += (flags >> i & 1) * screenSizes[i];
			}
			long banks = BitConverter.ToUInt32(d, 144);
			if (banks == 0)
			{
				banks = end;
			}
			long bankEnd = banks;
			for (int bank = 0; bank < 112; bank++)
			{
				bankEnd += d[18 + bank] != 0 ? 16384 : 0;
			}
			if (end > d.Length || banks < 512 || bankEnd > d.Length)
			{
				return false;
			}

			cpu.Reset();
			int at = 512;
			if (palette)
			{
				cpu.SetNextReg(0x43, (flags & 1) != 0 ? 0x10 : 0, false, false);
				cpu.SetNextReg(0x40, 0, false, false);
				for (int i = 0; i < 512; i++)
				{
					cpu.SetNextReg(0x44, d[at++], false, false);
				}
			}
			if ((flags & 1) != 0)
			{
				Put(d, at, (cpu.GetNextReg(0x12, false) & 0x7F) * 16384, 49152);
				cpu.OutPort(0x123B, 2, 0, Z80.PortAccess.Normal);
				at += 49152;
			}
			if ((flags & 2) != 0)
			{
				Put(d, at, 5 * 16384, 6912);
				at += 6912;
			}
			for (int i = 2; i < 5; i++)
			{
				if ((flags >> i & 1) != 0)
				{
					Put(d, at, 5 * 16384, 6144);
					Put(d, at + 6144, 5 * 16384 + 0x2000, 6144);
					at += 12288;
					if (i == 2)
					{
						cpu.SetNextReg(0x15, 0x80, false, false);
					}
					else
					{
						cpu.OutPort(0xFF, i == 3 ? 6 | (d[138] & 7) << 3 : 2, 0, Z80.PortAccess.Normal);
					}
				}
			}

			at = (int)banks;
			foreach (int bank in nexBankOrder)
			{
				if (d[18 + bank] != 0)
				{
					Put(d, at, bank * 16384, 16384);
					at += 16384;
				}
			}
			cpu.border = d[11] & 7;
			cpu.SP = Word(d, 12);
			cpu.PC = Word(d, 14);
			cpu.SetNextReg(0x56, d[139] * 2, false, false);
			cpu.SetNextReg(0x57, d[139] * 2 + 1, false, false);
			return true;
		}

		/// <summary>
		/// The 27-byte register header and 0x4000-0xFFFF; a 48K snapshot pops PC from the stack,
		/// a 128K one then holds PC, the 0x7FFD value, the TR-DOS flag and the other banks.
		/// </summary>
		private static bool LoadSnapshot(byte[] d)
		{
			bool is128 = d.Length > 49179;
			int paged = is128 ? d[49181] & 7 : 0;
			if (d[25] > 2 || (is128 && (paged == 2 || paged == 5)))
			{
				return false;
			}

			cpu.Reset();
			cpu.RegI = d[0];
			cpu.HLShadow = Word(d, 1);
			cpu.DEShadow = Word(d, 3);
			cpu.BCShadow = Word(d, 5);
			cpu.AFShadow = Word(d, 7);
			cpu.SetHL(Word(d, 9));
			cpu.SetDE(Word(d, 11));
			cpu.SetBC(Word(d, 13));
			cpu.IYValue = Word(d, 15);
			cpu.IXValue = Word(d, 17);
			cpu.iff1 = cpu.iff2 = (d[19] & 4) != 0;
			cpu.RegR = d[20];
			cpu.SetAF(Word(d, 21));
			cpu.SP = Word(d, 23);
			cpu.InterruptMode = d[25];
			cpu.border = d[26] & 7;
			Put(d, 27, 5 * 16384, 16384);
			Put(d, 27 + 16384, 2 * 16384, 16384);
			Put(d, 27 + 32768, paged * 16384, 16384);
			if (is128)
			{
				cpu.OutPort(0x7FFD, d[49181], 0, Z80.PortAccess.Normal);
				cpu.PC = Word(d, 49179);
				int at = 49183;
				for (int bank = 0; bank < 8; bank++)
				{
					if (bank != 2 && bank != 5 && bank != paged)
					{
						Put(d, at, bank * 16384, 16384);
						at += 16384;
					}
				}
			}
			else
			{
				cpu.PC = cpu.Fetch(cpu.SP) | cpu.Fetch(cpu.SP + 1) << 8;
				cpu.SP = (cpu.SP + 2) & 0xFFFF;
			}
			return true;
		}

		private static int Word(byte[] d, int at)
		{
			return d[at] | d[at + 1] << 8;
		}

		private static unsafe void Put(byte[] d, int from, int physical, int count)
		{
			Marshal.Copy(d, from, new IntPtr(cpu.memory + physical), count);
		}
	}
}
