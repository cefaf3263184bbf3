/*
 * Models the Z80N machine around the instruction core: a 4 MB unmanaged memory block, an
 * eight-slot MMU that maps 8K logical pages to physical banks, and dispatch for ports and Next
 * registers. CPU reads and writes go through the debugger break tables and plug-in hooks first,
 * then Layer 2 mapping, then the MMU. Slots mapped to 255 read from the boot ROM and drop writes.
 * Port and Next register accesses follow the same order: plug-in hooks, then the registers handled
 * here, then a chain of device handlers where the first one to claim the access ends it.
 */
using System;
using System.Runtime.InteropServices;
using App.Config;

namespace App.Core
{
	/// <summary>
	/// The Z80N machine: physical memory, the MMU, ports and Next registers around the instruction
	/// core (Z80.Execute.cs).
	/// </summary>
	public unsafe partial class Z80
	{
		public enum InterruptSource
		{
			LineInterrupt,
			Uart0Rx,
			Uart1Rx,
			Ctc0,
			Ctc1,
			Ctc2,
			Ctc3,
			Ctc4,
			Ctc5,
			Ctc6,
			Ctc7,
			FrameInterrupt,
			Uart0Tx,
			Uart1Tx
		}

		public enum PortAccess
		{
			Normal,
			Debug
		}

		/// <summary>
		/// One command line option as a plug-in reads it.
		/// </summary>
		public class CliOption
		{
			public Func<object> Value;
		}

		/// <summary>
		/// 4 MB of physical space. The first 2 MB is RAM.
		/// </summary>
		public const int MemorySize = 0x400000;
		public const int RamSize = 0x200000;
		public const int SpriteRam = 0x3F0000;

		public int cycles;
		public int frameDone;
		public int cpuSpeedMultiplier = 1;
		public int speedMode;
		public int lastPort;
		public int lastPortValue;
		/// <summary>
		/// Holds the 8K bank number for each 8K logical slot, where the slot is address &gt;&gt;
		/// 13. The value 255 stands for the ROM.
		/// </summary>
		public int[] mmu = new int[8];
		public byte* memory;
		public ChannelBank channels;
		public byte[] nextRegs = new byte[256];
		public int nextRegSelect;
		public int border;
		public CliOption[] CliOptions;
		public IBufferSink[] ay = new IBufferSink[] { SoundFactory.Create(), SoundFactory.Create(), SoundFactory.Create() };
		public int aySelected;
		public int ayRegister;
		public bool beeper;

		public Z80()
		{
			// AllocHGlobal does not zero what it returns, so the block is cleared explicitly.
			memory = (byte*)Marshal.AllocHGlobal(MemorySize).ToPointer();
			Fill(memory, 0, MemorySize);
			channels = new ChannelBank(this);
			CliOptions = new CliOption[]
			{
				new CliOption { Value = () => AppState.fastMode },
				new CliOption { Value = () => AppState.fastLoadTrap }
			};
			Reset();
		}

		public void Reset()
		{
			PC = 0;
			SP = 0xFFFF;
			iff1 = iff2 = false;
			halted = false;
			InterruptMode = 0;
			RegI = RegR = 0;
			SetAF(0xFFFF);
			cycles = 0;
			frameDone = 0;
			callStack.Clear();
			Array.Clear(nextRegs, 0, nextRegs.Length);
			foreach (IBufferSink chip in ay)
			{
				// a frame's samples: two per line of the longest (312-line) frame
				chip.SetOutput(new byte[1248], 31200);
				chip.SetStereoMode(ChannelId.ABC);
				chip.Reset();
			}
			// Registers 0 and 1 are written directly because SetNextReg ignores registers below 2.
			nextRegs[0] = 8;
			nextRegs[1] = 0x32;
			Emulator.lineInterruptControl = Emulator.lineInterruptLine = 0;
			// Speed mode 0 gives a CPU speed multiplier of 1.
			SetNextReg(0x07, 0, false, false);
			for (int slot = 0; slot < 8; slot++)
			{
				// Slots 0 and 1 map to the ROM. Slots 2 to 7 get banks 10, 11, 4, 5, 0 and 1, so
				// slot 2 starts at physical 10 * 8192 = 0x14000.
				SetNextReg(0x50 + slot, slot < 2 ? 255 : new[] { 10, 11, 4, 5, 0, 1 }[slot - 2], false, false);
			}
		}

		/// <summary>
		/// Saved by BeginStep and restored by EndStep, so the two calls must pair. A second
		/// BeginStep before EndStep would save false.
		/// </summary>
		private bool debugOnBeforeStep;

		/// <summary>
		/// A debugger step runs with the memory breakpoints off, so the step itself cannot stop
		/// on them again; EndStep puts back what was set before.
		/// </summary>
		public void BeginStep()
		{
			debugOnBeforeStep = Emulator.DebugOn;
			Emulator.DebugOn = false;
		}

