/*
 * Decodes the video ports and Next registers into shared VideoMemory state, then draws the display
 * from that state one raster line at a time. Port and register writes update scroll, clip,
 * palette, Layer 2 paging and sprite fields, which the Draw methods read on the next line.
 * RenderScanline has DrawUla, DrawLayer2, DrawTilemap and DrawSprites each fill their own line
 * buffer, then merges the four into one row of the active plane by the priority order and the
 * alpha markers. With the render thread enabled, the frame loop only posts the line number, and
 * the drawing happens in a later call made with threaded set.
 */
using System;
using System.Threading;
using OpenTK.Input;
using Plugin;
using App.Config;

namespace App.Core
{
	/// <summary>
	/// Draws the emulated display one raster line at a time into VideoMemory's active plane, and
	/// keeps the video ports and Next registers in VideoMemory.
	/// </summary>
	public static class Emulation
	{
		/// <summary>
		/// Returns true when the port is handled here, so the caller can offer unhandled ports
		/// elsewhere; 0x123B and 0x303B must match in full, while 0x57 and 0x5B only match the low
		/// byte.
		/// </summary>
		public static bool WritePort(int port, int value)
		{
			if (port == 0x123B)
			{
				// A write with bit 4 set still counts as handled but leaves Layer2Access
				// unchanged.
				if ((value & 0x10) == 0)
				{
					VideoMemory.Layer2Access = value;
				}
				return true;
			}
			if (port == 0x303B)
			{
				VideoMemory.SpriteSlot = value & VideoMemory.SpriteIndexMask;
				VideoMemory.SpriteAttributeIndex = 0;
				// Bits 0-5 give a 256-byte pattern block and bit 7 a 128-byte half, e.g. value
				// 0x85 gives 5 << 8 | 128 = 0x580.
				VideoMemory.SpritePatternAddress = (value & 63) << 8 | (value & 128);
				return true;
			}
			if ((port & 0xFF) == 0x57)
			{
				WriteSpriteAttribute(VideoMemory.SpriteSlot, VideoMemory.SpriteAttributeIndex++, value);
				// The slot moves on after five bytes, or after four when attribute 3 (already
				// written) has bit 6 clear and so has no attribute 4.
				if (VideoMemory.SpriteAttributeIndex == 5 || (VideoMemory.SpriteAttributeIndex == 4 && (VideoMemory.Sprites[VideoMemory.SpriteSlot].attr3 & 0x40) == 0))
				{
					VideoMemory.SpriteSlot = (VideoMemory.SpriteSlot + 1) & VideoMemory.SpriteIndexMask;
					VideoMemory.SpriteAttributeIndex = 0;
				}
				return true;
			}
			if ((port & 0xFF) == 0x5B)
			{
				unsafe
				{
					Emulator.cpu.memory[Z80.SpriteRam + VideoMemory.SpritePatternAddress] = (byte)value;
				}
				// The pattern address wraps within 16K, so writing past the end starts again at 0.
				VideoMemory.SpritePatternAddress = (VideoMemory.SpritePatternAddress + 1) & 0x3FFF;
				return true;
			}
			return false;
		}

