/*
 * Builds Z80 programs from small byte builders, loads them at 0x8000 with a HALT appended, then
 * runs `Emulator.Update` for a few frames and copies the last frame out of `VideoMemory`.
 * Assertions read either raw frame indexes, which include the border, or display pixels through
 * `At`, which maps 256 × 192 coordinates onto the doubled 640-wide lines. Each test begins with
 * `Machine.Fresh`, and later `Run` calls add to the memory and registers left by earlier ones. One
 * test turns the render thread on and requires its frames to equal those drawn directly.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using App.Config;
using App.Core;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// Programs run through the CPU draw into the frame the emulator hands to the window (640 × 256
	/// ARGB: 32 border lines, 192 display lines, 32 border lines; 320 pixels a line drawn twice).
	/// </summary>
	[Collection("Machine")]
	public class VideoTests
	{
		/// <summary>
		/// Full-intensity ARGB colours.
		/// </summary>
		const uint Black = 0xFF000000, Red = 0xFFFF0000, Green = 0xFF00FF00, Blue = 0xFF0000FF, Cyan = 0xFF00FFFF, Yellow = 0xFFFFFF00;
		/// <summary>
		/// ULA colours, whose channels sit at 0xB6 rather than 0xFF.
		/// </summary>
		const uint UlaRed = 0xFFB60000, UlaBlue = 0xFF0000B6, UlaYellow = 0xFFB6B600, UlaGreen = 0xFF00B600;

		/// <summary>
		/// The four-byte ED 91 instruction with the register number and value as operands.
		/// </summary>
		static byte[] Reg(int reg, int value) { return new byte[] { 0xED, 0x91, (byte)reg, (byte)value }; }
		/// <summary>
		/// `LD BC,port` (low byte first), `LD A,value`, `OUT (C),A`.
		/// </summary>
		static byte[] Out(int port, int value) { return new byte[] { 0x01, (byte)port, (byte)(port >> 8), 0x3E, (byte)value, 0xED, 0x79 }; }
		/// <summary>
		/// `LD A,value`, `LD (address),A`.
		/// </summary>
		static byte[] Poke(int address, int value) { return new byte[] { 0x3E, (byte)value, 0x32, (byte)address, (byte)(address >> 8) }; }

		/// <summary>LDIR a value over count bytes.</summary>
		static byte[] Fill(int address, int count, int value)
		{
			// `LD HL` and `LD (HL)` store the first byte, and `LDIR` with `DE` one ahead copies it
			// forward. For count 256, `BC` = 255 copies plus the first store make 256 bytes.
			return new byte[] { 0x21, (byte)address, (byte)(address >> 8), 0x36, (byte)value, 0x11, (byte)(address + 1), (byte)((address + 1) >> 8),
				0x01, (byte)(count - 1), (byte)((count - 1) >> 8), 0xED, 0xB0 };
		}

		/// <summary>OUT the same value count (1..256) times.</summary>
		static byte[] Stream(int port, int value, int count)
		{
			// `D` = (byte)count, so 256 becomes 0 and `DEC D` wraps, giving 256 outputs. `JR NZ`
			// -5 returns to the `OUT`.
			return new byte[] { 0x01, (byte)port, (byte)(port >> 8), 0x3E, (byte)value, 0x16, (byte)count, 0xED, 0x79, 0x15, 0x20, 0xFB };
		}

		static byte[] Sprite(params int[] attributes)
		{
			// Each attribute becomes one `OUT` to port 0x57, in the order given.
			return attributes.SelectMany(a => Out(0x57, a)).ToArray();
		}

		static void Run(params byte[][] parts)
		{
			// Clearing `halted` lets the next `Emulator.Update` execute the freshly loaded
			// program.
			Machine.Load(0x8000, parts.SelectMany(p => p).Concat(new byte[] { 0x76 }).ToArray());
			Emulator.cpu.halted = false;
		}

		/// <summary>
		/// Runs frames and returns the last one the emulator handed out.
		/// </summary>
		static unsafe uint[] Frames(int count)
		{
			// Only the block reclaimed after the last update is kept and copied.
			VideoMemory.RecycleBlocks();
			IntPtr block = IntPtr.Zero;
			for (int i = 0; i < count; i++)
			{
				Emulator.Update();
				block = VideoMemory.ReclaimBlock();
			}
			uint[] frame = new uint[640 * 256];
			uint* pixels = (uint*)block.ToPointer();
			for (int i = 0; i < frame.Length; i++)
			{
				frame[i] = pixels[i];
			}
			return frame;
		}

		/// <summary>A pixel of the 256 × 192 display area.</summary>
		static uint At(uint[] frame, int x, int y)
		{
			// Display (x, y) sits at line y + 32 and column (x + 32) × 2. For example (100, 50)
			// gives 82 × 640 + 264 = 52744, and both copies of the doubled pixel must match.
			Assert.Equal(frame[(y + 32) * 640 + (x + 32) * 2], frame[(y + 32) * 640 + (x + 32) * 2 + 1]);
			return frame[(y + 32) * 640 + (x + 32) * 2];
		}

		/// <summary>
		/// Border red; ULA pixels (0..3, 0) blue ink on yellow paper, cell (12, 6) yellow paper;
		/// Layer 2 visible with rows 0 and 50 transparent but (100, 50) green; a 16 × 16 red
		/// sprite at (160, 100).
		/// </summary>
		static byte[][] Picture()
		{
			// Layer 2 rows are written at row × 256 while port 0x123B holds 0x07, then it is set
			// back to 0x02. The 0xE3 fills are the rows the summary calls transparent.
			return new[]
			{
				Out(0xFE, 2), Poke(0x4000, 0xF0), Poke(0x5800, 0x31), Poke(0x58CC, 0x30), Poke(0x58CB, 0x30),
				Out(0x123B, 0x07), Fill(0x0000, 256, 0xE3), Fill(50 * 256, 256, 0xE3), Poke(50 * 256 + 100, 0x1C), Out(0x123B, 0x02),
				Out(0x303B, 0), Stream(0x5B, 0xE0, 256), Out(0x303B, 0), Sprite(192, 132, 0, 0x80), Reg(0x15, 1)
			};
		}

		[Fact]
		public void ProgramDrawsBorderUlaLayer2AndSprite()
		{
			Machine.Fresh();
			Run(Picture());
			uint[] frame = Frames(2);
			Assert.Equal(UlaRed, frame[10 * 640 + 10]);
			Assert.Equal(UlaRed, frame[100 * 640 + 630]);
			Assert.Equal(UlaBlue, At(frame, 0, 0));
			Assert.Equal(UlaYellow, At(frame, 4, 0));
			Assert.Equal(Green, At(frame, 100, 50));
			Assert.Equal(UlaYellow, At(frame, 101, 50));
			Assert.Equal(Black, At(frame, 101, 49));
			Assert.Equal(Red, At(frame, 160, 100));
			// The 16 × 16 sprite covers x 160..175 and y 100..115, so (176, 105) and (165, 116)
			// lie just outside it.
			Assert.Equal(Red, At(frame, 175, 115));
			Assert.Equal(Black, At(frame, 176, 105));
			Assert.Equal(Black, At(frame, 165, 116));
		}

		[Fact]
		public void ClipWindowsAndScrollOffsetsCutAndMoveLayers()
		{
			Machine.Fresh();
			// Everything from `Picture` stays, and more is added. After `Reg(0x16, 10)`, the green
			// byte at 100 shows at x 90, and the one poked at 110 would land at 100, beyond the
			// first window's right edge of 95, so ULA paper shows there. The second window stops
			// sprites after display x 167.
			Run(Picture().Concat(new[]
			{
				Out(0x123B, 0x07), Poke(50 * 256 + 110, 0x1C), Out(0x123B, 0x02), Poke(0x4001, 0xFF), Poke(0x5801, 0x01), Poke(0x58CD, 0x30),
				Reg(0x16, 10), Reg(0x1C, 1), Reg(0x18, 0), Reg(0x18, 95), Reg(0x18, 40), Reg(0x18, 191),
				Reg(0x26, 8), Reg(0x1C, 2), Reg(0x19, 0), Reg(0x19, 167), Reg(0x19, 0), Reg(0x19, 191)
			}).ToArray());
			uint[] frame = Frames(2);
			Assert.Equal(Green, At(frame, 90, 50));
			Assert.Equal(UlaYellow, At(frame, 100, 50));
			Assert.Equal(UlaYellow, At(frame, 91, 50));
			Assert.Equal(UlaBlue, At(frame, 0, 0));
			Assert.Equal(Red, At(frame, 167, 105));
			Assert.Equal(Black, At(frame, 168, 105));
		}

		[Fact]
		public void LayerOrderTransparencyPalettesAndFlash()
		{
			Machine.Fresh();
			// Sprite attributes 52, 42 put the sprite at display (20, 10), since sprite
			// coordinates run 32 ahead of the display, as 192, 132 → (160, 100) does in `Picture`.
			Run(Reg(0x14, 0x00), Reg(0x4A, 0xFC), Reg(0x15, 0x15), Poke(0x4222, 0x06), Poke(0x5822, 0x84),
				Out(0x123B, 0x07), Poke(10 * 256 + 20, 0x1C), Poke(10 * 256 + 21, 0x1D), Poke(10 * 256 + 22, 0x1C), Out(0x123B, 0x02),
				Reg(0x43, 0x10), Reg(0x40, 0x1C), Reg(0x41, 0xE0), Reg(0x44, 0x03), Reg(0x44, 0x81),
				Out(0x303B, 0), Stream(0x5B, 0x1F, 256), Out(0x303B, 0), Sprite(52, 42, 0, 0x80));
			uint[] frame = Frames(2);
			Assert.Equal(Red, At(frame, 20, 10));
			Assert.Equal(Blue, At(frame, 21, 10));
			Assert.Equal(UlaGreen, At(frame, 22, 10));
			Assert.Equal(Cyan, At(frame, 25, 12));
			Assert.Equal(Yellow, At(frame, 100, 100));
			Assert.Equal(Yellow, frame[0]);
			// With the counter moved to 16, the next frame draws the attribute cell at 0x5822 in
			// its other flash phase, so (22, 10) turns from ULA green to red.
			VideoMemory.FrameCounter = 16;
			Assert.Equal(Red, At(Frames(1), 22, 10));
		}

		[Fact]
		public void TilemapDrawsMirroredScrolledTilesOverAndUnderTheUla()
		{
			Machine.Fresh();
			Run(Out(0xFE, 1), Fill(0x4C20, 32, 0xFF), Poke(0x4C20, 0x12), Poke(0x4C21, 0x22), Poke(0x4C22, 0x22), Poke(0x4C23, 0x22),
				Poke(0x6C00, 1), Poke(0x6C02, 1), Poke(0x6C03, 0x08), Poke(0x6C04, 1), Poke(0x6C05, 0x01),
				Reg(0x43, 0x30), Reg(0x40, 1), Reg(0x41, 0xE0), Reg(0x41, 0x1C), Reg(0x6B, 0x80));
			uint[] frame = Frames(2);
			Assert.Equal(Red, frame[0]);
			Assert.Equal(Green, frame[2]);
			Assert.Equal(Red, frame[31]);
			Assert.Equal(Green, frame[29]);
			Assert.Equal(UlaBlue, frame[32]);
			Assert.Equal(UlaBlue, frame[640]);
			// Only the register write is new; the tilemap from the earlier run stays in memory and
			// is redrawn shifted.
			Run(Reg(0x30, 8));
			frame = Frames(2);
			Assert.Equal(Red, frame[15]);
			Assert.Equal(Green, frame[0]);
		}

		/// <summary>
		/// A unified anchor turned a quarter and widened twice carries its relative sprite with it;
		/// a 4-bit sprite reads nibbles with its palette offset.
		/// </summary>
		[Fact]
		public void SpritesTurnScaleAnchorAndUseFourBitPatterns()
		{
			Machine.Fresh();
			// Pattern 0 gets one 0x1C byte and 255 bytes of 0xE3. Index 1 gets 0x13 and 127 bytes
			// of 0x33, a 128-byte run, which is the size of a 16 × 16 four-bit pattern. The last
			// sprite at 132, 132 lands on display (100, 100).
			Run(Out(0x303B, 0), Out(0x5B, 0x1C), Stream(0x5B, 0xE3, 255), Out(0x303B, 1), Out(0x5B, 0x13), Stream(0x5B, 0x33, 127),
				Reg(0x43, 0x20), Reg(0x40, 0x21), Reg(0x41, 0xE0),
				Out(0x303B, 0), Sprite(32, 32, 0x02, 0xC0, 0x28), Sprite(16, 0, 0, 0xC0, 0x40), Sprite(132, 132, 0x20, 0xC1, 0x80), Reg(0x15, 1));
			uint[] frame = Frames(2);
			Assert.Equal(Green, At(frame, 30, 0));
			Assert.Equal(Green, At(frame, 31, 0));
			Assert.Equal(Green, At(frame, 30, 16));
			Assert.Equal(Black, At(frame, 0, 0));
			Assert.Equal(Black, At(frame, 29, 0));
			Assert.Equal(Black, At(frame, 16, 0));
			Assert.Equal(Red, At(frame, 100, 100));
			Assert.Equal(Black, At(frame, 101, 100));
		}

		/// <summary>
		/// Layer 2 at 320 × 256 and 640 × 256 is stored column by column over the whole frame.
		/// </summary>
		[Fact]
		public void Layer2WideModesReadColumnByColumn()
		{
			Machine.Fresh();
			Run(Reg(0x50, 25), Poke(3322, 0x1C), Poke(3323, 0xE3), Reg(0x1C, 1), Reg(0x18, 0), Reg(0x18, 159), Reg(0x18, 0), Reg(0x18, 255),
				Out(0x123B, 0x02), Reg(0x70, 0x10));
			uint[] frame = Frames(2);
			Assert.Equal(Green, frame[250 * 640 + 600]);
			Assert.Equal(Green, frame[250 * 640 + 601]);
			Run(Reg(0x70, 0x20));
			frame = Frames(2);
			// In 640-wide mode one byte yields two distinct pixels, so 600 and 601 now differ.
			Assert.Equal(0xFF00006Du, frame[250 * 640 + 600]);
			Assert.Equal(0xFF006D00u, frame[250 * 640 + 601]);
		}

		[Fact]
		public void RenderThreadDrawsTheSameFrame()
		{
			Machine.Fresh();
			Run(Picture());
			// Drawn without the render thread, as the reference.
			uint[] direct = Frames(2);
			Machine.Fresh();
			Run(Picture());
			VideoMemory.ThreadEnabled = true;
			VideoMemory.StopSignal = 0;
			VideoMemory.StartRenderThread();
			try
			{
				Assert.Equal(direct, Frames(2));
				VideoMemory.StopRenderThread();
				VideoMemory.StartRenderThread();
				// After a stop and restart, the thread must still be running 200 ms later.
				Assert.False(VideoMemory.RenderThread.Join(200));
				Assert.Equal(direct, Frames(2));
			}
			finally
			{
				VideoMemory.StopRenderThread();
				VideoMemory.ThreadEnabled = false;
			}
		}

		[Fact]
		public void AnIndexedImageFileReadsAsItsColours()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bmp");
			using (Bitmap image = new Bitmap(5, 1, PixelFormat.Format8bppIndexed))
			{
				ColorPalette palette = image.Palette;
				palette.Entries[0] = Color.Red;
				image.Palette = palette;
				image.Save(file, ImageFormat.Bmp);
			}
			try
			{
				// No pixel is written, and the test expects each of the five to read as palette
				// entry 0's red.
				Assert.Equal(Enumerable.Repeat(0xFFFF0000u, 5), new PixelGrid(file).Pixels);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