		public void EndStep()
		{
			Emulator.DebugOn = debugOnBeforeStep;
		}

		public void Fill(byte[] a, byte v, int start, int count)
		{
			for (int i = start; i < start + count; i++)
			{
				a[i] = v;
			}
		}

		public static void Fill(byte* p, byte v, int count)
		{
			for (int i = 0; i < count; i++)
			{
				p[i] = v;
			}
		}

		/// <summary>
		/// The physical address behind a logical one, or -1 for the ROM.
		/// </summary>
		public int Physical(int address)
		{
			int bank = mmu[(address >> 13) & 7];
			// Example: address 0xC123 is in slot 6. With mmu[6] = 14 it maps to 14 * 8192 + 0x0123
			// = 0x1C123.
			return bank == 255 ? -1 : bank * 8192 + (address & 8191);
		}

		/// <summary>
		/// Where a CPU access lands: Layer 2's mapping (enable 4 for reads, 1 for writes) before
		/// the MMU; -1 for the ROM.
		/// </summary>
		private int Mapped(int address, int layer2Enable)
		{
			int physical = Emulation.Layer2Physical(address, layer2Enable);
			return physical < 0 ? Physical(address) : physical;
		}

		public byte Fetch(int address)
		{
			int physical = Mapped(address & 0xFFFF, 4);
			// The ROM is indexed by address & 0x3FFF, so any slot mapped to 255 sees the same 16K.
			// Fetch itself skips breakpoints and hooks.
			return physical < 0 ? Bootstrap.Rom[address & 0x3FFF] : memory[physical];
		}

		public byte ReadByte(int address)
		{
			address &= 0xFFFF;
			if (Emulator.DebugOn && Emulator.breakReads[address] != 0)
			{
				Emulator.BreakAt();
			}
			int value = 0;
			// The hook's value is used only when PluginManager.Read returns true. Otherwise the
			// read falls through to memory.
			if (global::Globals.MemoryReadHooks[address] != null && PluginManager.Read(global::Globals.MemoryReadHooks[address], address, ref value))
			{
				return (byte)value;
			}
			return Fetch(address);
		}

		public void WriteByte(int address, byte value)
		{
			address &= 0xFFFF;
			if (Emulator.DebugOn && Emulator.breakWrites[address] != 0)
			{
				Emulator.BreakAt();
			}
			if (global::Globals.MemoryWriteHooks[address] != null && PluginManager.Write(global::Globals.MemoryWriteHooks[address], address, value))
			{
				return;
			}
			// Writes to a ROM-mapped slot are dropped.
			int physical = Mapped(address, 1);
			if (physical >= 0)
			{
				memory[physical] = value;
			}
		}

		public int ReadWord(int address)
		{
			// The word is little-endian. At 0xFFFF the second byte wraps to address 0 through
			// ReadByte's mask.
			return ReadByte(address) | ReadByte(address + 1) << 8;
		}

		public object GetMemoryBlock(int address)
		{
			return mmu[(address >> 13) & 7];
		}

		public int InPort(int port)
		{
			lastPort = port & 0xFFFF;
			// CPU IN instructions read live, so device side effects take place.
			lastPortValue = ReadPort(port, true);
			return lastPortValue;
		}

		/// <summary>
		/// The value a port reads; side effects (such as advancing a read pointer) only when live.
		/// </summary>
		public int ReadPort(int port, bool live)
		{
			port &= 0xFFFF;
			int value = 0xFF;
			// Hooks are consulted only on live reads, so debugger peeks never reach plug-ins.
			if (live && global::Globals.PortReadHooks[port] != null && PluginManager.Read(global::Globals.PortReadHooks[port], port, ref value))
			{
				return value & 0xFF;
			}
			if (port == 0x243B)
			{
				return nextRegSelect;
			}
			if (port == 0x253B)
			{
				return GetNextReg(nextRegSelect, live);
			}
			if (port == 0xFFFD)
			{
				return ay[aySelected].ReadRegister(ayRegister);
			}
			// The || chain short-circuits: the first handler that returns true supplies the value,
			// so the order of the handlers decides which one owns a shared port.
			if (Emulation.ReadPort(port, live, ref value) || InputDispatcher.ReadPort(port, ref value) || SdCardPorts.ReadPort(port, live, ref value)
				|| Uart.ReadPort(port, live, ref value) || channels.ReadPort(port, ref value) || Emulator.dma.ReadPort(port, live, ref value))
			{
				return value & 0xFF;
			}
			// A port that no handler claims reads 0xFF.
			return 0xFF;
		}

