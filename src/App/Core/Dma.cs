using System;
using App.Config;

namespace App.Core
{
	/// <summary>
	/// The Next's DMA on port 0x6B (0x0B in its Z80 DMA mode, which moves one byte more), programmed
	/// through its write registers WR0-WR6: memory or I/O on each side, continuous or burst mode.
	/// </summary>
	public class Dma
	{
		private int[] pending = new int[0];
		private int pendingIndex;
		private int[] writeRegister = new int[7];
		private int portA, portB, length;
		private bool portAIsIO, portBIsIO;
		private int stepA = 1, stepB = 1;
		private bool aToB = true;
		private int mode = 1;
		private bool autoRestart;
		private int prescaler;
		private bool z80Mode;

		private bool enabled;
		private int source, destination, counter, remaining;
		private int burstWait;
		private int lastCycles;
		private int readMask = 0x7F;
		private int[] readBack = new int[0];
		private int readIndex;

		/// <summary>
		/// Moves at most maxUnits bytes; non-zero while a continuous transfer still holds the CPU.
		/// </summary>
		public int Step(int maxUnits)
		{
			if (!enabled)
			{
				return 0;
			}
			if (mode == 2 && prescaler > 0)
			{
				int now = Emulator.cpu.cycles;
				burstWait -= now >= lastCycles ? now - lastCycles : now;
				lastCycles = now;
				if (burstWait > 0)
				{
					return 0;
				}
				burstWait += prescaler * 4;
				maxUnits = 1;
			}
			for (int i = 0; i < maxUnits && remaining > 0; i++)
			{
				int value = (aToB ? portAIsIO : portBIsIO) ? Emulator.cpu.InPort(source) : Emulator.cpu.ReadByte(source);
				if (aToB ? portBIsIO : portAIsIO)
				{
					Emulator.cpu.OutPort(destination, value, 0, Z80.PortAccess.Normal);
				}
				else
				{
					Emulator.cpu.WriteByte(destination, (byte)value);
				}
				source = (source + (aToB ? stepA : stepB)) & 0xFFFF;
				destination = (destination + (aToB ? stepB : stepA)) & 0xFFFF;
				counter++;
				remaining--;
			}
			if (remaining > 0)
			{
				return mode == 2 && prescaler > 0 ? 0 : remaining;
			}
			if (autoRestart)
			{
				Load();
				return 0;
			}
			enabled = false;
			return 0;
		}

		public bool WritePort(int port, int value)
		{
			if ((port & 0xFF) != 0x6B && (port & 0xFF) != 0x0B)
			{
				return false;
			}
			z80Mode = (port & 0xFF) == 0x0B;
			if (pendingIndex < pending.Length)
			{
				Follow(pending[pendingIndex++], value);
				return true;
			}
			if ((value & 0x80) == 0)
			{
				if ((value & 3) != 0)
				{
					// WR0: direction and what follows
					aToB = (value & 4) != 0;
					Expect(value, new[] { 8, 0x10, 0x20, 0x40 }, new[] { 0, 1, 2, 3 });
				}
				else if ((value & 7) == 4)
				{
					// WR1: port A
					portAIsIO = (value & 8) != 0;
					stepA = Increment(value);
					Expect(value, new[] { 0x40 }, new[] { 4 });
				}
				else if ((value & 7) == 0)
				{
					// WR2: port B
					portBIsIO = (value & 8) != 0;
					stepB = Increment(value);
					Expect(value, new[] { 0x40 }, new[] { 5 });
				}
			}
			else if ((value & 3) == 0)
			{
				// WR3: enable, mask and match bytes
				Expect(value, new[] { 8, 0x10 }, new[] { 7, 7 });
				if ((value & 0x40) != 0)
				{
					enabled = true;
				}
			}
			else if ((value & 3) == 1)
			{
				// WR4: mode and port B address
				mode = (value >> 5) & 3;
				Expect(value, new[] { 4, 8 }, new[] { 8, 9 });
			}
			else if ((value & 7) == 2)
			{
				// WR5
				autoRestart = (value & 0x20) != 0;
			}
			else
			{
				Command(value);
			}
			return true;
		}

