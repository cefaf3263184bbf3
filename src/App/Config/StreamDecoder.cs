using App.Core;

namespace App.Config {
	/// <summary>
	/// Ring of 1024 two-byte slots; all state is static, so every instance shares one buffer and
	/// one read position.
	/// </summary>
	public class StreamDecoder {

		public const int BufferLength = 2048;
		/// <summary>
		/// BufferMask wraps byte indices; SlotMask wraps slot indices, so byte index = slot * 2
		/// (slot 1023 reads bytes 2046 and 2047).
		/// </summary>
		public const int BufferMask = 2047;
		public const int SlotMask = 1023;

		public static int WriteIndex;    // point to next byte/word to be written
		public static int Cursor;     // point to next byte/word to be read

		public StreamDecoder() {
			Reset();
		}

		public void Reset() {
			RawBytes = new byte[BufferLength];    // 2K fixed size
			DirtyFlags = new bool[BufferLength / 2];    // Flag if buffer has been written

			// Every byte starts as 0xff; the loop visits each flag twice because two bytes share
			// one slot flag.
			for(int i = 0; i < BufferLength; i++) {
				RawBytes[i] = 0xff;
				DirtyFlags[i / 2] = false;
			}

			WriteIndex = 0;
			Cursor = 0;

			Mode = PlayState.Simple;

			PendingStart = false;
			CurrentLine = -1;
			Accumulator = 0;
			PreviousLine = 10000;
		}

		public void Release() {
			RawBytes = null;
			DirtyFlags = null;
		}

		/// <summary>
		/// Low 11 bits set the write position; bits 14 and up pick the mode, e.g. 0x4010 selects
		/// Realtime and writes at byte 16.
		/// </summary>
		public void SetControl(int val) {
			WriteIndex = val & BufferMask;

			switch((val >> 14) & 0xff) {
				case 0:
					Mode = PlayState.Simple;
					Cursor = 0;
					break;
				case 1:
					Mode = PlayState.Realtime;
					Cursor = 0;
					break;
				case 2:
					Mode = PlayState.Vsync;
					break;
				case 3:
					Mode = PlayState.UartTime;
					break;
			}
		}

		public void WriteByte(byte b) {
			RawBytes[WriteIndex] = b;
			// Marks the slot holding this byte, so Advance can start reading it even after only
			// one of its two bytes is written.
			DirtyFlags[WriteIndex >> 1] = true;
			WriteIndex = (WriteIndex + 1) & BufferMask;
		}

		public void WriteAt(int addr, byte b) {

			addr &= BufferMask;
			RawBytes[addr] = b;
			DirtyFlags[addr >> 1] = true;
		}

		public byte ReadByte(int addr) {
			addr &= BufferMask;
			return RawBytes[addr];
		}
		public bool IsFlagged(int addr) {
			return DirtyFlags[addr >> 1];
		}
		/// <summary>
		/// High byte first would be read back swapped: Advance treats the first byte of a slot as
		/// the high half.
		/// </summary>
		public void WriteWord(int val) {
			WriteByte((byte)(val & 0xff));
			WriteByte((byte)((val >> 8) & 0xff));
		}

		/// <summary>
		/// The copper's Next registers 0x60 to 0x64.
		/// </summary>
		public bool WriteNextReg(int reg, int value) {
			switch(reg) {
				case 0x60:
				case 0x63:
					WriteByte((byte)value);
					return true;
				case 0x61:
					WriteIndex = (WriteIndex & 0x700) | value;
					return true;
				case 0x62:
					SetControl(value << 8 | (WriteIndex & 0xff));
					return true;
			}
			return false;
		}

		public bool ReadNextReg(int reg, ref int value) {
			switch(reg) {
				case 0x61:
					value = WriteIndex & 0xff;
					return true;
				case 0x62:
					value = (int)Mode << 6 | (WriteIndex >> 8) & 7;
					return true;
			}
			return false;
		}

		public void Advance(int delta, int match) {
			// Scale the budget by the CPU speed, so the list keeps to the raster at any speed
			switch(Emulator.cpu.cpuSpeedMultiplier) {
				case 1:
					delta *= 8;
					break;
				case 2:
					delta *= 4;
					break;
				case 4:
					delta *= 2;
					break;
				case 8:
					delta = delta;
					break;
				default:
					break;
			}

			if(Mode == PlayState.Simple) {
				return;
			}

			// Cursor is a slot index here, matching DirtyFlags, which has one flag per slot.
			if(!DirtyFlags[Cursor]) {
				// No data to read
				Emulator.stateLabel = "No comms:" + Cursor;
				Emulator.stateLabelDirty = true;
				return;
			}


			// Work out the raster line the list compares with
			int raster = VideoMemory.RasterLine - (VideoMemory.FirstDisplayLine - 1) + VideoMemory.ScrollY;
			while(raster < 0) {
				raster += VideoMemory.LinesPerFrame;
			}
			while(raster > VideoMemory.LinesPerFrame) {
				raster -= VideoMemory.LinesPerFrame;
			}

			// The raster going backwards in UartTime means a new frame, so playback restarts at
			// slot 0.
			if(PreviousLine > raster && Mode == PlayState.UartTime)
				Cursor = 0;

			PreviousLine = raster;

			if(CurrentLine != raster) {
				Accumulator = 0;
				CurrentLine = raster;
				PendingStart = true;
			}

			Accumulator += delta;

			if((Mode == PlayState.Waiting || Mode == PlayState.UartTime) && PendingStart) {
				PendingStart = false;
				if(CurrentLine == 0)
					Mode = PlayState.UartTime;
			}

			while(delta > 0) {
				// Each slot holds a big-endian word: top bit set means raster match, clear means
				// a Next register write.
				int hi = RawBytes[Cursor * 2];
				int lo = RawBytes[1 + Cursor * 2];

				int info = (hi << 8) + lo;


				// Check top bit of this two byte block
				if((info & 0x8000) != 0) {
					// This is a raster match word
					int line = info & 0x1ff;
					// A marker for another line stops consumption and leaves the cursor on it for
					// a later call.
					if(line != CurrentLine) {
						// Mismatch so we are finished
						return;
					}

					// Calculate how far through the row we should show
					float horizontal = (info >> 9) & 0x3f;
					float rowTime = (float)Accumulator / (float)VideoMemory.GetStride();

					// Field 0..63 over 56 gives a fraction of a line; e.g. 28 waits until
					// Accumulator reaches half the stride.
					if(((horizontal) / 56.0f) > rowTime) {
						return;
					}

					// The line is reached: go on to the next word
					if(Emulator.rasterShow)
						VideoMemory.FrameCounter |= 0xff0000ff;
				} else {
					// This is a register write word
					int register = (info >> 8) & 0x7f;
					int value = (info) & 0xff;

					// Write the Next register
					Emulator.cpu.SetNextReg(register, value, false, true);
				}

				// The word is now consumed
				Cursor++;
				Cursor &= SlotMask;
				if(Cursor == 0) {
					if(Mode == PlayState.UartTime) {
						Mode = PlayState.UartTime;
						return;
					}
				}

				// Each consumed slot costs two bytes of the scaled budget.
				delta -= 2;
				Accumulator += 2;
			}
		}

		public static byte[] RawBytes = new byte[BufferLength];
		public static bool[] DirtyFlags = new bool[BufferLength / 2];

		public static PlayState Mode = PlayState.Simple;

		public static bool PendingStart = false;
		public static int CurrentLine = -1;
		public static int Accumulator = 0;
		public static int PreviousLine = 10000;

		public static int StepSize = -1;
	}
}
