using System;
using System.IO;
using System.Text;
using System.Threading;
using App.Config;
using App.Core;
using Decoding;
using Xunit;

namespace Program.Tests
{
	[Collection("Machine")]
	public unsafe class LoadTests : IDisposable
	{
		static readonly uint[] UlaColours = { 0xFF000000, 0xFF0000B6, 0xFFB60000, 0xFFB600B6, 0xFF00B600, 0xFF00B6B6, 0xFFB6B600, 0xFFB6B6B6 };

		/// <summary>LD A,2 : OUT (0xFE),A : JR $</summary>
		static readonly byte[] BorderTwo = { 0x3E, 0x02, 0xD3, 0xFE, 0x18, 0xFE };

		readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "load-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}

		string Write(string name, string ext, byte[] data)
		{
			string path = Path.Combine(Folder, name + "." + ext);
			File.WriteAllBytes(path, data);
			return path;
		}

		/// <summary>
		/// A NEX file: ULA loading screen of 0xAA, border 3, SP 0xBFF0, PC 0xC000, banks 0, 2, 7 and
		/// 111 each filled with its number + 1, entry bank 7 holding the code.
		/// </summary>
		static byte[] Nex(byte[] code)
		{
			int[] banks = { 2, 0, 7, 111 };
			byte[] d = new byte[512 + 6912 + banks.Length * 16384];
			Encoding.ASCII.GetBytes("NextV1.1").CopyTo(d, 0);
			d[9] = (byte)banks.Length;
			d[10] = 2;
			d[11] = 3;
			d[12] = 0xF0; d[13] = 0xBF;
			d[14] = 0x00; d[15] = 0xC0;
			d[139] = 7;
			for (int i = 0; i < 6912; i++)
			{
				d[512 + i] = 0xAA;
			}
			for (int i = 0; i < banks.Length; i++)
			{
				d[18 + banks[i]] = 1;
				int at = 512 + 6912 + i * 16384;
				for (int j = 0; j < 16384; j++)
				{
					d[at + j] = (byte)(banks[i] + 1);
				}
				if (banks[i] == 7)
				{
					code.CopyTo(d, at);
				}
			}
			return d;
		}

		/// <summary>
		/// A snapshot: registers I=0x3F, HL'..AF' 0x1111..0x4444, HL..BC 0x5555..0x7777, IY 0x8888,
		/// IX 0x9999, IFF2 on, R 0x12, AF 0xABCD, IM 1, border 4; each 16K bank filled with its
		/// number + 1, the code at 0x8000. A 48K one has 0x8000 on the stack at 0xFF00, a 128K one pages
		/// bank 3 at 0xC000 with SP 0xFF00 and PC 0x8000.
		/// </summary>
		static byte[] Snapshot(bool is128, byte[] code)
		{
			byte[] d = new byte[is128 ? 131103 : 49179];
			byte[] header = { 0x3F, 0x11, 0x11, 0x22, 0x22, 0x33, 0x33, 0x44, 0x44, 0x55, 0x55, 0x66, 0x66, 0x77, 0x77,
				0x88, 0x88, 0x99, 0x99, 4, 0x12, 0xCD, 0xAB, 0x00, 0xFF, 1, 4 };
			header.CopyTo(d, 0);
			int[] banks = is128 ? new[] { 5, 2, 3, 0, 1, 4, 6, 7 } : new[] { 5, 2, 0 };
			for (int i = 0; i < banks.Length; i++)
			{
				int at = i < 3 ? 27 + i * 16384 : 49183 + (i - 3) * 16384;
				for (int j = 0; j < 16384; j++)
				{
					d[at + j] = (byte)(banks[i] + 1);
				}
			}
			code.CopyTo(d, 27 + 16384);
			if (is128)
			{
				d[49179] = 0x00; d[49180] = 0x80;
				d[49181] = 0x13;
			}
			else
			{
				d[27 + 0xBF00] = 0x00; d[27 + 0xBF01] = 0x80;
			}
			return d;
		}

		/// <summary>
		/// A fresh machine given the file on its command line the way Main takes it: the
		/// arguments parsed, the extension and image checks, then LoadFile.
		/// </summary>
		static Z80 Start(string path)
		{
			Z80 cpu = Machine.Fresh();
			EmulatorHost.ParseArguments(new[] { path });
			string ext = Path.GetExtension(AppState.commandLineFile).ToLower();
			Assert.True(ext.EndsWith(StringDecryptor.Text87()) || ext.EndsWith(StringDecryptor.Text88()) || ext.EndsWith(StringDecryptor.Text89()));
			EmulatorHost.IsNextImage(AppState.commandLineFile);
			Emulator.LoadFile(AppState.commandLineFile);
			return cpu;
		}

		/// <summary>
		/// The frame's first pixel, on the border, or the one at the given offset.
		/// </summary>
		static uint BorderAfterFrame(int pixel = 0)
		{
			VideoMemory.ReclaimBlock();
			Emulator.Update();
			return ((uint*)VideoMemory.ReclaimBlock().ToPointer())[pixel];
		}

		static byte Bank(Z80 cpu, int bank, int offset)
		{
			return cpu.memory[bank * 16384 + offset];
		}