		public void OutPort(int port, int value, int extra, PortAccess access)
		{
			port &= 0xFFFF;
			value &= 0xFF;
			lastPort = port;
			lastPortValue = value;
			// lastPort and lastPortValue are recorded even when a plug-in takes the write.
			if (global::Globals.PortWriteHooks[port] != null && PluginManager.Write(global::Globals.PortWriteHooks[port], port, (byte)value))
			{
				return;
			}
			if (port == 0x243B)
			{
				nextRegSelect = value;
			}
			else if (port == 0x253B)
			{
				SetNextReg(nextRegSelect, value, false, false);
			}
			else if (port == 0xFFFD)
			{
				// 1xx111nn picks AY 3 - nn (nn = 3, 2, 1), anything else is a register number
				if ((value & 0x9C) == 0x9C && (value & 3) != 0)
				{
					// Example: 0xFF matches the pattern with nn = 3 and selects AY 0. 0xFD has nn
					// = 1 and selects AY 2.
					aySelected = 3 - (value & 3);
				}
				else
				{
					// Only the low 4 bits are kept, so the register number is 0 to 15.
					ayRegister = value & 0x0F;
				}
			}
			else if (port == 0xBFFD)
			{
				ay[aySelected].WriteRegister(ayRegister, (byte)value);
			}
			else if (port == 0x7FFD)
			{
				// 128K paging: bits 0-2 the 16K bank at 0xC000
				mmu[6] = (value & 7) * 2;
				// Each 16K bank is two 8K banks. Value 5 puts banks 10 and 11 in slots 6 and 7.
				mmu[7] = (value & 7) * 2 + 1;
			}
			else
			{
				// Even ports set the border and beeper, then still fall through to the device
				// chain.
				if ((port & 1) == 0)
				{
					border = value & 7;
					beeper = (value & 0x10) != 0;
				}
				// The first device that returns true stops the chain.
				bool handled = Emulation.WritePort(port, value) || SdCardPorts.WritePort(port, value) || Uart.WritePort(port, value)
					|| channels.WritePort(port, value) || Emulator.dma.WritePort(port, value);
			}
		}

		public int GetNextReg(int reg, bool live)
		{
			reg &= 0xFF;
			int value = 0;
			if (live && global::Globals.NextRegReadHooks[reg] != null && PluginManager.Read(global::Globals.NextRegReadHooks[reg], reg, ref value))
			{
				return value & 0xFF;
			}
			if (reg == 0x22)
			{
				// Only bits 7 and 2-0 of the control value read back.
				return Emulator.lineInterruptControl & 0x87;
			}
			if (reg == 0x1E || reg == 0x1F)
			{
				// The raster line is split across two registers: 0x1E returns the high bits and
				// 0x1F the low 8 bits.
				return reg == 0x1E ? VideoMemory.RasterLine >> 8 : VideoMemory.RasterLine & 0xFF;
			}
			if (reg >= 0x50 && reg <= 0x57)
			{
				return mmu[reg - 0x50];
			}
			if (Emulation.ReadNextReg(reg, ref value) || Emulator.tbblue.ReadNextReg(reg, ref value))
			{
				return value & 0xFF;
			}
			// Any register no handler answers returns the last value written to it.
			return nextRegs[reg];
		}

		public void SetNextReg(int reg, int value, bool fromCopper, bool live)
		{
			reg &= 0xFF;
			value &= 0xFF;
			// Hooks run before the filter below, so a plug-in still sees writes to registers 0 and
			// 1.
			if (global::Globals.NextRegWriteHooks[reg] != null && PluginManager.Write(global::Globals.NextRegWriteHooks[reg], reg, (byte)value))
			{
				return;
			}
			if (reg < 0x02)
			{
				return;
			}
			// The value is stored before the switch, so GetNextReg's fallback returns it even for
			// registers a device handles.
			nextRegs[reg] = (byte)value;
			switch (reg)
			{
				case 0x07:
					speedMode = value & 3;
					// Speed modes 0 to 3 give multipliers of 1, 2, 4 and 8.
					cpuSpeedMultiplier = 1 << speedMode;
					break;
				case 0x08:
					// bit 5: AY stereo ACB instead of ABC
					foreach (IBufferSink chip in ay)
					{
						chip.SetStereoMode((value & 0x20) != 0 ? ChannelId.ACB : ChannelId.ABC);
					}
					break;
				case 0x22:
					Emulator.lineInterruptControl = (Emulator.lineInterruptControl & 0x80) | (value & 7);
					Emulator.lineInterruptLine = (Emulator.lineInterruptLine & 0xFF) | (value & 1) << 8;
					break;
				case 0x23:
					// Keeps bit 8, which comes from register 0x22, and replaces the low byte.
					Emulator.lineInterruptLine = (Emulator.lineInterruptLine & 0x100) | value;
					break;
				case 0x50:
				case 0x51:
				case 0x52:
				case 0x53:
				case 0x54:
				case 0x55:
				case 0x56:
				case 0x57:
					mmu[reg - 0x50] = value;
					break;
				default:
					// Other registers go to the emulation core first, then tbblue. The first one
					// to return true takes the write.
					bool handled = Emulation.WriteNextReg(reg, value) || Emulator.tbblue.WriteNextReg(reg, value);
					break;
			}
		}
	}
}