		public bool ReadPort(int port, bool live, ref int value)
		{
			if ((port & 0xFF) != 0x6B && (port & 0xFF) != 0x0B)
			{
				return false;
			}
			if (readBack.Length == 0)
			{
				value = Status();
				return true;
			}
			value = readBack[readIndex];
			if (live)
			{
				readIndex = (readIndex + 1) % readBack.Length;
			}
			return true;
		}

		private static int Increment(int value)
		{
			switch ((value >> 4) & 3)
			{
				case 0:
					return -1;
				case 1:
					return 1;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Queues the bytes a register's flag bits announce: the flag masks and what each fills.
		/// </summary>
		private void Expect(int value, int[] flags, int[] fields)
		{
			int[] follow = new int[flags.Length];
			int count = 0;
			for (int i = 0; i < flags.Length; i++)
			{
				if ((value & flags[i]) != 0)
				{
					follow[count++] = fields[i];
				}
			}
			Array.Resize(ref follow, count);
			pending = follow;
			pendingIndex = 0;
		}

		private void Follow(int field, int value)
		{
			switch (field)
			{
				case 0:
					portA = (portA & 0xFF00) | value;
					break;
				case 1:
					portA = (portA & 0xFF) | value << 8;
					break;
				case 2:
					length = (length & 0xFF00) | value;
					break;
				case 3:
					length = (length & 0xFF) | value << 8;
					break;
				case 4:
					// port A timing byte
					break;
				case 5:
					// port B timing byte; bit 5 announces the prescaler
					if ((value & 0x20) != 0)
					{
						Array.Resize(ref pending, pending.Length + 1);
						pending[pending.Length - 1] = 6;
					}
					break;
				case 6:
					prescaler = value;
					break;
				case 7:
					// mask and match bytes
					break;
				case 8:
					portB = (portB & 0xFF00) | value;
					break;
				case 9:
					portB = (portB & 0xFF) | value << 8;
					break;
				case 10:
					readMask = value & 0x7F;
					break;
			}
		}

		private void Command(int value)
		{
			switch (value)
			{
				case 0xC3:
					// reset
					enabled = false;
					autoRestart = false;
					prescaler = 0;
					stepA = stepB = 1;
					portAIsIO = portBIsIO = false;
					readMask = 0x7F;
					break;
				case 0xCF:
					Load();
					break;
				case 0xD3:
					// continue: the counter starts again, the addresses go on
					counter = 0;
					remaining = length + (z80Mode ? 1 : 0);
					break;
				case 0x87:
					enabled = true;
					lastCycles = Emulator.cpu.cycles;
					burstWait = 0;
					break;
				case 0x83:
					enabled = false;
					break;
				case 0xBB:
					Expect(0x80, new[] { 0x80 }, new[] { 10 });
					break;
				case 0xBF:
					readBack = new[] { Status() };
					readIndex = 0;
					break;
				case 0xA7:
					int[] all = { Status(), counter & 0xFF, counter >> 8, source & 0xFF, source >> 8, destination & 0xFF, destination >> 8 };
					readBack = new int[0];
					for (int i = 0; i < 7; i++)
					{
						if ((readMask & 1 << i) != 0)
						{
							Array.Resize(ref readBack, readBack.Length + 1);
							readBack[readBack.Length - 1] = all[i];
						}
					}
					readIndex = 0;
					break;
			}
		}

		/// <summary>
		/// LOAD: the source and destination addresses from the two ports, the counter cleared.
		/// </summary>
		private void Load()
		{
			source = aToB ? portA : portB;
			destination = aToB ? portB : portA;
			counter = 0;
			remaining = length + (z80Mode ? 1 : 0);
		}

		private int Status()
		{
			return 0x1A | (remaining > 0 ? 0x20 : 0) | (counter > 0 ? 1 : 0);
		}
	}
}