		public static bool ReadPort(int port, bool live, ref int value)
		{
			if (port == 0x123B)
			{
				value = VideoMemory.Layer2Access;
				return true;
			}
			if (port == 0x303B)
			{
				value = 0;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns false for a register not handled here.
		/// </summary>
		public static unsafe bool WriteNextReg(int reg, int value)
		{
			switch (reg)
			{
				case 0x12:
					VideoMemory.Layer2Bank = value & 127;
					break;
				case 0x13:
					VideoMemory.Layer2ShadowBank = value & 127;
					break;
				case 0x14:
					// Kept shifted into the 9-bit form so Colour can compare it with bits 1-8 of a
					// palette entry, e.g. 0xE3 is stored as 0x1C6.
					VideoMemory.TransparentColour = value << 1;
					break;
				case 0x15:
					VideoMemory.SpriteLayerControl = value;
					break;
				case 0x16:
					// The 9-bit Layer 2 X scroll is split: 0x16 sets bits 0-7 and 0x71 sets bit 8,
					// each keeping the other part.
					VideoMemory.Layer2ScrollX = (VideoMemory.Layer2ScrollX & 256) | value;
					break;
				case 0x71:
					VideoMemory.Layer2ScrollX = (VideoMemory.Layer2ScrollX & 255) | (value & 1) << 8;
					break;
				case 0x17:
					VideoMemory.Layer2ScrollY = value;
					break;
				case 0x18:
				case 0x19:
				case 0x1A:
				case 0x1B:
					// Each window cycles X1, X2, Y1, Y2 through its own index, so a fifth write to
					// the same register lands on X1 again.
					ref int index = ref ClipIndex(reg - 0x18);
					Clip(reg - 0x18, index) = value;
					index = (index + 1) & 3;
					break;
				case 0x1C:
					// Bit 0 resets the Layer 2 index, bit 1 sprites, bit 2 ULA and bit 3 tilemap.
					for (int window = 0; window < 4; window++)
					{
						if ((value >> window & 1) != 0)
						{
							ClipIndex(window) = 0;
						}
					}
					break;
				case 0x26:
					VideoMemory.UlaScrollX = value;
					break;
				case 0x27:
					VideoMemory.UlaScrollY = value;
					break;
				case 0x2F:
					// The tilemap X scroll is 10 bits: 0x2F gives bits 8-9 and 0x30 bits 0-7.
					VideoMemory.TilemapScrollX = (VideoMemory.TilemapScrollX & 255) | (value & 3) << 8;
					break;
				case 0x30:
					VideoMemory.TilemapScrollX = (VideoMemory.TilemapScrollX & 768) | value;
					break;
				case 0x31:
					VideoMemory.TilemapScrollY = value;
					break;
				case 0x35:
				case 0x36:
				case 0x37:
				case 0x38:
				case 0x39:
					// These write attributes 0-4 of the sprite chosen by register 0x34 without
					// moving it; 0x75-0x79 also step register 0x34 after every byte.
					WriteSpriteAttribute(Emulator.cpu.nextRegs[0x34] & VideoMemory.SpriteIndexMask, reg - 0x35, value);
					break;
				case 0x75:
				case 0x76:
				case 0x77:
				case 0x78:
				case 0x79:
					WriteSpriteAttribute(Emulator.cpu.nextRegs[0x34] & VideoMemory.SpriteIndexMask, reg - 0x75, value);
					Emulator.cpu.nextRegs[0x34] = (byte)((Emulator.cpu.nextRegs[0x34] + 1) & VideoMemory.SpriteIndexMask);
					break;
				case 0x40:
					VideoMemory.PaletteIndex = value;
					// A new index drops a first 0x44 byte still waiting for its second.
					VideoMemory.PaletteFirstByteHeld = false;
					break;
				case 0x41:
					WritePalette(NineBit(value), false);
					break;
				case 0x43:
					VideoMemory.PaletteControl = value;
					VideoMemory.PaletteFirstByteHeld = false;
					// Bits 1, 2 and 3 pick the second ULA, Layer 2 (with its priority table) and
					// sprite palettes for drawing; the palette that writes go to is chosen
					// separately from bits 4-6 in WritePalette.
					VideoMemory.ActiveUlaPalette = (value & 2) != 0 ? VideoMemory.UlaPalette2 : VideoMemory.UlaPalette1;
					VideoMemory.ActiveLayer2Palette = (value & 4) != 0 ? VideoMemory.Layer2Palette2 : VideoMemory.Layer2Palette1;
					VideoMemory.ActiveLayer2Priority = (value & 4) != 0 ? VideoMemory.Layer2Priority2 : VideoMemory.Layer2Priority1;
					VideoMemory.ActiveSpritePalette = (value & 8) != 0 ? VideoMemory.SpritePalette2 : VideoMemory.SpritePalette1;
					break;
				case 0x44:
					// 0x44 takes two writes: the first gives colour bits 8-1, the second bit 0 in
					// its bit 0 and the Layer 2 priority in bit 7, e.g. 0xE3 then 0x01 gives
					// 0x1C7.
					if (!VideoMemory.PaletteFirstByteHeld)
					{
						VideoMemory.PaletteFirstByte = value;
						VideoMemory.PaletteFirstByteHeld = true;
					}
					else
					{
						VideoMemory.PaletteFirstByteHeld = false;
						WritePalette(VideoMemory.PaletteFirstByte << 1 | (value & 1), (value & 128) != 0);
					}
					break;
				case 0x4A:
					VideoMemory.FallbackColour = NineBit(value);
					break;
				case 0x4B:
					VideoMemory.SpriteTransparentIndex = value;
					break;
				case 0x4C:
					VideoMemory.TilemapTransparentIndex = value & 15;
					break;
				case 0x68:
					VideoMemory.UlaControl = value;
					break;
				case 0x69:
					// Bit 7 of the value becomes bit 1 of Layer2Access, the flag RenderScanline
					// uses to draw Layer 2; e.g. 0x80 >> 6 & 2 = 2.
					VideoMemory.Layer2Access = (VideoMemory.Layer2Access & ~2) | (value >> 6 & 2);
					break;
				case 0x6B:
					VideoMemory.TilemapControl = value;
					VideoMemory.ActiveTilemapPalette = (value & 16) != 0 ? VideoMemory.TilemapPalette2 : VideoMemory.TilemapPalette1;
					break;
				case 0x6C:
					VideoMemory.TilemapDefaultAttribute = value;
					break;
				case 0x6E:
					VideoMemory.TilemapBase = value;
					break;
				case 0x6F:
					VideoMemory.TileDefinitionsBase = value;
					break;
				case 0x70:
					VideoMemory.Layer2Control = value;
					break;
				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// The registers whose value is not simply the last one written.
		/// </summary>
		public static unsafe bool ReadNextReg(int reg, ref int value)
		{
			switch (reg)
			{
				case 0x12:
					value = VideoMemory.Layer2Bank;
					break;
				case 0x13:
					value = VideoMemory.Layer2ShadowBank;
					break;
				case 0x14:
					value = VideoMemory.TransparentColour >> 1;
					break;
				case 0x18:
				case 0x19:
				case 0x1A:
				case 0x1B:
					// Reads the value at the window's current index without moving the index.
					value = Clip(reg - 0x18, ClipIndex(reg - 0x18));
					break;
				case 0x1C:
					// The four 2-bit indices pack as Layer 2 in bits 0-1, sprites 2-3, ULA 4-5 and
					// tilemap 6-7.
					value = VideoMemory.Layer2ClipIndex | VideoMemory.SpriteClipIndex << 2 | VideoMemory.UlaClipIndex << 4 | VideoMemory.TilemapClipIndex << 6;
					break;
				case 0x41:
					// Gives bits 8-1 of the 9-bit entry at the palette index, dropping bit 0.
					value = (int)(VideoMemory.PaletteTable(VideoMemory.PaletteControl >> 4)[VideoMemory.PaletteIndex] >> 1);
					break;
				case 0x44:
					int select = VideoMemory.PaletteControl >> 4 & 7;
					// Bit 0 is the entry's low blue bit; bit 7 is added only for a Layer 2 palette
					// whose priority is set.
					value = (int)(VideoMemory.PaletteTable(select)[VideoMemory.PaletteIndex] & 1);
					if ((select & 3) == 1 && ((select & 4) != 0 ? VideoMemory.Layer2Priority2 : VideoMemory.Layer2Priority1)[VideoMemory.PaletteIndex])
					{
						value |= 128;
					}
					break;
				case 0x4A:
					value = VideoMemory.FallbackColour >> 1;
					break;
				case 0x4B:
					value = VideoMemory.SpriteTransparentIndex;
					break;
				case 0x4C:
					value = VideoMemory.TilemapTransparentIndex;
					break;
				case 0x69:
					// Bit 7 reflects Layer2Access bit 1, so a Layer 2 enable made through either
					// 0x69 or port 0x123B reads back here.
					value = (Emulator.cpu.nextRegs[0x69] & 127) | (VideoMemory.Layer2Access & 2) << 6;
					break;
				case 0x6E:
					value = VideoMemory.TilemapBase;
					break;
				case 0x6F:
					value = VideoMemory.TileDefinitionsBase;
					break;
				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// The physical address Layer 2 maps a CPU address to through port 0x123B (enable 1 for
		/// writes, 4 for reads), or -1.
		/// </summary>
		public static int Layer2Physical(int address, int enable)
		{
			int flags = VideoMemory.Layer2Access;
			if ((flags & enable) == 0)
			{
				return -1;
			}
			// Bits 6-7 choose a 16K segment; segment 3 maps the whole 48K from the bank start.
			// E.g. flags 0x41 with bank 9 and address 0x1234 give 9 * 16384 + 16384 + 0x1234 =
			// 168500.
			int segment = flags >> 6;
			if (address >= (segment == 3 ? 0xC000 : 0x4000))
			{
				return -1;
			}
			// Bit 3 of the access flags switches to the shadow bank.
			int bank = (flags & 8) != 0 ? VideoMemory.Layer2ShadowBank : VideoMemory.Layer2Bank;
			return bank * 16384 + (segment == 3 ? 0 : segment * 16384) + address;
		}

		private static ref int ClipIndex(int window)
		{
			// Any window other than 0-2 falls through to the tilemap index.
			switch (window)
			{
				case 0:
					return ref VideoMemory.Layer2ClipIndex;
				case 1:
					return ref VideoMemory.SpriteClipIndex;
				case 2:
					return ref VideoMemory.UlaClipIndex;
				default:
					return ref VideoMemory.TilemapClipIndex;
			}
		}

		/// <summary>
		/// One value of a clip window (0 Layer 2, 1 sprites, 2 ULA, 3 tilemap): X1, X2, Y1, Y2.
		/// </summary>
		private static ref int Clip(int window, int index)
		{
			// Window and index join into one of 16 fields, e.g. window 2, index 3 is 11, the ULA
			// bottom.
			switch (window << 2 | index)
			{
				case 0:
					return ref VideoMemory.Layer2ClipLeft;
				case 1:
					return ref VideoMemory.Layer2ClipRight;
				case 2:
					return ref VideoMemory.Layer2ClipTop;
				case 3:
					return ref VideoMemory.Layer2ClipBottom;
				case 4:
					return ref VideoMemory.SpriteClipLeft;
				case 5:
					return ref VideoMemory.SpriteClipRight;
				case 6:
					return ref VideoMemory.SpriteClipTop;
				case 7:
					return ref VideoMemory.SpriteClipBottom;
				case 8:
					return ref VideoMemory.UlaClipLeft;
				case 9:
					return ref VideoMemory.UlaClipRight;
				case 10:
					return ref VideoMemory.UlaClipTop;
				case 11:
					return ref VideoMemory.UlaClipBottom;
				case 12:
					return ref VideoMemory.TilemapClipLeft;
				case 13:
					return ref VideoMemory.TilemapClipRight;
				case 14:
					return ref VideoMemory.TilemapClipTop;
				default:
					return ref VideoMemory.TilemapClipBottom;
			}
		}

		/// <summary>
		/// An 8-bit RRRGGGBB colour as 9 bits: the low blue bit is the OR of the other two.
		/// </summary>
		private static int NineBit(int value)
		{
			// Shifting puts RRRGGGBB in bits 8-1 and bit 0 becomes blue bit 0 OR blue bit 1, e.g.
			// 0x02 gives 4 | 0 | 1 = 5.
			return (value << 1) | (value & 1) | (value >> 1 & 1);
		}

		/// <summary>
		/// Writes a 9-bit colour at the palette index into the palette reg 0x43 selects, with the
		/// priority bit for a Layer 2 palette, and moves the index on unless that is turned off.
		/// </summary>
		private static unsafe void WritePalette(int colour, bool priority)
		{
			// Bits 4-6 of register 0x43 choose the target; a low pair of 1 means a Layer 2
			// palette, and bit 2 the second of the pair.
			int select = VideoMemory.PaletteControl >> 4 & 7;
			VideoMemory.PaletteTable(select)[VideoMemory.PaletteIndex] = (uint)colour;
			if ((select & 3) == 1)
			{
				((select & 4) != 0 ? VideoMemory.Layer2Priority2 : VideoMemory.Layer2Priority1)[VideoMemory.PaletteIndex] = priority;
			}
			// Bit 7 of register 0x43 holds the index; otherwise it steps and wraps from 255 to 0.
			if ((VideoMemory.PaletteControl & 128) == 0)
			{
				VideoMemory.PaletteIndex = (VideoMemory.PaletteIndex + 1) & 255;
			}
		}

		/// <summary>
		/// Stores one attribute byte of a sprite and decodes the five into its fields: an anchor
		/// holds its position and pattern, a relative sprite (attribute 4 bits 7-6 = 01) its
		/// offsets from the anchor before it. Attribute 3 without bit 6 clears attribute 4.
		/// </summary>
		private static void WriteSpriteAttribute(int slot, int index, int value)
		{
			// Every byte re-decodes the whole sprite, so the fields follow partly written
			// attribute sets too.
			ref SSprite s = ref VideoMemory.Sprites[slot];
			switch (index)
			{
				case 0:
					s.attr0 = (byte)value;
					break;
				case 1:
					s.attr1 = (byte)value;
					break;
				case 2:
					s.attr2 = (byte)value;
					break;
				case 3:
					s.attr3 = (byte)value;
					if ((value & 0x40) == 0)
					{
						s.attr4 = 0;
					}
					break;
				default:
					s.attr4 = (byte)value;
					break;
			}
			// A relative sprite's X and Y are signed 8-bit offsets (attribute 0xF0 gives -16); an
			// anchor's are 9-bit, with bit 8 from attribute 2 bit 0 and attribute 4 bit 0.
			bool relative = (s.attr3 & 0x40) != 0 && (s.attr4 & 0xC0) == 0x40;
			s.x = relative ? (sbyte)s.attr0 : s.attr0 | (s.attr2 & 1) << 8;
			s.y = relative ? (sbyte)s.attr1 : s.attr1 | (s.attr4 & 1) << 8;
			s.paloff = (byte)(s.attr2 >> 4);
			s.xmirror = (s.attr2 & 8) != 0;
			s.ymirror = (s.attr2 & 4) != 0;
			s.rotate = (s.attr2 & 2) != 0;
			s.visible = (s.attr3 & 0x80) != 0;
			s.name = (byte)(s.attr3 & 63);
			// Only an anchor can be 4-bit (H, attribute 4 bit 7); N6 is attribute 4 bit 5 on a
			// relative sprite but needs bits 7-6 both set on an anchor.
			s.H = !relative && (s.attr4 & 0x80) != 0;
			s.N6 = relative ? (s.attr4 & 0x20) != 0 : (s.attr4 & 0xC0) == 0xC0;
			s.T = (byte)(relative ? 0 : s.attr4 >> 5 & 1);
			// Attribute 4 bits 3-4 give the X scale and bits 1-2 the Y scale, each a power of two.
			s.xscale = (byte)(s.attr4 >> 3 & 3);
			s.yscale = (byte)(s.attr4 >> 1 & 3);
		}

		/// <summary>
		/// Renders a raster line into the 640 × 256 plane: lines FirstDisplayLine - 32 to
		/// FirstDisplayLine + 223 (32 border lines, 192 display lines, 32 border lines), each 320
		/// pixels wide drawn twice.
		/// With the render thread on, a call from the frame loop (not threaded) waits for the
		/// thread's last line and hands this one to it.
		/// </summary>
		public static unsafe void RenderScanline(int line, bool threaded)
		{
			if (!threaded && VideoMemory.ThreadEnabled)
			{
				// Waiting first leaves at most one line pending; the line number is stored before
				// the request count is raised.
				VideoMemory.WaitForPending();
				Interlocked.Exchange(ref VideoMemory.NextRequest, line);
				Interlocked.Increment(ref VideoMemory.PendingRequests);
				return;
			}
			uint* plane = VideoMemory.GetActivePlane();
			// Line FirstDisplayLine maps to row 32, the first display row; rows outside 0-255 are
			// skipped.
			int row = line - VideoMemory.FirstDisplayLine + 32;
			if (plane == null || row < 0 || row >= 256)
			{
				return;
			}
			byte* memory = Emulator.cpu.memory;
			// The ULA buffer is always filled; the other buffers are drawn and read only while
			// their layer is enabled, so a disabled layer counts as 0.
			DrawUla(row, memory);
			bool layer2 = (VideoMemory.Layer2Access & 2) != 0;
			if (layer2)
			{
				DrawLayer2(row, memory);
			}
			bool tiles = (VideoMemory.TilemapControl & 128) != 0;
			if (tiles)
			{
				DrawTilemap(row, memory);
			}
			bool sprites = (VideoMemory.SpriteLayerControl & 1) != 0;
			if (sprites)
			{
				DrawSprites(row, memory);
			}
			uint* ula = VideoMemory.UlaLine;
			uint* layer2Line = VideoMemory.Layer2Line;
			uint* tileLine = VideoMemory.TilemapLine;
			uint* spriteLine = VideoMemory.SpriteLine;
			uint* output = plane + row * 640;
			uint fallback = VideoMemory.Palette[VideoMemory.FallbackColour];
			// Bits 2-4 give the order from top: 0, 6 and 7 sprites-Layer 2-ULA, 1 L-S-U, 2 S-U-L,
			// 3 L-U-S, 4 U-S-L and 5 U-L-S.
			int order = VideoMemory.SpriteLayerControl >> 2 & 7;
			for (int i = 0; i < 640; i++)
			{
				// A tilemap pixel below the ULA carries alpha 0xFE, as does a Layer 2 pixel with
				// the palette's priority bit, which goes above every layer.
				uint u = ula[i];
				if (tiles)
				{
					uint t = tileLine[i];
					// A tile pixel covers the ULA unless it is marked below it with alpha 0xFE and
					// the ULA pixel is not transparent.
					if (t != 0 && (u == 0 || t >= 0xFF000000u))
					{
						u = t;
					}
				}
				uint l = layer2 ? layer2Line[i] : 0u;
				// The sprite buffer is 320 wide, so each sprite pixel covers two output pixels.
				uint s = sprites ? spriteLine[i >> 1] : 0u;
				uint c;
				// A non-zero value below 0xFF000000 is a Layer 2 priority pixel, which skips the
				// order.
				if (l != 0 && l < 0xFF000000u)
				{
					c = l;
				}
				else
				{
					switch (order)
					{
						case 1:
							c = l != 0 ? l : s != 0 ? s : u;
							break;
						case 2:
							c = s != 0 ? s : u != 0 ? u : l;
							break;
						case 3:
							c = l != 0 ? l : u != 0 ? u : s;
							break;
						case 4:
							c = u != 0 ? u : s != 0 ? s : l;
							break;
						case 5:
							c = u != 0 ? u : l != 0 ? l : s;
							break;
						default:
							c = s != 0 ? s : l != 0 ? l : u;
							break;
					}
				}
				// The alpha markers are forced back to 0xFF; a pixel transparent in every layer
				// takes the fallback colour.
				output[i] = c != 0 ? c | 0xFF000000u : fallback;
			}
		}

		/// <summary>
		/// The ARGB colour of a palette entry, or 0 when it is the global transparency colour.
		/// </summary>
		private static unsafe uint Colour(uint* palette, int index)
		{
			uint entry = palette[index];
			// The entry's low bit is ignored in the transparency test; otherwise the 9-bit entry
			// indexes the ARGB table.
			return (entry & 510) == VideoMemory.TransparentColour ? 0u : VideoMemory.Palette[entry];
		}

		/// <summary>
		/// Fills the half-open range from..to-1.
		/// </summary>
		private static unsafe void Fill(uint* line, int from, int to, uint colour)
		{
			for (int i = from; i < to; i++)
			{
				line[i] = colour;
			}
		}

		/// <summary>
		/// The border and the 256 × 192 screen in bank 5: bitmap, attributes (ink 0-15, paper
		/// 16-31 of the ULA palette, the border as paper), flash every 16 frames, scroll and clip.
		/// </summary>
		private static unsafe void DrawUla(int row, byte* memory)
		{
			uint* line = VideoMemory.UlaLine;
			// Bit 7 of the ULA control makes the whole ULA line transparent, border included.
			if ((VideoMemory.UlaControl & 128) != 0)
			{
				Fill(line, 0, 640, 0u);
				return;
			}
			uint* palette = VideoMemory.ActiveUlaPalette;
			// The border uses the paper entries, 16 plus the border colour.
			uint border = Colour(palette, 16 + Emulator.cpu.border);
			int y = row - 32;
			if (y < 0 || y >= 192)
			{
				Fill(line, 0, 640, border);
				return;
			}
			// 32 border pixels a side, doubled, fill 0-63 and 576-639; the 256 screen pixels,
			// doubled, fill 64-575.
			Fill(line, 0, 64, border);
			Fill(line, 576, 640, border);
			// Outside the vertical clip the screen area is transparent but the border stays.
			if (y < VideoMemory.UlaClipTop || y > VideoMemory.UlaClipBottom)
			{
				Fill(line, 64, 576, 0u);
				return;
			}
			int sy = (y + VideoMemory.UlaScrollY) % 192;
			// Row bits 6-7 pick a 2K third, bits 0-2 a 256-byte pixel row and bits 3-5 a 32-byte
			// character row, e.g. sy 65 gives 2048 + 256 = 2304.
			byte* bitmap = memory + 5 * 16384 + ((sy & 0xC0) << 5 | (sy & 7) << 8 | (sy & 0x38) << 2);
			byte* attributes = memory + 5 * 16384 + 0x1800 + (sy >> 3) * 32;
			// FrameCounter bit 4 flips every 16 frames, swapping ink and paper on flashing cells.
			bool flash = (VideoMemory.FrameCounter & 16) != 0;
			for (int x = 0; x < 256; x++)
			{
				uint c = 0;
				if (x >= VideoMemory.UlaClipLeft && x <= VideoMemory.UlaClipRight)
				{
					int sx = (x + VideoMemory.UlaScrollX) & 255;
					int attribute = attributes[sx >> 3];
					bool ink = (bitmap[sx >> 3] << (sx & 7) & 128) != 0;
					if (flash && (attribute & 128) != 0)
					{
						ink = !ink;
					}
					// Bright adds 8, e.g. attribute 0x4A gives ink 2 + 8 = 10 and paper 16 + 1 + 8
					// = 25.
					int bright = (attribute & 64) >> 3;
					c = Colour(palette, ink ? (attribute & 7) | bright : 16 + ((attribute >> 3 & 7) | bright));
				}
				line[64 + 2 * x] = c;
				line[65 + 2 * x] = c;
			}
		}

		/// <summary>
		/// Layer 2 from its bank: 256 × 192 at 8 bits, row by row, over the display area; 320 × 256
		/// at 8 bits or 640 × 256 at 4 bits, column by column, over the whole frame.
		/// </summary>
		private static unsafe void DrawLayer2(int row, byte* memory)
		{
			uint* line = VideoMemory.Layer2Line;
			// Clearing first leaves clipped and skipped pixels transparent.
			Fill(line, 0, 640, 0u);
			int mode = VideoMemory.Layer2Control >> 4 & 3;
			// The low nibble of the control times 16 is added to every pixel index, wrapping at
			// 256.
			int offset = (VideoMemory.Layer2Control & 15) << 4;
			byte* bank = memory + VideoMemory.Layer2Bank * 16384;
			if (mode == 0)
			{
				int y = row - 32;
				if (y < 0 || y >= 192 || y < VideoMemory.Layer2ClipTop || y > VideoMemory.Layer2ClipBottom)
				{
					return;
				}
				// In mode 0 each row is 256 bytes; vertical scroll wraps at 192 and horizontal at
				// 256.
				byte* pixels = bank + (y + VideoMemory.Layer2ScrollY) % 192 * 256;
				int right = Math.Min(VideoMemory.Layer2ClipRight, 255);
				for (int x = VideoMemory.Layer2ClipLeft; x <= right; x++)
				{
					int index = (pixels[(x + VideoMemory.Layer2ScrollX) & 255] + offset) & 255;
					line[64 + 2 * x] = line[65 + 2 * x] = Layer2Colour(index);
				}
				return;
			}
			if (row < VideoMemory.Layer2ClipTop || row > VideoMemory.Layer2ClipBottom)
			{
				return;
			}
			// Modes 1 and up store columns of 256 bytes; clip X counts in pairs of columns, e.g.
			// clip 0-159 covers columns 0-319.
			int sy = (row + VideoMemory.Layer2ScrollY) & 255;
			int last = Math.Min(VideoMemory.Layer2ClipRight * 2 + 1, 319);
			for (int x = VideoMemory.Layer2ClipLeft * 2; x <= last; x++)
			{
				int pixel = bank[(x + VideoMemory.Layer2ScrollX) % 320 * 256 + sy];
				if (mode == 1)
				{
					line[2 * x] = line[2 * x + 1] = Layer2Colour((pixel + offset) & 255);
				}
				else
				{
					// At 4 bits the high nibble is the left of the two output pixels.
					line[2 * x] = Layer2Colour((pixel >> 4) + offset & 255);
					line[2 * x + 1] = Layer2Colour((pixel & 15) + offset & 255);
				}
			}
		}

		private static unsafe uint Layer2Colour(int index)
		{
			uint c = Colour(VideoMemory.ActiveLayer2Palette, index);
			// Clearing alpha bit 24 leaves 0xFE, the priority marker the compositor looks for.
			return c != 0 && VideoMemory.ActiveLayer2Priority[index] ? c & 0xFEFFFFFFu : c;
		}

		/// <summary>
		/// The tilemap over the whole frame: 40 or 80 columns × 32 rows of 8 × 8 tiles from bank 5,
		/// each entry a tile number and an attribute (palette offset, mirror, rotate, ULA over the
		/// tile or 9th tile bit), tiles at 4 bits or, in text mode, 1 bit.
		/// </summary>
		private static unsafe void DrawTilemap(int row, byte* memory)
		{
			uint* line = VideoMemory.TilemapLine;
			Fill(line, 0, 640, 0u);
			if (row < VideoMemory.TilemapClipTop || row > VideoMemory.TilemapClipBottom)
			{
				return;
			}
			int control = VideoMemory.TilemapControl;
			// Control bit 6 chooses 80 columns, bit 5 drops the per-tile attribute for register
			// 0x6C, bit 3 text mode and bit 1 512 tiles.
			bool wide = (control & 64) != 0;
			bool attributes = (control & 32) == 0;
			bool text = (control & 8) != 0;
			bool tiles512 = (control & 2) != 0;
			int columns = wide ? 80 : 40;
			int width = columns * 8;
			int scale = wide ? 1 : 2;
			// Both bases count 256-byte steps within bank 5.
			byte* map = memory + 5 * 16384 + ((VideoMemory.TilemapBase & 63) << 8);
			byte* tileData = memory + 5 * 16384 + ((VideoMemory.TileDefinitionsBase & 63) << 8);
			uint* palette = VideoMemory.ActiveTilemapPalette;
			int sy = (row + VideoMemory.TilemapScrollY) & 255;
			byte* entries = map + (sy >> 3) * columns * (attributes ? 2 : 1);
			// Clip X counts 4 output pixels, e.g. left 10 at 40 columns gives tile pixel 20,
			// output pixel 40.
			int first = VideoMemory.TilemapClipLeft * 4 / scale;
			int last = Math.Min((VideoMemory.TilemapClipRight * 4 + 3) / scale, width - 1);
			for (int x = first; x <= last; x++)
			{
				// X scroll wraps at the map width in pixels (320 or 640), Y at 256.
				int tx = (x + VideoMemory.TilemapScrollX) % width;
				int entry = attributes ? (tx >> 3) * 2 : tx >> 3;
				int tile = entries[entry];
				int attribute = attributes ? entries[entry + 1] : VideoMemory.TilemapDefaultAttribute;
				int px = tx & 7;
				int py = sy & 7;
				if (tiles512)
				{
					// With 512 tiles, attribute bit 0 is tile bit 8 rather than the ULA-over-tile
					// flag.
					tile |= (attribute & 1) << 8;
				}
				uint c;
				if (text)
				{
					// Text tiles are 8 bytes, one bit a pixel with the left pixel in bit 7;
					// attribute bits 1-7 complete the index, with no orient or transparent index.
					int bit = tileData[tile * 8 + py] << px & 128;
					c = Colour(palette, (attribute & 254) | bit >> 7);
				}
				else
				{
					Orient(ref px, ref py, 7, (attribute & 8) != 0, (attribute & 4) != 0, (attribute & 2) != 0);
					// 4-bit tiles are 32 bytes, 4 a row, the high nibble first; the attribute's
					// high nibble offsets the palette.
					int pair = tileData[tile * 32 + py * 4 + (px >> 1)];
					int pixel = (px & 1) != 0 ? pair & 15 : pair >> 4;
					c = pixel == VideoMemory.TilemapTransparentIndex ? 0u : Colour(palette, (attribute & 240) | pixel);
				}
				// Unless control bit 0 or 512 tiles, attribute bit 0 marks the pixel as below the
				// ULA with alpha 0xFE.
				if (c != 0 && (control & 1) == 0 && !tiles512 && (attribute & 1) != 0)
				{
					c &= 0xFEFFFFFFu;
				}
				for (int i = 0; i < scale; i++)
				{
					line[x * scale + i] = c;
				}
			}
		}

		/// <summary>
		/// Turns a screen position inside a pattern (0..size) into the pattern's own position:
		/// the pattern is rotated a quarter turn clockwise first, then mirrored.
		/// </summary>
		private static void Orient(ref int px, ref int py, int size, bool xmirror, bool ymirror, bool rotate)
		{
			// For size 7 and rotation alone, screen (2, 0) reads pattern (0, 5).
			if (xmirror)
			{
				px = size - px;
			}
			if (ymirror)
			{
				py = size - py;
			}
			if (rotate)
			{
				int t = px;
				px = py;
				py = size - t;
			}
		}

		/// <summary>
		/// The sprites on this line, in slot order so that a higher slot covers a lower one unless
		/// sprite 0 is on top. Relative sprites take their position, visibility, palette offset
		/// (PO, attribute 4 bit 0) and pattern (PR, attribute 2 bit 0) from their anchor; a unified
		/// anchor (T) also turns, mirrors and scales them with it.
		/// </summary>
		private static unsafe void DrawSprites(int row, byte* memory)
		{
			uint* line = VideoMemory.SpriteLine;
			Fill(line, 0, 320, 0u);
			int flags = VideoMemory.SpriteLayerControl;
			int x1, x2, y1, y2;
			// With bit 1 clear the clip is shifted by 32 and held to the display area 32-287 ×
			// 32-223; bit 5 applies it over the whole 320 × 256 frame in pairs of X; otherwise
			// nothing is clipped.
			if ((flags & 2) == 0)
			{
				x1 = Math.Max(VideoMemory.SpriteClipLeft + 32, 32);
				x2 = Math.Min(VideoMemory.SpriteClipRight + 32, 287);
				y1 = Math.Max(VideoMemory.SpriteClipTop + 32, 32);
				y2 = Math.Min(VideoMemory.SpriteClipBottom + 32, 223);
			}
			else if ((flags & 32) != 0)
			{
				x1 = VideoMemory.SpriteClipLeft * 2;
				x2 = Math.Min(VideoMemory.SpriteClipRight * 2 + 1, 319);
				y1 = VideoMemory.SpriteClipTop;
				y2 = VideoMemory.SpriteClipBottom;
			}
			else
			{
				x1 = 0;
				x2 = 319;
				y1 = 0;
				y2 = 255;
			}
			if (row < y1 || row > y2)
			{
				return;
			}
			// With sprite 0 on top, a pixel already drawn is kept, so lower slots win.
			bool zeroOnTop = (flags & 64) != 0;
			byte* patterns = memory + Z80.SpriteRam;
			SSprite[] sprites = VideoMemory.Sprites;
			// A relative sprite with no anchor before it uses this default anchor, whose visible
			// flag is false, so it is never drawn.
			SSprite anchor = default(SSprite);
			for (int i = 0; i < VideoMemory.SpriteLimit; i++)
			{
				SSprite s = sprites[i];
				if ((s.attr3 & 0x40) == 0 || (s.attr4 & 0xC0) != 0x40)
				{
					anchor = s;
				}
				else
				{
					// A unified anchor rotates the offset a quarter turn, e.g. (16, 0) becomes (0,
					// 16), and folds its rotation and mirrors into the sprite's own before
					// scaling.
					int dx = s.x;
					int dy = s.y;
					if (anchor.T != 0)
					{
						if (anchor.rotate)
						{
							int t = dx;
							dx = -dy;
							dy = t;
							bool m = s.xmirror;
							s.xmirror = s.ymirror ^ s.rotate;
							s.ymirror = m ^ s.rotate;
							s.rotate = !s.rotate;
						}
						if (anchor.xmirror)
						{
							dx = -dx;
						}
						if (anchor.ymirror)
						{
							dy = -dy;
						}
						s.xmirror ^= anchor.xmirror;
						s.ymirror ^= anchor.ymirror;
						s.xscale = anchor.xscale;
						s.yscale = anchor.yscale;
						dx <<= s.xscale;
						dy <<= s.yscale;
					}
					// Positions wrap at 512, as the row and column tests below do.
					s.x = (anchor.x + dx) & 511;
					s.y = (anchor.y + dy) & 511;
					s.visible &= anchor.visible;
					s.H = anchor.H;
					if ((s.attr4 & 1) != 0)
					{
						s.paloff = (byte)((anchor.paloff + s.paloff) & 15);
					}
					if ((s.attr2 & 1) != 0)
					{
						// Patterns add as 7-bit numbers with N6 lowest, e.g. 3 with N6 (7) plus 1
						// with N6 (3) is 10: name 5, N6 clear.
						int name = (anchor.name << 1 | (anchor.N6 ? 1 : 0)) + (s.name << 1 | (s.N6 ? 1 : 0));
						s.name = (byte)(name >> 1 & 63);
						s.N6 = (name & 1) != 0;
					}
				}
				int height = 16 << s.yscale;
				// Height is 16, 32, 64 or 128; the 512 wrap lets a sprite starting low continue at
				// the top.
				int ry = (row - s.y) & 511;
				if (!s.visible || ry >= height)
				{
					continue;
				}
				int width = 16 << s.xscale;
				// Each pattern is 256 bytes; a 4-bit sprite with N6 uses the second 128-byte half.
				int pattern = s.name << 8 | (s.H && s.N6 ? 128 : 0);
				for (int c = 0; c < width; c++)
				{
					int fx = (s.x + c) & 511;
					if (fx < x1 || fx > x2 || (zeroOnTop && line[fx] != 0))
					{
						continue;
					}
					int px = c >> s.xscale;
					int py = ry >> s.yscale;
					Orient(ref px, ref py, 15, s.xmirror, s.ymirror, s.rotate);
					int index;
					if (s.H)
					{
						// 4-bit rows are 8 bytes, high nibble first, tested against the low nibble
						// of the transparent index; 8-bit rows are 16 bytes.
						int pair = patterns[pattern + py * 8 + (px >> 1)];
						int pixel = (px & 1) != 0 ? pair & 15 : pair >> 4;
						if (pixel == (VideoMemory.SpriteTransparentIndex & 15))
						{
							continue;
						}
						index = s.paloff << 4 | pixel;
					}
					else
					{
						int pixel = patterns[pattern + py * 16 + px];
						if (pixel == VideoMemory.SpriteTransparentIndex)
						{
							continue;
						}
						index = (pixel + (s.paloff << 4)) & 255;
					}
					// Sprites go straight through Palette rather than Colour, so the global
					// transparent colour is not tested for them.
					line[fx] = VideoMemory.Palette[VideoMemory.ActiveSpritePalette[index]];
				}
			}
		}
	}
}
