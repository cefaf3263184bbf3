/*
 * Keeps the display chip's state in static fields: register values, clip windows, scroll values,
 * palettes and layout sizes. It also holds unmanaged buffers that rendering code shares through
 * raw pointers. ResetState must run first. On its first call it builds pools of frame blocks and
 * row buffers, the per-line buffers and the palette tables, then writes guard values past their
 * data with FillTables. On every call it restores register values and refills the lookup tables
 * through InitLookupTables. Blocks and row buffers then move through free and released lists under
 * BlockLock, and when ThreadEnabled is set a worker thread renders scanlines requested through
 * interlocked counters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Plugin;
using Decoding;
using App.Config;

namespace App.Core
{
	public static class VideoMemory
	{
		/// <summary>
		/// Extra bytes at the end of each row buffer: 8192 bytes hold the 2048 four-byte guard
		/// values that FillTables writes after the pixel data.
		/// </summary>
		private const int RowPadding = 8192;

		public const int SpriteLimit = 128;

		/// <summary>
		/// Equals SpriteLimit - 1, so ANDing with it keeps a sprite index in 0..127; for example
		/// 130 &amp; 127 is 2.
		/// </summary>
		public const int SpriteIndexMask = 127;

		/// <summary>
		/// ResetState sets this to 262 instead of 312 when AppState.vSyncRefreshRate is set, and
		/// ComputeWrapOffset wraps by whatever count it holds.
		/// </summary>
		public static int LinesPerFrame = 312;

		/// <summary>
		/// GetStride derives its result from this: 224 rows give 1792.
		/// </summary>
		public static int RowCount = 224;

		public static int FirstDisplayLine = 64;

		/// <summary>
		/// Has no initializer, so it reads 0 until ResetState sets it to 32.
		/// </summary>
		public static int TileSize;

		public static int GridStep = 32;

		/// <summary>
		/// Sprite clip window (reg 0x19).
		/// </summary>
		public static int SpriteClipLeft = 0;

		public static int SpriteClipRight = 319;

		public static int SpriteClipTop = 0;

		public static int SpriteClipBottom = 255;

		/// <summary>
		/// Tilemap clip window (reg 0x1B, X in 2-pixel units).
		/// </summary>
		public static int TilemapClipLeft = 0;

		public static int TilemapClipRight = 319;

		public static int TilemapClipTop = 0;

		public static int TilemapClipBottom = 255;

		public static int Clip2Left = 0;

		public static int Clip2Right = 319;

		public static int ViewXMin = 0;

		public static int ViewXMax = 255;

		/// <summary>
		/// ULA clip window (reg 0x1A).
		/// </summary>
		public static int UlaClipLeft = 0;

		public static int UlaClipRight = 255;

		public static int UlaClipTop = 0;

		public static int UlaClipBottom = 191;

		public static uint FrameCounter = 0u;

		public static bool LayerEnabled0 = true;

		public static bool LayerEnabled1 = true;

		public static bool LayerEnabled2 = true;

		public static bool LayerEnabled3 = true;

		public static bool LayerEnabled4 = true;

		public static bool LayerEnabled5 = true;

		public static bool LayerEnabled6 = true;

		public static bool LayerEnabled7 = true;

		public static bool LayerEnabled8 = true;

		/// <summary>
		/// Layer 2 clip window (reg 0x18, X in 2-pixel units in the 320 and 640 wide modes).
		/// </summary>
		public static int Layer2ClipLeft = 0;

		public static int Layer2ClipRight = 255;

		public static int Layer2ClipTop = 0;

		public static int Layer2ClipBottom = 191;

		public static int ScrollMin = 0;

		public static int ScrollMax = 319;

		public static int ZoomMin = 0;

		public static int ZoomMax = 255;

		public static bool LatchOn = false;

		public static bool SpareFlagA = true;

		public static bool SpareFlagB = true;

		public static bool LatchedFlag = false;

		/// <summary>
		/// ULA X scroll (reg 0x26); UlaScrollY is the ULA Y scroll (reg 0x27).
		/// </summary>
		public static int UlaScrollX = 0;

		/// <summary>
		/// The raster line being run, 0..LinesPerFrame-1.
		/// </summary>
		public static int RasterLine = 0;

		public static int ScrollY = 0;

		public static int UlaScrollY = 0;

		/// <summary>
		/// Layer 2 X scroll (regs 0x16 and 0x71, 9 bits); Layer2ScrollY is its Y scroll (reg 0x17).
		/// </summary>
		public static int Layer2ScrollX = 0;

		/// <summary>
		/// Tilemap X scroll (regs 0x2F and 0x30, 10 bits); TilemapScrollY is its Y scroll (reg 0x31).
		/// </summary>
		public static int TilemapScrollX = 0;

		public static int Layer2ScrollY = 0;

		public static int TilemapScrollY = 0;

		public static long TickCount = 0L;

		/// <summary>
		/// Layer 2 16K bank (reg 0x12); Layer2ShadowBank is its shadow bank (reg 0x13).
		/// </summary>
		public static int Layer2Bank = 8;

		/// <summary>
		/// Layer 2 port 0x123B: bit 0 write mapping, 1 visible, 2 read mapping, 3 map the shadow bank,
		/// 7-6 segment.
		/// </summary>
		public static int Layer2Access = 0;

		public static bool BankLatch = false;

		public static bool BankLatch2 = false;

		public static int Layer2ShadowBank = 11;

		public static int BankYShadow = 0;

		/// <summary>
		/// Palette index (reg 0x40).
		/// </summary>
		public static int PaletteIndex = 0;

		public static int ModeAMask = 15;

		public static int ModeB = 4;

		public static bool HoldFlag = false;

		public static int ModeBShadow = 0;

		/// <summary>
		/// ULA control (reg 0x68): bit 7 turns the ULA off.
		/// </summary>
		public static int UlaControl = 0;

		public static int PriorityAShadow = 0;

		/// <summary>
		/// Sprite and layer control (reg 0x15): bit 0 sprites on, 1 over the border, 4-2 layer order, 5
		/// clip over the border, 6 sprite 0 on top.
		/// </summary>
		public static int SpriteLayerControl = 0;

		public static int PriorityBShadow = 0;

		public static int Extra0 = 0;

		public static int Extra0Shadow = 0;

		/// <summary>
		/// Palette control (reg 0x43): bit 7 no auto-increment, 6-4 palette written, 3-1 second sprite,
		/// Layer 2 and ULA palettes.
		/// </summary>
		public static int PaletteControl = 0;

		public static bool FlagA1 = false;

		public static bool FlagA2 = false;

		public static bool FlagA3 = false;

		public static int Extra1Shadow = 0;

		/// <summary>
		/// Layer 2 control (reg 0x70): bits 5-4 resolution, 3-0 palette offset.
		/// </summary>
		public static int Layer2Control = 0;

		public static int Extra2Shadow = 0;

		/// <summary>
		/// Sprite attribute slot (port 0x303B); SpriteAttributeIndex is the attribute byte next
		/// written through port 0x57.
		/// </summary>
		public static int SpriteSlot = 0;

		/// <summary>
		/// Global transparency colour (reg 0x14) shifted to 9 bits.
		/// </summary>
		public static int TransparentColour = 227;

		/// <summary>
		/// Sprite transparency index (reg 0x4B).
		/// </summary>
		public static int SpriteTransparentIndex = 227;

		/// <summary>
		/// Fallback colour (reg 0x4A) as a 9-bit palette value.
		/// </summary>
		public static int FallbackColour = 0;

		public static int SpriteAttributeIndex = 0;

		/// <summary>
		/// Sprite pattern address written through port 0x5B.
		/// </summary>
		public static int SpritePatternAddress = 0;

		/// <summary>
		/// Default tilemap attribute (reg 0x6C).
		/// </summary>
		public static int TilemapDefaultAttribute = 0;

		public static bool LatchB1 = false;

		public static bool LatchB2 = false;

		/// <summary>
		/// Tilemap transparency index (reg 0x4C).
		/// </summary>
		public static int TilemapTransparentIndex = 15;

		public static bool FlagB1 = false;

		public static bool FlagB2 = false;

		public static bool FlagB3 = false;

		public static bool FlagB4 = false;

		/// <summary>
		/// Tilemap control (reg 0x6B): bit 7 on, 6 80 columns, 5 no attributes, 4 second palette, 3
		/// text mode, 1 512 tiles, 0 tilemap over the ULA.
		/// </summary>
		public static int TilemapControl = 0;

		/// <summary>
		/// Tilemap base (reg 0x6E) and tile definitions base (reg 0x6F, TileDefinitionsBase), high
		/// bytes in bank 5.
		/// </summary>
		public static int TilemapBase = 108;

		public static int BaseOffset = 14336;

		public static int TileDefinitionsBase = 76;

		/// <summary>
		/// First byte of a 9-bit colour (reg 0x44), waiting while PaletteFirstByteHeld is set.
		/// </summary>
		public static int PaletteFirstByte = 0;

		public static bool ReadyFlag = true;

		public static bool PaletteFirstByteHeld = false;

		public static bool ModeFlag2 = false;

		public static int Extra8 = 0;

		public static int Mask2 = 15;

		public static int Extra9 = 0;

		public static int ScreenRotation = 0;

		/// <summary>
		/// Reset to the current time by every ResetState call.
		/// </summary>
		public static DateTime StartTime = DateTime.Now;

		/// <summary>
		/// Which of X1, X2, Y1, Y2 of each clip window regs 0x18 to 0x1B write next.
		/// </summary>
		public static int Layer2ClipIndex = 0;

		public static int SpriteClipIndex = 0;

		public static int UlaClipIndex = 0;

		public static int TilemapClipIndex = 0;

		/// <summary>
		/// Guards all six pool lists. Every pool method enters it in write mode, and ResetState
		/// holds it while it builds the lists.
		/// </summary>
		public static ReaderWriterLockSlim BlockLock = new ReaderWriterLockSlim();

		/// <summary>
		/// Row buffers are sized from these: 960 * 768 * 4 bytes of pixels plus RowPadding gives
		/// 2957312 bytes. AcquireRowBuffer and RebuildRowBuffers read them at allocation time, so a
		/// change only affects buffers made afterwards.
		/// </summary>
		public static int BufferWidth = 960;

		public static int BufferHeight = 768;

		public static int ViewWidth = 960;

		public static int RightColumnWidth = 330;

		public static int StackPanelX = 0;

		public static int StackPanelY = 0;

		public static int StackPanelWidth = 82;

		public static int StackPanelHeight = 161;

		public static int StackPanelTop = 3;

		public static int RegistersPanelX = 0;

		public static int RegistersPanelY = 0;

		public static int RegistersPanelWidth = 243;

		public static int RegistersPanelHeight = 121;

		public static int RegistersPanelTop = 3;

		public static int FlagsPanelX = 0;

		public static int FlagsPanelY = 0;

		public static int FlagsPanelWidth = 243;

		public static int FlagsPanelHeight = 38;

		public static int FlagsPanelTop = 126;

		public static int SystemPanelX = 0;

		public static int SystemPanelY = 0;

		public static int SystemPanelWidth = 327;

		public static int SystemPanelHeight = 184;

		public static int SystemPanelTop = 166;

		public static int PairsPanelX = 0;

		public static int PairsPanelY = 0;

		public static int PairsPanelWidth = 327;

		public static int PairsPanelHeight = 69;

		public static int Sprite4W = 416;

		public static int ScreenPanelX = 0;

		public static int ScreenPanelY = 0;

		public static int ScreenPanelWidth = 327;

		public static int ScreenPanelHeight = 262;

		public static int Sprite5X = 345;

		public static int CommandPanelX = 0;

		public static int CommandPanelY = 0;

		public static int CommandPanelWidth = 0;

		public static int CommandPanelHeight = 29;

		public static int CommandPanelMargin = 3;

		public static int CommandPanelFromBottom = 81;

		public static int DumpPanelX = 0;

		public static int DumpPanelY = 0;

		public static int DumpPanelWidth = 0;

		public static int DumpPanelHeight = 0;

		public static int DumpPanelLeft = 3;

		public static int DumpPanelFromBottom = 239;

		public static int CodePanelX = 0;

		public static int CodePanelY = 0;

		public static int CodePanelRight = 0;

		public static int CodePanelBottom = 0;

		public static int CodePanelMargin = 3;

		public static int CodePanelTop = 3;

		/// <summary>
		/// Set from StringDecryptor.Text69 on every ResetState call.
		/// </summary>
		public static string Version;

		public static IntPtr UlaPalette1Alloc;

		public static unsafe uint* UlaPalette1;

		public static IntPtr UlaPalette2Alloc;

		public static unsafe uint* UlaPalette2;

		public static IntPtr Layer2Palette1Alloc;

		public static IntPtr Layer2Palette2Alloc;

		public static unsafe uint* Layer2Palette1;

		public static unsafe uint* Layer2Palette2;

		public static IntPtr SpritePalette1Alloc;

		public static IntPtr SpritePalette2Alloc;

		public static unsafe uint* SpritePalette1;

		public static unsafe uint* SpritePalette2;

		public static IntPtr TilemapPalette1Alloc;

		public static IntPtr TilemapPalette2Alloc;

		public static unsafe uint* TilemapPalette1;

		public static unsafe uint* TilemapPalette2;

		public static IntPtr ShiftTableAlloc;

		public static IntPtr ShiftTableBAlloc;

		public static unsafe int* ShiftTable;

		public static unsafe int* ShiftTableB;

		/// <summary>
		/// The palettes in use, the first or second of each as palette control (reg 0x43) and
		/// tilemap control (reg 0x6B) pick them; ActiveLayer2Priority holds the Layer 2 palette's
		/// priority bits.
		/// </summary>
		public static unsafe uint* ActiveUlaPalette;

		public static unsafe uint* SpareBufferA;

		public static unsafe uint* ActiveLayer2Palette;

		public static unsafe uint* ActiveSpritePalette;

		public static unsafe uint* ActiveTilemapPalette;

		public static IntPtr SpareAllocA;

		public static unsafe int* SavedShiftTable;

		public static IntPtr Layer2Priority1Alloc;

		public static IntPtr Layer2Priority2Alloc;

		public static unsafe bool* Layer2Priority1;

		public static unsafe bool* Layer2Priority2;

		public static unsafe bool* ActiveLayer2Priority;

		/// <summary>
		/// Sixteen 8-bit start colours. InitLookupTables widens each one to 9 bits and writes it to
		/// three places in both ULA palettes.
		/// </summary>
		private static int[] DefaultPalette = new[] { 0, 2, 160, 162, 20, 22, 180, 182, 0, 3, 224, 231, 28, 31, 252, 255 };

		/// <summary>
		/// Maps a 3-bit colour level to an 8-bit channel, level * 255 / 7 rounded to nearest: level
		/// 1 gives 36, level 2 gives 73, level 7 gives 255.
		/// </summary>
		public static int[] channelLookup = new[] { 0, 36, 73, 109, 146, 182, 219, 255 };

		/// <summary>
		/// Number of blocks and row buffers that ResetState allocates up front and that
		/// RebuildRowBuffers recreates.
		/// </summary>
		public const int BlockCount = 8;

		/// <summary>
		/// Every preallocated block. FillTables and VerifyTables walk this list, while FreeBlocks
		/// and ReleasedBlocks record where each block currently sits.
		/// </summary>
		public static List<IntPtr> BlockList;

		/// <summary>
		/// Blocks ready for AcquireBlock, which takes from the front.
		/// </summary>
		public static List<IntPtr> FreeBlocks;

		/// <summary>
		/// Blocks handed back through ReleaseBlock that are not yet reusable; ReclaimBlock and
		/// RecycleBlocks move them to FreeBlocks.
		/// </summary>
		public static List<IntPtr> ReleasedBlocks;

		/// <summary>
		/// Every row buffer allocated by ResetState or RebuildRowBuffers; RebuildRowBuffers frees
		/// each one listed here.
		/// </summary>
		public static List<IntPtr> RowBufferList;

		public static List<IntPtr> FreeRowBuffers;

		public static List<IntPtr> ReleasedRowBuffers;

		public static IFrameSource DebuggerTexture;

		public static IntPtr NullHandle;

		/// <summary>
		/// ResetState sets this to null when it first allocates; in this class only GetActivePlane
		/// and SetActivePlane touch it.
		/// </summary>
		public static unsafe uint* ActivePlane = null;

		public static IntPtr LastFrameBlock;

		public static unsafe uint* SpareTable;

		public static IntPtr UlaLineAlloc;

		/// <summary>
		/// Line buffers of one raster line: ULA, Layer 2 and tilemap, 640 pixels each; sprites,
		/// 320 pixels.
		/// </summary>
		public static unsafe uint* UlaLine;

		public static IntPtr SpriteLineAlloc;

		public static unsafe uint* SpriteLine;

		public static IntPtr TilemapLineAlloc;

		public static unsafe uint* TilemapLine;

		public static IntPtr TableFiveAlloc;

		public static unsafe uint* TableFive;

		public static IntPtr TableSixAlloc;

		public static unsafe uint* TableSix;

		public static IntPtr TableSevenAlloc;

		public static unsafe uint* TableSeven;

		public static IntPtr Layer2LineAlloc;

		public static unsafe uint* Layer2Line;

		public static IntPtr TableEightAlloc;

		public static unsafe uint* TableEight;

		public static IntPtr DebuggerScreenAlloc;

		public static unsafe uint* DebuggerScreen;

		public static SSprite[] Sprites;

		public const int BankSizeHigh = 4128768;

		public const int BankSizeLow = 4063232;

		/// <summary>
		/// 512 opaque ARGB colours, one per 9-bit colour value, filled by InitLookupTables into a
		/// 2048-byte allocation.
		/// </summary>
		public static unsafe uint* Palette;

		public static IntPtr PaletteAlloc;

		/// <summary>
		/// When false, the render thread is never started, and WaitForPending and StopRenderThread
		/// return at once.
		/// </summary>
		public static bool ThreadEnabled = false;

		/// <summary>
		/// Interlocked counters shared by RenderLoop and its callers. ActiveWorkers counts running
		/// loops, PendingRequests counts scanlines still to render, NextRequest holds the scanline
		/// number, and StopSignal above 0 ends the loop.
		/// </summary>
		public static long ActiveWorkers;

		public static long PendingRequests;

		public static long NextRequest;

		public static long StopSignal;

		public static Thread RenderThread;

		public static int GetStride()
		{
			return RowCount * 8;
		}

		public static unsafe uint* GetActivePlane()
		{
			return ActivePlane;
		}

		public static unsafe void SetActivePlane(uint* plane)
		{
			ActivePlane = plane;
		}

		/// <summary>
		/// Applies at most one wrap, so the result stays inside 0..LinesPerFrame-1 only when the
		/// raw sum lies in -LinesPerFrame..2*LinesPerFrame-1. Example: RasterLine 10,
		/// FirstDisplayLine 64, ScrollY 0 gives -54 + 312 = 258.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int ComputeWrapOffset()
		{
			int offset = RasterLine - FirstDisplayLine + ScrollY;
			if (offset < 0)
			{
				offset += LinesPerFrame;
			}
			else if (offset >= LinesPerFrame)
			{
				offset -= LinesPerFrame;
			}
			return offset;
		}

		/// <summary>
		/// Fills the palettes, the Layer 2 priority bits and the colour table. It writes through
		/// their pointers, so the tables must already be allocated.
		/// </summary>
		public static unsafe void InitLookupTables()
		{
			for (int i = 0; i < 16; i++)
			{
				// Shifts the 8-bit value left into 9 bits, then sets bit 0 if either of the two
				// lowest original bits was set. Example: entry 2 gives bb 4 and value 5; entry 3
				// gives bb 6 and value 7; entry 160 gives 320.
				uint bb = (uint)((DefaultPalette[i] << 1) & 510);
				uint value = bb | ((bb & 2u) >> 1) | ((bb & 4u) >> 2);
				// Each of the 16 colours lands at index i, i + 16 and i + 128 of both ULA
				// palettes. This method writes no other ULA palette entries.
				UlaPalette1[i] = value;
				UlaPalette1[i + 16] = value;
				UlaPalette1[i + 128] = value;
				UlaPalette2[i] = value;
				UlaPalette2[i + 16] = value;
				UlaPalette2[i + 128] = value;
			}
			// These per-index tables start as identity maps in the same 9-bit form, and the
			// priority bits start cleared. Each table holds 256 entries, and its 9216-byte allocation has
			// room for that.
			for (int i = 0; i < 256; i++)
			{
				uint bb = (uint)((i << 1) & 510);
				uint value = bb | ((bb & 2u) >> 1) | ((bb & 4u) >> 2);
				Layer2Palette2[i] = value;
				Layer2Palette1[i] = value;
				SpritePalette1[i] = value;
				SpritePalette2[i] = value;
				Layer2Priority1[i] = false;
				Layer2Priority2[i] = false;
				TilemapPalette1[i] = value;
				TilemapPalette2[i] = value;
				// The shift tables map an index i to 2 * i, for example 100 to 200.
				ShiftTable[i] = i << 1;
				ShiftTableB[i] = i << 1;
			}
			// Splits i into three 3-bit fields: bits 8-6 red, 5-3 green and 2-0 blue. It scales
			// each field through channelLookup and sets alpha to 255. Example: 448 gives
			// 0xFFFF0000, 56 gives 0xFF00FF00 and 511 gives 0xFFFFFFFF.
			for (int i = 0; i < 512; i++)
			{
				uint red = (uint)(channelLookup[(i & 448) >> 6] << 16);
				uint green = (uint)(channelLookup[(i & 56) >> 3] << 8);
				uint blue = (uint)channelLookup[i & 7];
				Palette[i] = 4278190080u | red | green | blue;
			}
		}

		/// <summary>
		/// The palette a palette control selection (reg 0x43 bits 6-4) names: ULA, Layer 2,
		/// sprites, tilemap; 4 and up the second palette of each.
		/// </summary>
		public static unsafe uint* PaletteTable(int select)
		{
			switch (select & 7)
			{
				case 0:
					return UlaPalette1;
				case 4:
					return UlaPalette2;
				case 1:
					return Layer2Palette1;
				case 5:
					return Layer2Palette2;
				case 2:
					return SpritePalette1;
				case 6:
					return SpritePalette2;
				case 3:
					return TilemapPalette1;
				// select & 7 leaves 0..7, so the default case is reached only with 7.
				default:
					return TilemapPalette2;
			}
		}

		/// <summary>
		/// Restores every register to its power-on value. Some fields are set twice, and the later
		/// value wins: TransparentColour ends at 454 and FallbackColour at 455, not 227 and 0.
		/// </summary>
		public static unsafe void ResetState()
		{
			LinesPerFrame = 312;
			if (AppState.vSyncRefreshRate)
			{
				LinesPerFrame = 262;
			}
			RowCount = 224;
			FirstDisplayLine = 64;
			TileSize = 32;
			GridStep = 32;
			SpriteClipLeft = 0;
			SpriteClipRight = 319;
			SpriteClipTop = 0;
			SpriteClipBottom = 255;
			TilemapClipLeft = 0;
			TilemapClipRight = 319;
			TilemapClipTop = 0;
			TilemapClipBottom = 255;
			Clip2Left = 0;
			Clip2Right = 319;
			ViewXMin = 0;
			ViewXMax = 255;
			UlaClipLeft = 0;
			UlaClipRight = 255;
			UlaClipTop = 0;
			UlaClipBottom = 191;
			FrameCounter = 0u;
			Layer2ClipLeft = 0;
			Layer2ClipRight = 255;
			Layer2ClipTop = 0;
			Layer2ClipBottom = 191;
			ScrollMin = 0;
			ScrollMax = 319;
			ZoomMin = 0;
			ZoomMax = 255;
			LatchOn = false;
			LatchedFlag = false;
			UlaScrollX = 0;
			RasterLine = 0;
			ScrollY = 0;
			UlaScrollY = 0;
			Layer2ScrollX = 0;
			TilemapScrollX = 0;
			Layer2ScrollY = 0;
			TilemapScrollY = 0;
			TickCount = 0L;
			Layer2Bank = 8;
			Layer2Access = 0;
			BankLatch = false;
			BankLatch2 = false;
			Layer2ShadowBank = 11;
			BankYShadow = 0;
			PaletteIndex = 0;
			ModeAMask = 15;
			ModeB = 4;
			ModeBShadow = 0;
			UlaControl = 0;
			PriorityAShadow = 0;
			SpriteLayerControl = 0;
			PriorityBShadow = 0;
			Extra0 = 0;
			Extra0Shadow = 0;
			PaletteControl = 0;
			Extra1Shadow = 0;
			Layer2Control = 0;
			Extra2Shadow = 0;
			SpriteSlot = 0;
			TransparentColour = 227;
			SpriteTransparentIndex = 227;
			FallbackColour = 0;
			SpriteAttributeIndex = 0;
			SpritePatternAddress = 0;
			TilemapDefaultAttribute = 0;
			LatchB1 = false;
			LatchB2 = false;
			TilemapTransparentIndex = 15;
			FlagB1 = false;
			FlagB2 = false;
			FlagB3 = false;
			FlagB4 = false;
			TilemapControl = 0;
			TilemapBase = 108;
			BaseOffset = 14336;
			TileDefinitionsBase = 76;
			PaletteFirstByte = 0;
			ReadyFlag = true;
			PaletteFirstByteHeld = false;
			ModeFlag2 = false;
			Extra8 = 0;
			Mask2 = 15;
			Version = StringDecryptor.Text69();
			StartTime = DateTime.Now;
			Layer2ClipIndex = 0;
			SpriteClipIndex = 0;
			UlaClipIndex = 0;
			TilemapClipIndex = 0;
			TilemapClipLeft = 0;
			TilemapClipRight = 319;
			TilemapClipTop = 0;
			TilemapClipBottom = 255;
			UlaClipLeft = 0;
			UlaClipRight = 255;
			UlaClipTop = 0;
			UlaClipBottom = 191;
			Layer2ClipLeft = 0;
			Layer2ClipRight = 255;
			Layer2ClipTop = 0;
			Layer2ClipBottom = 191;
			LatchOn = false;
			LatchedFlag = false;
			UlaScrollX = 0;
			RasterLine = 0;
			ScrollY = 0;
			TilemapScrollX = 0;
			Layer2ScrollY = 0;
			UlaScrollY = 0;
			Layer2ScrollX = 0;
			BankLatch = false;
			BankLatch2 = false;
			Layer2ShadowBank = 11;
			ModeAMask = 15;
			ModeB = 4;
			ModeBShadow = 0;
			UlaControl = 0;
			PriorityAShadow = 0;
			SpriteLayerControl = 0;
			PriorityBShadow = 0;
			Extra0 = 0;
			Extra0Shadow = 0;
			Extra1Shadow = 0;
			Layer2Control = 0;
			Extra2Shadow = 0;
			SpriteSlot = 0;
			TransparentColour = 454;
			SpriteTransparentIndex = 227;
			FallbackColour = 455;
			SpriteAttributeIndex = 0;
			Extra8 = 0;
			Mask2 = 15;
			Layer2ClipIndex = 0;
			SpriteClipIndex = 0;
			LatchB2 = false;
			UlaClipIndex = 0;
			TilemapClipIndex = 0;
			// The allocation block runs only when the pools do not exist yet. A later reset keeps
			// every buffer and pointer and only restores values. The write lock covers the pool
			// lists while they are built.
			BlockLock.EnterWriteLock();
			if (BlockList == null || BlockList.Count == 0)
			{
				BlockList = new List<IntPtr>();
				ReleasedBlocks = new List<IntPtr>();
				FreeBlocks = new List<IntPtr>();
				ReleasedRowBuffers = new List<IntPtr>();
				FreeRowBuffers = new List<IntPtr>();
				RowBufferList = new List<IntPtr>();
				for (int i = 0; i < BlockCount; i++)
				{
					// Each block is 663552 bytes: 655360 bytes of data, then 8192 bytes for the
					// 2048 guard values that FillTables writes at element 163840.
					IntPtr block = Globals.Alloc(663552);
					FreeBlocks.Add(block);
					BlockList.Add(block);
					IntPtr rowBuffer = Globals.Alloc(BufferWidth * BufferHeight * 4 + RowPadding);
					FreeRowBuffers.Add(rowBuffer);
					RowBufferList.Add(rowBuffer);
				}
				SetActivePlane(null);
				NullHandle = IntPtr.Zero;
				UlaLineAlloc = Globals.Alloc(10752);
				UlaLine = (uint*)UlaLineAlloc.ToPointer();
				SpriteLineAlloc = Globals.Alloc(10240);
				SpriteLine = (uint*)SpriteLineAlloc.ToPointer();
				TilemapLineAlloc = Globals.Alloc(10752);
				TilemapLine = (uint*)TilemapLineAlloc.ToPointer();
				TableFiveAlloc = Globals.Alloc(10752);
				TableFive = (uint*)TableFiveAlloc.ToPointer();
				TableSixAlloc = Globals.Alloc(10752);
				TableSix = (uint*)TableSixAlloc.ToPointer();
				TableSevenAlloc = Globals.Alloc(10752);
				TableSeven = (uint*)TableSevenAlloc.ToPointer();
				Layer2LineAlloc = Globals.Alloc(10752);
				Layer2Line = (uint*)Layer2LineAlloc.ToPointer();
				Layer2Palette1Alloc = Globals.Alloc(9216);
				Layer2Palette1 = (uint*)Layer2Palette1Alloc.ToPointer();
				Layer2Palette2Alloc = Globals.Alloc(9216);
				Layer2Palette2 = (uint*)Layer2Palette2Alloc.ToPointer();
				SpritePalette1Alloc = Globals.Alloc(9216);
				SpritePalette2Alloc = Globals.Alloc(9216);
				SpritePalette1 = (uint*)SpritePalette1Alloc.ToPointer();
				SpritePalette2 = (uint*)SpritePalette2Alloc.ToPointer();
				UlaPalette1Alloc = Globals.Alloc(9216);
				UlaPalette2Alloc = Globals.Alloc(9216);
				UlaPalette1 = (uint*)UlaPalette1Alloc.ToPointer();
				UlaPalette2 = (uint*)UlaPalette2Alloc.ToPointer();
				TilemapPalette1Alloc = Globals.Alloc(9216);
				TilemapPalette2Alloc = Globals.Alloc(9216);
				TilemapPalette1 = (uint*)TilemapPalette1Alloc.ToPointer();
				TilemapPalette2 = (uint*)TilemapPalette2Alloc.ToPointer();
				ShiftTableAlloc = Globals.Alloc(9216);
				ShiftTable = (int*)ShiftTableAlloc.ToPointer();
				ShiftTableBAlloc = Globals.Alloc(9216);
				ShiftTableB = (int*)ShiftTableBAlloc.ToPointer();
				Layer2Priority1Alloc = Globals.Alloc(9216);
				Layer2Priority1 = (bool*)Layer2Priority1Alloc.ToPointer();
				Layer2Priority2Alloc = Globals.Alloc(9216);
				Layer2Priority2 = (bool*)Layer2Priority2Alloc.ToPointer();
				// The lock is released here, before the remaining tables are made, since those are
				// not pool lists.
				BlockLock.ExitWriteLock();
				TableEightAlloc = Globals.Alloc(10240);
				TableEight = (uint*)TableEightAlloc.ToPointer();
				DebuggerScreenAlloc = Globals.Alloc(2957312);
				DebuggerScreen = (uint*)DebuggerScreenAlloc.ToPointer();
				Sprites = new SSprite[SpriteLimit];
				// FillTables writes guards into the blocks, row buffers, line buffers and
				// DebuggerScreen, so it must follow all of their allocations.
				FillTables();
				// Palette is allocated after FillTables but before InitLookupTables below, which
				// writes all 512 of its entries.
				PaletteAlloc = Globals.Alloc(2048);
				Palette = (uint*)PaletteAlloc.ToPointer();
			}
			else
			{
				// The pools already exist, so the lock is released without allocating.
				BlockLock.ExitWriteLock();
			}
			// Runs on every reset to restore all palettes and shift tables, and it relies on the
			// allocations above having been made once.
			InitLookupTables();
			// Sprites exists only after the first allocation pass, so this loop depends on that
			// pass having run.
			for (int j = 0; j < SpriteLimit; j++)
			{
				Sprites[j] = default(SSprite);
			}
			// The first palette of each layer becomes active. SavedShiftTable points at ShiftTable
			// itself, not at a copy.
			ActiveUlaPalette = UlaPalette1;
			ActiveLayer2Palette = Layer2Palette1;
			ActiveLayer2Priority = Layer2Priority1;
			ActiveSpritePalette = SpritePalette1;
			ActiveTilemapPalette = TilemapPalette1;
			SavedShiftTable = ShiftTable;
		}

		/// <summary>
		/// Releases native memory with Marshal.FreeHGlobal. Each handle is tested against
		/// IntPtr.Zero first, so a table that was never allocated is skipped.
		/// </summary>
		public static void FreeAllocations()
		{
			if (UlaLineAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(UlaLineAlloc);
			}
			if (SpriteLineAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(SpriteLineAlloc);
			}
			if (Layer2LineAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(Layer2LineAlloc);
			}
			if (TilemapLineAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(TilemapLineAlloc);
			}
			if (TableFiveAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(TableFiveAlloc);
			}
			if (TableSixAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(TableSixAlloc);
			}
			if (TableSevenAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(TableSevenAlloc);
			}
			if (TableEightAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(TableEightAlloc);
			}
			if (Layer2Palette1Alloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(Layer2Palette1Alloc);
			}
			if (Layer2Palette2Alloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(Layer2Palette2Alloc);
			}
			if (SpritePalette1Alloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(SpritePalette1Alloc);
			}
			if (SpritePalette2Alloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(SpritePalette2Alloc);
			}
			if (UlaPalette1Alloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(UlaPalette1Alloc);
			}
			if (UlaPalette2Alloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(UlaPalette2Alloc);
			}
			if (TilemapPalette1Alloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(TilemapPalette1Alloc);
			}
			if (TilemapPalette2Alloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(TilemapPalette2Alloc);
			}
			if (ShiftTableAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(ShiftTableAlloc);
			}
			if (ShiftTableBAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(ShiftTableBAlloc);
			}
			// Blocks are freed by walking FreeBlocks, skipping zero handles.
			if (FreeBlocks != null)
			{
				for (int i = 0; i < FreeBlocks.Count; i++)
				{
					if (FreeBlocks[i] != IntPtr.Zero)
					{
						Marshal.FreeHGlobal(FreeBlocks[i]);
					}
				}
			}
			if (PaletteAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(PaletteAlloc);
			}
		}

		/// <summary>
		/// Hands out the first free block, creating a 663552-byte block when none is free. A block
		/// made here is not added to BlockList, so FillTables and VerifyTables do not cover it. The
		/// caller owns the block until it passes it to ReleaseBlock.
		/// </summary>
		public static IntPtr AcquireBlock()
		{
			BlockLock.EnterWriteLock();
			if (FreeBlocks.Count == 0)
			{
				FreeBlocks.Add(Globals.Alloc(663552));
			}
			IntPtr block = FreeBlocks[0];
			FreeBlocks.RemoveAt(0);
			BlockLock.ExitWriteLock();
			return block;
		}

		/// <summary>
		/// With toFront set, the block goes straight back to the head of FreeBlocks, so the next
		/// AcquireBlock returns it. Otherwise it waits in ReleasedBlocks and cannot be acquired
		/// until ReclaimBlock or RecycleBlocks moves it. Releasing the same block twice puts it in
		/// the lists twice.
		/// </summary>
		public static void ReleaseBlock(IntPtr block, bool toFront = false)
		{
			BlockLock.EnterWriteLock();
			if (!toFront)
			{
				ReleasedBlocks.Add(block);
			}
			else
			{
				FreeBlocks.Insert(0, block);
			}
			BlockLock.ExitWriteLock();
		}

		/// <summary>
		/// Moves the oldest released block to the end of FreeBlocks and returns its handle, or
		/// returns IntPtr.Zero when nothing is released. The returned block stays in FreeBlocks, so
		/// a later AcquireBlock can still hand it out.
		/// </summary>
		public static IntPtr ReclaimBlock()
		{
			BlockLock.EnterWriteLock();
			IntPtr result = IntPtr.Zero;
			if (ReleasedBlocks.Count > 0)
			{
				result = ReleasedBlocks[0];
				ReleasedBlocks.RemoveAt(0);
				FreeBlocks.Add(result);
			}
			BlockLock.ExitWriteLock();
			return result;
		}

		/// <summary>
		/// Makes every released block and row buffer reusable at once, appending them to the free
		/// lists in release order.
		/// </summary>
		public static void RecycleBlocks()
		{
			BlockLock.EnterWriteLock();
			FreeBlocks.AddRange(ReleasedBlocks);
			ReleasedBlocks.Clear();
			FreeRowBuffers.AddRange(ReleasedRowBuffers);
			ReleasedRowBuffers.Clear();
			BlockLock.ExitWriteLock();
		}

		/// <summary>
		/// Follows the same scheme as AcquireBlock for row buffers of BufferWidth * BufferHeight *
		/// 4 + RowPadding bytes. A buffer made here when the free list is empty is not in
		/// RowBufferList.
		/// </summary>
		public static IntPtr AcquireRowBuffer()
		{
			BlockLock.EnterWriteLock();
			if (FreeRowBuffers.Count == 0)
			{
				FreeRowBuffers.Add(Marshal.AllocHGlobal(BufferWidth * BufferHeight * 4 + RowPadding));
			}
			IntPtr buffer = FreeRowBuffers[0];
			FreeRowBuffers.RemoveAt(0);
			BlockLock.ExitWriteLock();
			return buffer;
		}

		/// <summary>
		/// Follows the same scheme as ReleaseBlock: toFront makes the buffer the next one
		/// AcquireRowBuffer returns.
		/// </summary>
		public static void ReleaseRowBuffer(IntPtr buffer, bool toFront = false)
		{
			BlockLock.EnterWriteLock();
			if (!toFront)
			{
				ReleasedRowBuffers.Add(buffer);
			}
			else
			{
				FreeRowBuffers.Insert(0, buffer);
			}
			BlockLock.ExitWriteLock();
		}

		/// <summary>
		/// Follows the same scheme as ReclaimBlock for row buffers, returning IntPtr.Zero when
		/// nothing is released.
		/// </summary>
		public static IntPtr ReclaimRowBuffer()
		{
			BlockLock.EnterWriteLock();
			IntPtr result = IntPtr.Zero;
			if (ReleasedRowBuffers.Count > 0)
			{
				result = ReleasedRowBuffers[0];
				ReleasedRowBuffers.RemoveAt(0);
				FreeRowBuffers.Add(result);
			}
			BlockLock.ExitWriteLock();
			return result;
		}

		/// <summary>
		/// Frees every buffer in RowBufferList, including any a caller still holds, then makes
		/// BlockCount new ones at the current BufferWidth and BufferHeight. Callers must not keep a
		/// row buffer across this call.
		/// </summary>
		public static void RebuildRowBuffers()
		{
			BlockLock.EnterWriteLock();
			foreach (IntPtr current in RowBufferList)
			{
				Globals.Free(current);
			}
			FreeRowBuffers.Clear();
			ReleasedRowBuffers.Clear();
			RowBufferList.Clear();
			for (int i = 0; i < BlockCount; i++)
			{
				IntPtr buffer = Globals.Alloc(BufferWidth * BufferHeight * 4 + RowPadding);
				FreeRowBuffers.Add(buffer);
				RowBufferList.Add(buffer);
			}
			BlockLock.ExitWriteLock();
		}

		/// <summary>
		/// Writes guard values 0..2047 just past the data of each table. VerifyTables reads them
		/// back at the same offsets.
		/// </summary>
		public static unsafe void FillTables()
		{
			for (int i = 0; i < BlockCount; i++)
			{
				uint* block = (uint*)BlockList[i].ToPointer();
				// 163840 four-byte elements are 655360 bytes, the data part of a 663552-byte
				// block, so the guards fill its last 8192 bytes. The * 4L / 4L cancels out, so the
				// offset counts elements.
				int blockGuard = 163840;
				for (uint index = 0u; index < 2048u; index += 1u)
				{
					*(int*)(block + ((long)blockGuard + (long)(ulong)index) * 4L / 4L) = (int)index;
				}
				uint* rowBuffer = (uint*)RowBufferList[i].ToPointer();
				// 737280 elements equal 960 * 768, the row buffer pixel count at the default
				// BufferWidth and BufferHeight, so the guards then fill the RowPadding bytes.
				int rowGuard = 737280;
				for (uint index = 0u; index < 2048u; index += 1u)
				{
					*(int*)(rowBuffer + ((long)rowGuard + (long)(ulong)index) * 4L / 4L) = (int)index;
				}
			}
			// The guards sit just past each table's data area. UlaLine is 640 data entries plus
			// 2048 guards: (640 + 2048) * 4 = 10752 bytes. SpriteLine and TableEight are 512
			// entries plus 2048 guards: 10240 bytes. DebuggerScreen is 2957312 bytes, which is
			// 2949120 bytes of pixels plus 8192 guard bytes.
			for (uint index = 0u; index < 2048u; index += 1u)
			{
				*(int*)(UlaLine + ((long)(ulong)(640u + index)) * 4L / 4L) = (int)index;
				*(int*)(SpriteLine + ((long)(ulong)(512u + index)) * 4L / 4L) = (int)index;
				*(int*)(Layer2Line + ((long)(ulong)(640u + index)) * 4L / 4L) = (int)index;
				*(int*)(TilemapLine + ((long)(ulong)(640u + index)) * 4L / 4L) = (int)index;
				*(int*)(TableFive + ((long)(ulong)(640u + index)) * 4L / 4L) = (int)index;
				*(int*)(TableSix + ((long)(ulong)(640u + index)) * 4L / 4L) = (int)index;
				*(int*)(TableEight + ((long)(ulong)(512u + index)) * 4L / 4L) = (int)index;
				*(int*)(DebuggerScreen + ((BufferHeight * BufferWidth + (long)(ulong)index) * 4L) / 4L) = (int)index;
			}
		}

		/// <summary>
		/// Reads back the guards FillTables wrote, at the same offsets, and compares each one with
		/// its index.
		/// </summary>
		public static unsafe void VerifyTables()
		{
			for (int i = 0; i < BlockCount; i++)
			{
				uint* block = (uint*)BlockList[i].ToPointer();
				int blockGuard = 163840;
				for (uint index = 0u; index < 2048u; index += 1u)
				{
					if (index != *(uint*)(block + ((long)blockGuard + (long)(ulong)index) * 4L / 4L))
					{
						int marker = 12;
					}
				}
				uint* rowBuffer = (uint*)RowBufferList[i].ToPointer();
				int rowGuard = 737280;
				for (uint index = 0u; index < 2048u; index += 1u)
				{
					if (index != *(uint*)(rowBuffer + ((long)rowGuard + (long)(ulong)index) * 4L / 4L))
					{
						int marker = 12;
					}
				}
			}
			for (uint index = 0u; index < 2048u; index += 1u)
			{
				// failedTable numbers the line tables 0 to 6 in the order checked. If several
				// differ at one index, the last one checked is recorded.
				int failedTable = -1;
				if (*(uint*)(UlaLine + ((long)(ulong)(640u + index)) * 4L / 4L) != index)
				{
					failedTable = 0;
				}
				if (*(uint*)(SpriteLine + ((long)(ulong)(512u + index)) * 4L / 4L) != index)
				{
					failedTable = 1;
				}
				if (*(uint*)(Layer2Line + ((long)(ulong)(640u + index)) * 4L / 4L) != index)
				{
					failedTable = 2;
				}
				if (*(uint*)(TilemapLine + ((long)(ulong)(640u + index)) * 4L / 4L) != index)
				{
					failedTable = 3;
				}
				if (*(uint*)(TableFive + ((long)(ulong)(640u + index)) * 4L / 4L) != index)
				{
					failedTable = 4;
				}
				if (*(uint*)(TableSix + ((long)(ulong)(640u + index)) * 4L / 4L) != index)
				{
					failedTable = 5;
				}
				if (*(uint*)(TableEight + ((long)(ulong)(512u + index)) * 4L / 4L) != index)
				{
					failedTable = 6;
				}
				if (failedTable >= 0)
				{
					int marker = 12;
				}
			}
		}

		/// <summary>
		/// Worker body: it spins without sleeping, and whenever PendingRequests is above 0 it
		/// renders the scanline in NextRequest and then lowers the count. The producer has to store
		/// NextRequest before it raises PendingRequests, because the worker reads NextRequest when
		/// it acts. ActiveWorkers is raised on entry and lowered on exit so that StopRenderThread
		/// can wait for it.
		/// </summary>
		public static void RenderLoop()
		{
			Interlocked.Increment(ref ActiveWorkers);
			do
			{
				if (Interlocked.Read(ref PendingRequests) > 0L)
				{
					int request = (int)Interlocked.Read(ref NextRequest);
					Emulation.RenderScanline(request, true);
					// The decrement comes after rendering, so WaitForPending only returns once
					// this scanline is finished.
					Interlocked.Decrement(ref PendingRequests);
				}
			}
			while (Interlocked.Read(ref StopSignal) <= 0L);
			// StopSignal is tested after each pass, so a request already taken is finished before
			// the loop ends.
			Interlocked.Decrement(ref ActiveWorkers);
		}

		/// <summary>
		/// Blocks the caller, spinning, until the worker has brought PendingRequests down to 0.
		/// Without ThreadEnabled no worker runs to lower the count, so it returns at once.
		/// </summary>
		public static void WaitForPending()
		{
			if (!ThreadEnabled)
			{
				return;
			}
			while (Interlocked.Read(ref PendingRequests) != 0L)
			{
				int spin = 12;
				spin++;
			}
		}

		public static void StartRenderThread()
		{
			if (!ThreadEnabled)
			{
				return;
			}
			Logger.WriteLine(StringDecryptor.RenderThreadStartLog(), new object[0]);
			// StopSignal is cleared before the thread starts; if it were left above 0 from an
			// earlier stop, the new loop would exit after its first pass.
			Interlocked.Exchange(ref StopSignal, 0L);
			RenderThread = new Thread(new ThreadStart(RenderLoop));
			RenderThread.Start();
		}

		/// <summary>
		/// Raises StopSignal, then spins until every running RenderLoop has lowered ActiveWorkers
		/// back to 0.
		/// </summary>
		public static void StopRenderThread()
		{
			if (!ThreadEnabled)
			{
				return;
			}
			Interlocked.Increment(ref StopSignal);
			while (Interlocked.Read(ref ActiveWorkers) > 0L)
			{
				int spin = 12;
				spin++;
			}
		}
	}
}