		[Fact]
		public void NexFileLoadsItsScreenBanksAndEntryBankAndRuns()
		{
			Z80 cpu = Start(Write("nex", StringDecryptor.Text87(), Nex(BorderTwo)));
			Assert.Equal(0xC000, cpu.PC);
			Assert.Equal(0xBFF0, cpu.SP);
			Assert.Equal(3, cpu.border);
			Assert.Equal(new[] { 14, 15 }, new[] { cpu.mmu[6], cpu.mmu[7] });
			Assert.Equal(0xAA, Bank(cpu, 5, 0));
			Assert.Equal(0xAA, Bank(cpu, 5, 6911));
			Assert.Equal(1, Bank(cpu, 0, 100));
			Assert.Equal(3, Bank(cpu, 2, 100));
			Assert.Equal(112, Bank(cpu, 111, 16383));
			Assert.Equal(0x3E, cpu.Fetch(0xC000));
			Assert.Equal(UlaColours[2], BorderAfterFrame());
		}

		[Fact]
		public void SnapshotsLoadRegistersMemoryAndPagingAndRun()
		{
			foreach (bool is128 in new[] { false, true })
			{
				Z80 cpu = Start(Write(is128 ? "s128" : "s48", is128 ? StringDecryptor.Text89() : StringDecryptor.Text88(), Snapshot(is128, BorderTwo)));
				Assert.Equal(new[] { 0x3F, 0x1111, 0x2222, 0x3333, 0x4444, 0x5555, 0x6666, 0x7777, 0x8888, 0x9999, 0x12, 0xABCD, 1, 4 },
					new[] { cpu.RegI, cpu.HLShadow, cpu.DEShadow, cpu.BCShadow, cpu.AFShadow, cpu.GetHL(), cpu.GetDE(), cpu.GetBC(),
						cpu.IYValue, cpu.IXValue, cpu.RegR, cpu.GetAF(), cpu.InterruptMode, cpu.border });
				Assert.True(cpu.iff1 && cpu.iff2);
				Assert.Equal(0x8000, cpu.PC);
				Assert.Equal(is128 ? 0xFF00 : 0xFF02, cpu.SP);
				Assert.Equal(6, cpu.Fetch(0x4000));
				Assert.Equal(0x3E, cpu.Fetch(0x8000));
				Assert.Equal(is128 ? 4 : 1, cpu.Fetch(0xC000));
				Assert.Equal(is128 ? 6 : 0, cpu.mmu[6]);
				if (is128)
				{
					Assert.Equal(new byte[] { 1, 2, 5, 7, 8 }, new[] { Bank(cpu, 0, 0), Bank(cpu, 1, 0), Bank(cpu, 4, 0), Bank(cpu, 6, 0), Bank(cpu, 7, 16383) });
				}
				Assert.Equal(UlaColours[2], BorderAfterFrame());
			}
		}

		[Fact]
		public void FilesWithTheRightExtensionButAWrongHeaderAreRefused()
		{
			byte[] truncated = Nex(BorderTwo);
			Array.Resize(ref truncated, truncated.Length - 1);
			byte[] shortNex = new byte[300];
			Encoding.ASCII.GetBytes("Next").CopyTo(shortNex, 0);
			byte[] badMode = Snapshot(false, BorderTwo);
			badMode[25] = 7;
			byte[] screenPaged = Snapshot(true, BorderTwo);
			screenPaged[49181] = 0x15;
			byte[][] files = { new byte[100], shortNex, truncated, badMode, screenPaged, new byte[0] };
			for (int i = 0; i < files.Length; i++)
			{
				Z80 cpu = Machine.Fresh();
				cpu.PC = 0x1234;
				cpu.memory[5 * 16384] = 0x77;
				Emulator.LoadFile(Write("bad" + i, StringDecryptor.Text87(), files[i]));
				Assert.Equal(0x1234, cpu.PC);
				Assert.Equal(0x77, cpu.memory[5 * 16384]);
			}
		}

		[Fact]
		public void ResetReloadsTheLoadedFile()
		{
			Z80 cpu = Start(Write("reset", StringDecryptor.Text87(), Nex(BorderTwo)));
			BorderAfterFrame();
			cpu.WriteByte(0x8000, 0x99);
			cpu.SetNextReg(0x57, 40, false, false);
			// Layer 2 on over the screen's red ink at (0, 0), red changed in the ULA palette
			cpu.OutPort(0x123B, 0x02, 0, Z80.PortAccess.Normal);
			foreach (int index in new[] { 2, 18 })
			{
				cpu.SetNextReg(0x40, index, false, false);
				cpu.SetNextReg(0x41, 0xFF, false, false);
			}
			Assert.NotEqual(UlaColours[2], BorderAfterFrame(32 * 640 + 64));
			Assert.NotEqual(UlaColours[2], BorderAfterFrame());
			Emulator.uiHasChanged = true;
			EmulatorHost.ResetMachine();
			Assert.False(Emulator.uiHasChanged);
			Assert.Equal(new[] { 0xC000, 0xBFF0, 3, 15 }, new[] { cpu.PC, cpu.SP, cpu.border, cpu.mmu[7] });
			Assert.Equal(3, cpu.Fetch(0x8000));
			Assert.Equal(UlaColours[2], BorderAfterFrame());
			Assert.Equal(UlaColours[2], BorderAfterFrame(32 * 640 + 64));
		}

		/// <summary>
		/// The program started with a NEX file on its command line runs the file's code.
		/// </summary>
		[Fact]
		public void MainRunsTheFileOnItsCommandLine()
		{
			string nex = Write("main", StringDecryptor.Text87(), Nex(BorderTwo));
			StartedProgram<StartProbe> started = new StartedProgram<StartProbe>(nex);
			started.WaitForFrames(5);
			int pc = started.Probe.ProgramCounter();
			Assert.True(started.Close(), "Main did not return");
			Assert.Equal(0xC004, pc);
		}
	}
}
