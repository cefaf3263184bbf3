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
		private const int RowPadding = 8192;

		public const int SpriteLimit = 128;

		public const int SpriteIndexMask = 127;

		public static int WrapWidth = 312;

		public static int RowCount = 224;

		public static int ScrollBase = 64;

		public static int TileSize;

		public static int GridStep = 32;

		/// <summary>
		/// Sprite clip window (reg 0x19): Clip0Left, Clip0Right, Clip0Top, Clip0Bottom.
		/// </summary>
		public static int Clip0Left = 0;

		public static int Clip0Right = 319;

		public static int Clip0Top = 0;

		public static int Clip0Bottom = 255;

		/// <summary>
		/// Tilemap clip window (reg 0x1B, X in 2-pixel units): Clip1Left, Clip1Right, Clip1Top,
		/// Clip1Bottom.
		/// </summary>
		public static int Clip1Left = 0;

		public static int Clip1Right = 319;

		public static int Clip1Top = 0;

		public static int Clip1Bottom = 255;

		public static int Clip2Left = 0;

		public static int Clip2Right = 319;

		public static int ViewXMin = 0;

		public static int ViewXMax = 255;

		/// <summary>
		/// ULA clip window (reg 0x1A): X from ViewYMin to ViewYMax, Y from ScreenTop to ScreenBottom.
		/// </summary>
		public static int ViewYMin = 0;

		public static int ViewYMax = 255;

		public static int ScreenTop = 0;

		public static int ScreenBottom = 191;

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
		public static int PanXMin = 0;

		public static int PanXMax = 255;

		public static int PanYMin = 0;

		public static int PanYMax = 191;

		public static int ScrollMin = 0;

		public static int ScrollMax = 319;

		public static int ZoomMin = 0;

		public static int ZoomMax = 255;

		public static bool LatchOn = false;

		public static bool SpareFlagA = true;

		public static bool SpareFlagB = true;

		public static bool LatchedFlag = false;

		/// <summary>
		/// ULA X scroll (reg 0x26); ScrollYShadow is the ULA Y scroll (reg 0x27).
		/// </summary>
		public static int ScrollX = 0;

		/// <summary>
		/// The raster line being run, 0..WrapWidth-1.
		/// </summary>
		public static int ScrollXShadow = 0;

		public static int ScrollY = 0;

		public static int ScrollYShadow = 0;

		/// <summary>
		/// Layer 2 X scroll (regs 0x16 and 0x71, 9 bits); Scroll2Y is its Y scroll (reg 0x17).
		/// </summary>
		public static int Scroll2X = 0;

		/// <summary>
		/// Tilemap X scroll (regs 0x2F and 0x30, 10 bits); Scroll2YShadow is its Y scroll (reg 0x31).
		/// </summary>
		public static int Scroll2XShadow = 0;

		public static int Scroll2Y = 0;

		public static int Scroll2YShadow = 0;

		public static long TickCount = 0L;

		/// <summary>
		/// Layer 2 16K bank (reg 0x12); BankY is its shadow bank (reg 0x13).
		/// </summary>
		public static int BankX = 8;

		/// <summary>
		/// Layer 2 port 0x123B: bit 0 write mapping, 1 visible, 2 read mapping, 3 map the shadow bank,
		/// 7-6 segment.
		/// </summary>
		public static int BankXShadow = 0;

		public static bool BankLatch = false;

		public static bool BankLatch2 = false;

		public static int BankY = 11;

		public static int BankYShadow = 0;

		/// <summary>
		/// Palette index (reg 0x40).
		/// </summary>
		public static int ModeA = 0;

		public static int ModeAMask = 15;

		public static int ModeB = 4;

		public static bool HoldFlag = false;

		public static int ModeBShadow = 0;

		/// <summary>
		/// ULA control (reg 0x68): bit 7 turns the ULA off.
		/// </summary>
		public static int PriorityA = 0;

		public static int PriorityAShadow = 0;

		/// <summary>
		/// Sprite and layer control (reg 0x15): bit 0 sprites on, 1 over the border, 4-2 layer order, 5
		/// clip over the border, 6 sprite 0 on top.
		/// </summary>
		public static int PriorityB = 0;

		public static int PriorityBShadow = 0;

		public static int Extra0 = 0;

		public static int Extra0Shadow = 0;

		/// <summary>
		/// Palette control (reg 0x43): bit 7 no auto-increment, 6-4 palette written, 3-1 second sprite,
		/// Layer 2 and ULA palettes.
		/// </summary>
		public static int Extra1 = 0;

		public static bool FlagA1 = false;

		public static bool FlagA2 = false;

		public static bool FlagA3 = false;

		public static int Extra1Shadow = 0;

		/// <summary>
		/// Layer 2 control (reg 0x70): bits 5-4 resolution, 3-0 palette offset.
		/// </summary>
		public static int Extra2 = 0;

		public static int Extra2Shadow = 0;

		/// <summary>
		/// Sprite attribute slot (port 0x303B); Extra4 is the attribute byte next written through port
		/// 0x57.
		/// </summary>
		public static int Extra3 = 0;

		/// <summary>
		/// Global transparency colour (reg 0x14) shifted to 9 bits.
		/// </summary>
		public static int Limit3 = 227;

		/// <summary>
		/// Sprite transparency index (reg 0x4B).
		/// </summary>
		public static int Limit4 = 227;

		/// <summary>
		/// Fallback colour (reg 0x4A) as a 9-bit palette value.
		/// </summary>
		public static int Limit5 = 0;

		public static int Extra4 = 0;

		/// <summary>
		/// Sprite pattern address written through port 0x5B.
		/// </summary>
		public static int Extra4Shadow = 0;

		/// <summary>
		/// Default tilemap attribute (reg 0x6C).
		/// </summary>
		public static int Extra5 = 0;

		public static bool LatchB1 = false;

		public static bool LatchB2 = false;

		/// <summary>
		/// Tilemap transparency index (reg 0x4C).
		/// </summary>
		public static int Extra5Mask = 15;

		public static bool FlagB1 = false;

		public static bool FlagB2 = false;

		public static bool FlagB3 = false;

		public static bool FlagB4 = false;

		/// <summary>
		/// Tilemap control (reg 0x6B): bit 7 on, 6 80 columns, 5 no attributes, 4 second palette, 3
		/// text mode, 1 512 tiles, 0 tilemap over the ULA.
		/// </summary>
		public static int Extra6 = 0;

		/// <summary>
		/// Tilemap base (reg 0x6E) and tile definitions base (reg 0x6F, BaseOffsetShadow), high bytes
		/// in bank 5.
		/// </summary>
		public static int Extra6Shadow = 108;

		public static int BaseOffset = 14336;

		public static int BaseOffsetShadow = 76;

		/// <summary>
		/// First byte of a 9-bit colour (reg 0x44), waiting while ModeFlag1 is set.
		/// </summary>
		public static int Extra7 = 0;

		public static bool ReadyFlag = true;

		public static bool ModeFlag1 = false;

		public static bool ModeFlag2 = false;

		public static int Extra8 = 0;

		public static int Mask2 = 15;

		public static int Extra9 = 0;

		public static int Extra10 = 0;

		public static DateTime StartTime = DateTime.Now;

		/// <summary>
		/// Clip window indexes of Layer 2, sprites, ULA and tilemap: Extra11 to Extra14.
		/// </summary>
		public static int Extra11 = 0;

		public static int Extra12 = 0;

		public static int Extra13 = 0;

		public static int Extra14 = 0;

		public static ReaderWriterLockSlim BlockLock = new ReaderWriterLockSlim();

		public static int BufferWidth = 960;

		public static int BufferHeight = 768;

		public static int ViewWidth = 960;

		public static int ViewHeight = 330;

		public static int OriginX = 0;

		public static int OriginXShadow = 0;

		public static int SpriteX = 82;

		public static int SpriteY = 161;

		public static int Sprite0Count = 3;

		public static int SpareCounter = 0;

		public static int OriginY = 0;

		public static int WindowW = 243;

		public static int WindowH = 121;

		public static int LayerIndex = 3;

		public static int Layer2 = 0;

		public static int Layer2Shadow = 0;

		public static int WindowW2 = 243;

		public static int Sprite1Count = 38;

		public static int SpriteW = 126;

		public static int SpriteWShadow = 0;

		public static int Spare2 = 0;

		public static int Sprite2Y = 327;

		public static int Sprite2H = 184;

		public static int Sprite2X = 166;

		public static int Extra15 = 0;

		public static int Extra15Shadow = 0;

		public static int Sprite3Y = 327;

		public static int Sprite3H = 69;

		public static int Sprite4W = 416;

		public static int Sprite4WShadow = 0;

		public static int Extra16 = 0;

		public static int Sprite5Y = 327;

		public static int Sprite5H = 262;

		public static int Sprite5X = 345;

		public static int Extra17 = 0;

		public static int Extra17Shadow = 0;

		public static int Extra18 = 0;

		public static int Extra18Scale = 29;

		public static int Extra19 = 3;

		public static int Extra19Scale = 81;

		public static int Extra20 = 0;

		public static int Extra20Shadow = 0;

		public static int Extra21 = 0;

		public static int Extra21Shadow = 0;

		public static int Extra22 = 3;

		public static int Extra22Scale = 239;

		public static int Extra23 = 0;

		public static int Extra23Shadow = 0;

		public static int Extra24 = 0;

		public static int Extra24Shadow = 0;

		public static int Extra25 = 3;

		public static int Extra25Shadow = 3;

		public static string Version;

		public static IntPtr PlaneAAlloc;

		public static unsafe uint* PlaneA;

		public static IntPtr PlaneBAlloc;

		public static unsafe uint* PlaneB;

		public static IntPtr IndexAAlloc;

		public static IntPtr IndexBAlloc;

		public static unsafe uint* IndexA;

		public static unsafe uint* IndexB;

		public static IntPtr IndexCAlloc;

		public static IntPtr IndexDAlloc;

		public static unsafe uint* IndexC;

		public static unsafe uint* IndexD;

		public static IntPtr MaskAAlloc;

		public static IntPtr MaskBAlloc;

		public static unsafe uint* MaskA;

		public static unsafe uint* MaskB;

		public static IntPtr ShiftTableAlloc;

		public static IntPtr ShiftTableBAlloc;

		public static unsafe int* ShiftTable;

		public static unsafe int* ShiftTableB;

		/// <summary>
		/// The palettes in use: ULA, Layer 2 (with SavedFlagA, its priority bits), sprites
		/// (SavedIndexC), tilemap (SavedMaskA).
		/// </summary>
		public static unsafe uint* SavedPlaneA;

		public static unsafe uint* SpareBufferA;

		public static unsafe uint* SavedIndexA;

		public static unsafe uint* SavedIndexC;

		public static unsafe uint* SavedMaskA;

		public static IntPtr SpareAllocA;

		public static unsafe int* SavedShiftTable;

		public static IntPtr FlagAAlloc;

		public static IntPtr FlagBAlloc;

		public static unsafe bool* FlagA;

		public static unsafe bool* FlagB;

		public static unsafe bool* SavedFlagA;

		private static int[] DefaultPalette = new[] { 0, 2, 160, 162, 20, 22, 180, 182, 0, 3, 224, 231, 28, 31, 252, 255 };

		public static int[] channelLookup = new[] { 0, 36, 73, 109, 146, 182, 219, 255 };

		public const int BlockCount = 8;

		public static List<IntPtr> BlockList;

		public static List<IntPtr> FreeBlocks;

		public static List<IntPtr> ReleasedBlocks;

		public static List<IntPtr> RowBufferList;

		public static List<IntPtr> FreeRowBuffers;

		public static List<IntPtr> ReleasedRowBuffers;

		public static IFrameSource ActiveOptions;

		public static IntPtr NullHandle;

		public static unsafe uint* ActivePlane = null;

		public static IntPtr SpareHandle;

		public static unsafe uint* SpareTable;

		public static IntPtr TableOneAlloc;

		/// <summary>
		/// Line buffers of one raster line: ULA (TableOne), Layer 2 (TableThree), tilemap (TableFour),
		/// 640 pixels each; sprites (TableTwo), 320 pixels.
		/// </summary>
		public static unsafe uint* TableOne;

		public static IntPtr TableTwoAlloc;

		public static unsafe uint* TableTwo;

		public static IntPtr TableFourAlloc;

		public static unsafe uint* TableFour;

		public static IntPtr TableFiveAlloc;

		public static unsafe uint* TableFive;

		public static IntPtr TableSixAlloc;

		public static unsafe uint* TableSix;

		public static IntPtr TableSevenAlloc;

		public static unsafe uint* TableSeven;

		public static IntPtr TableThreeAlloc;

		public static unsafe uint* TableThree;

		public static IntPtr TableEightAlloc;

		public static unsafe uint* TableEight;

		public static IntPtr SpriteDataAlloc;

		public static unsafe uint* SpriteData;

		public static SSprite[] Sprites;

		public const int BankSizeHigh = 4128768;

		public const int BankSizeLow = 4063232;

		public static unsafe uint* Palette;

		public static IntPtr PaletteAlloc;

		public static bool ThreadEnabled = false;

		public static long ActiveWorkers;

		public static long PendingRequests;

		public static long NextRequest;

		public static long StopSignal;

		public static Thread RenderThread;

		/// <summary>
		/// With RowCount 224 this returns 1792.
		/// </summary>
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
		/// Applies at most one wrap, so the result stays inside 0..WrapWidth-1 only when the raw
		/// sum lies in -WrapWidth..2*WrapWidth-1. Example: ScrollXShadow 10, ScrollBase 64, ScrollY
		/// 0 gives -54 + 312 = 258.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int ComputeWrapOffset()
		{
			int offset = ScrollXShadow - ScrollBase + ScrollY;
			if (offset < 0)
			{
				offset += WrapWidth;
			}
			else if (offset >= WrapWidth)
			{
				offset -= WrapWidth;
			}
			return offset;
		}

		/// <summary>
		/// Fills the plane, index, mask and palette tables. It writes through their pointers, so
		/// the tables must already be allocated.
		/// </summary>
		public static unsafe void InitLookupTables()
		{
			for (int i = 0; i < 16; i++)
			{
				// Widens an 8-bit value to 9 bits. The value is shifted left one place, and the
				// new low bit is the OR of the old two low bits. Example: 3 gives bb = 6, then 6 |
				// 1 | 1 = 7. 255 gives 511.
				uint bb = (uint)((DefaultPalette[i] << 1) & 510);
				uint value = bb | ((bb & 2u) >> 1) | ((bb & 4u) >> 2);
				PlaneA[i] = value;
				PlaneA[i + 16] = value;
				PlaneA[i + 128] = value;
				PlaneB[i] = value;
				PlaneB[i + 16] = value;
				PlaneB[i + 128] = value;
			}
			// These per-index tables start as identity maps in the same 9-bit form, and the flag
			// tables start cleared. Each table holds 256 entries, and its 9216-byte allocation has
			// room for that.
			for (int i = 0; i < 256; i++)
			{
				uint bb = (uint)((i << 1) & 510);
				uint value = bb | ((bb & 2u) >> 1) | ((bb & 4u) >> 2);
				IndexB[i] = value;
				IndexA[i] = value;
				IndexC[i] = value;
				IndexD[i] = value;
				FlagA[i] = false;
				FlagB[i] = false;
				MaskA[i] = value;
				MaskB[i] = value;
				ShiftTable[i] = i << 1;
				ShiftTableB[i] = i << 1;
			}
			// Builds a 9-bit RGB index as 3 bits per channel, red in the top bits. Each channel
			// value 0..7 maps through channelLookup to 0..255, and alpha is forced to 0xFF.
			// Example: 511 gives 0xFFFFFFFF, and 448 gives 0xFFFF0000.
			for (int i = 0; i < 512; i++)
			{
				uint red = (uint)(channelLookup[(i & 448) >> 6] << 16);
				uint green = (uint)(channelLookup[(i & 56) >> 3] << 8);
				uint blue = (uint)channelLookup[i & 7];
				uint color = 4278190080u | red | green | blue;
				Palette[i] = color;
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
					return PlaneA;
				case 4:
					return PlaneB;
				case 1:
					return IndexA;
				case 5:
					return IndexB;
				case 2:
					return IndexC;
				case 6:
					return IndexD;
				case 3:
					return MaskA;
				default:
					return MaskB;
			}
		}

		/// <summary>
		/// Restores every register to its power-on value. Some fields are set twice, and the later
		/// value wins: Limit3 ends at 454 and Limit5 at 455, not 227 and 0.
		/// </summary>
		public static unsafe void ResetState()
		{
			WrapWidth = 312;
			if (AppState.vSyncRefreshRate)
			{
				WrapWidth = 262;
			}
			RowCount = 224;
			ScrollBase = 64;
			TileSize = 32;
			GridStep = 32;
			Clip0Left = 0;
			Clip0Right = 319;
			Clip0Top = 0;
			Clip0Bottom = 255;
			Clip1Left = 0;
			Clip1Right = 319;
			Clip1Top = 0;
			Clip1Bottom = 255;
			Clip2Left = 0;
			Clip2Right = 319;
			ViewXMin = 0;
			ViewXMax = 255;
			ViewYMin = 0;
			ViewYMax = 255;
			ScreenTop = 0;
			ScreenBottom = 191;
			FrameCounter = 0u;
			PanXMin = 0;
			PanXMax = 255;
			PanYMin = 0;
			PanYMax = 191;
			ScrollMin = 0;
			ScrollMax = 319;
			ZoomMin = 0;
			ZoomMax = 255;
			LatchOn = false;
			LatchedFlag = false;
			ScrollX = 0;
			ScrollXShadow = 0;
			ScrollY = 0;
			ScrollYShadow = 0;
			Scroll2X = 0;
			Scroll2XShadow = 0;
			Scroll2Y = 0;
			Scroll2YShadow = 0;
			TickCount = 0L;
			BankX = 8;
			BankXShadow = 0;
			BankLatch = false;
			BankLatch2 = false;
			BankY = 11;
			BankYShadow = 0;
			ModeA = 0;
			ModeAMask = 15;
			ModeB = 4;
			ModeBShadow = 0;
			PriorityA = 0;
			PriorityAShadow = 0;
			PriorityB = 0;
			PriorityBShadow = 0;
			Extra0 = 0;
			Extra0Shadow = 0;
			Extra1 = 0;
			Extra1Shadow = 0;
			Extra2 = 0;
			Extra2Shadow = 0;
			Extra3 = 0;
			Limit3 = 227;
			Limit4 = 227;
			Limit5 = 0;
			Extra4 = 0;
			Extra4Shadow = 0;
			Extra5 = 0;
			LatchB1 = false;
			LatchB2 = false;
			Extra5Mask = 15;
			FlagB1 = false;
			FlagB2 = false;
			FlagB3 = false;
			FlagB4 = false;
			Extra6 = 0;
			Extra6Shadow = 108;
			BaseOffset = 14336;
			BaseOffsetShadow = 76;
			Extra7 = 0;
			ReadyFlag = true;
			ModeFlag1 = false;
			ModeFlag2 = false;
			Extra8 = 0;
			Mask2 = 15;
			Version = StringDecryptor.Text69();
			StartTime = DateTime.Now;
			Extra11 = 0;
			Extra12 = 0;
			Extra13 = 0;
			Extra14 = 0;
			Clip1Left = 0;
			Clip1Right = 319;
			Clip1Top = 0;
			Clip1Bottom = 255;
			ViewYMin = 0;
			ViewYMax = 255;
			ScreenTop = 0;
			ScreenBottom = 191;
			PanXMin = 0;
			PanXMax = 255;
			PanYMin = 0;
			PanYMax = 191;
			LatchOn = false;
			LatchedFlag = false;
			ScrollX = 0;
			ScrollXShadow = 0;
			ScrollY = 0;
			Scroll2XShadow = 0;
			Scroll2Y = 0;
			ScrollYShadow = 0;
			Scroll2X = 0;
			BankLatch = false;
			BankLatch2 = false;
			BankY = 11;
			ModeAMask = 15;
			ModeB = 4;
			ModeBShadow = 0;
			PriorityA = 0;
			PriorityAShadow = 0;
			PriorityB = 0;
			PriorityBShadow = 0;
			Extra0 = 0;
			Extra0Shadow = 0;
			Extra1Shadow = 0;
			Extra2 = 0;
			Extra2Shadow = 0;
			Extra3 = 0;
			Limit3 = 454;
			Limit4 = 227;
			Limit5 = 455;
			Extra4 = 0;
			Extra8 = 0;
			Mask2 = 15;
			Extra11 = 0;
			Extra12 = 0;
			LatchB2 = false;
			Extra13 = 0;
			Extra14 = 0;
			BlockLock.EnterWriteLock();
			// Allocation happens only the first time, or after BlockList was emptied, so repeated
			// resets keep the same buffers. The write lock is released on both branches before the
			// method continues.
			if (BlockList == null || BlockList.Count == 0)
			{
				BlockList = new List<IntPtr>();
				ReleasedBlocks = new List<IntPtr>();
				FreeBlocks = new List<IntPtr>();
				ReleasedRowBuffers = new List<IntPtr>();
				FreeRowBuffers = new List<IntPtr>();
				RowBufferList = new List<IntPtr>();
				for (int i = 0; i < 8; i++)
				{
					IntPtr intPtr = Globals.Alloc(663552);
					FreeBlocks.Add(intPtr);
					BlockList.Add(intPtr);
					// The size must match the guard offset that FillTables uses (BufferWidth *
					// BufferHeight uints) plus 8192 guard bytes.
					IntPtr intPtr2 = Globals.Alloc(BufferWidth * BufferHeight * 4 + 8192);
					FreeRowBuffers.Add(intPtr2);
					RowBufferList.Add(intPtr2);
				}
				SetActivePlane(null);
				NullHandle = IntPtr.Zero;
				TableOneAlloc = Globals.Alloc(10752);
				TableOne = (uint*)TableOneAlloc.ToPointer();
				TableTwoAlloc = Globals.Alloc(10240);
				TableTwo = (uint*)TableTwoAlloc.ToPointer();
				TableFourAlloc = Globals.Alloc(10752);
				TableFour = (uint*)TableFourAlloc.ToPointer();
				TableFiveAlloc = Globals.Alloc(10752);
				TableFive = (uint*)TableFiveAlloc.ToPointer();
				TableSixAlloc = Globals.Alloc(10752);
				TableSix = (uint*)TableSixAlloc.ToPointer();
				TableSevenAlloc = Globals.Alloc(10752);
				TableSeven = (uint*)TableSevenAlloc.ToPointer();
				TableThreeAlloc = Globals.Alloc(10752);
				TableThree = (uint*)TableThreeAlloc.ToPointer();
				IndexAAlloc = Globals.Alloc(9216);
				IndexA = (uint*)IndexAAlloc.ToPointer();
				IndexBAlloc = Globals.Alloc(9216);
				IndexB = (uint*)IndexBAlloc.ToPointer();
				IndexCAlloc = Globals.Alloc(9216);
				IndexDAlloc = Globals.Alloc(9216);
				IndexC = (uint*)IndexCAlloc.ToPointer();
				IndexD = (uint*)IndexDAlloc.ToPointer();
				PlaneAAlloc = Globals.Alloc(9216);
				PlaneBAlloc = Globals.Alloc(9216);
				PlaneA = (uint*)PlaneAAlloc.ToPointer();
				PlaneB = (uint*)PlaneBAlloc.ToPointer();
				MaskAAlloc = Globals.Alloc(9216);
				MaskBAlloc = Globals.Alloc(9216);
				MaskA = (uint*)MaskAAlloc.ToPointer();
				MaskB = (uint*)MaskBAlloc.ToPointer();
				ShiftTableAlloc = Globals.Alloc(9216);
				ShiftTable = (int*)ShiftTableAlloc.ToPointer();
				ShiftTableBAlloc = Globals.Alloc(9216);
				ShiftTableB = (int*)ShiftTableBAlloc.ToPointer();
				FlagAAlloc = Globals.Alloc(9216);
				FlagA = (bool*)FlagAAlloc.ToPointer();
				FlagBAlloc = Globals.Alloc(9216);
				FlagB = (bool*)FlagBAlloc.ToPointer();
				BlockLock.ExitWriteLock();
				TableEightAlloc = Globals.Alloc(10240);
				TableEight = (uint*)TableEightAlloc.ToPointer();
				SpriteDataAlloc = Globals.Alloc(2957312);
				SpriteData = (uint*)SpriteDataAlloc.ToPointer();
				Sprites = new SSprite[128];
				// FillTables needs the pools and tables above to exist, so it must run after they
				// are allocated.
				FillTables();
				PaletteAlloc = Globals.Alloc(2048);
				Palette = (uint*)PaletteAlloc.ToPointer();
			}
			else
			{
				BlockLock.ExitWriteLock();
			}
			// This runs on every reset, after allocation, so that a reset restores the default
			// tables.
			InitLookupTables();
			for (int j = 0; j < 128; j++)
			{
				Sprites[j] = default(SSprite);
			}
			SavedPlaneA = PlaneA;
			SavedIndexA = IndexA;
			SavedFlagA = FlagA;
			SavedIndexC = IndexC;
			SavedMaskA = MaskA;
			SavedShiftTable = ShiftTable;
		}

		public static void FreeAllocations()
		{
			if (TableOneAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(TableOneAlloc);
			}
			if (TableTwoAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(TableTwoAlloc);
			}
			if (TableThreeAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(TableThreeAlloc);
			}
			if (TableFourAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(TableFourAlloc);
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
			if (IndexAAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(IndexAAlloc);
			}
			if (IndexBAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(IndexBAlloc);
			}
			if (IndexCAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(IndexCAlloc);
			}
			if (IndexDAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(IndexDAlloc);
			}
			if (PlaneAAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(PlaneAAlloc);
			}
			if (PlaneBAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(PlaneBAlloc);
			}
			if (MaskAAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(MaskAAlloc);
			}
			if (MaskBAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(MaskBAlloc);
			}
			if (ShiftTableAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(ShiftTableAlloc);
			}
			if (ShiftTableBAlloc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(ShiftTableBAlloc);
			}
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
		/// Hands out the first free block and allocates a new one when the pool is empty, so it
		/// never returns Zero. Both list changes happen under BlockLock.
		/// </summary>
		public static IntPtr AcquireBlock()
		{
			BlockLock.EnterWriteLock();
			if (FreeBlocks.Count == 0)
			{
				FreeBlocks.Add(Globals.Alloc(663552));
			}
			IntPtr intPtr = FreeBlocks[0];
			FreeBlocks.RemoveAt(0);
			BlockLock.ExitWriteLock();
			return intPtr;
		}

		/// <summary>
		/// By default a released block waits in ReleasedBlocks until ReclaimBlock or RecycleBlocks
		/// moves it back. With toFront it goes straight to the head of the free list and is the
		/// next block handed out.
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
		/// Moves the oldest released block back to the free list and returns it, or returns Zero
		/// when none are waiting.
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
		/// Returns every released block and row buffer to the free pools in one locked step.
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
		/// Works like AcquireBlock, but each new buffer is sized from the current BufferWidth and
		/// BufferHeight.
		/// </summary>
		public static IntPtr AcquireRowBuffer()
		{
			BlockLock.EnterWriteLock();
			if (FreeRowBuffers.Count == 0)
			{
				FreeRowBuffers.Add(Marshal.AllocHGlobal(BufferWidth * BufferHeight * 4 + 8192));
			}
			IntPtr intPtr = FreeRowBuffers[0];
			FreeRowBuffers.RemoveAt(0);
			BlockLock.ExitWriteLock();
			return intPtr;
		}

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
		/// Replaces all eight row buffers with new ones sized from the current BufferWidth and
		/// BufferHeight. Call it after those fields change.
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
			for (int i = 0; i < 8; i++)
			{
				IntPtr intPtr = Globals.Alloc(BufferWidth * BufferHeight * 4 + 8192);
				FreeRowBuffers.Add(intPtr);
				RowBufferList.Add(intPtr);
			}
			BlockLock.ExitWriteLock();
		}

		/// <summary>
		/// Writes the index pattern 0..2047 into the guard area past the data of every pooled
		/// buffer and table. It reads BlockList, RowBufferList and the table pointers, so it may
		/// only run after ResetState has allocated them.
		/// </summary>
		public static unsafe void FillTables()
		{
			for (int i = 0; i < 8; i++)
			{
				uint* block = (uint*)BlockList[i].ToPointer();
				int blockGuard = 163840;
				for (uint index = 0u; index < 2048u; index += 1u)
				{
					*(int*)(block + ((long)blockGuard + (long)(ulong)index) * 4L / 4L) = (int)index;
				}
				// Each row buffer holds BufferWidth * BufferHeight uints and then its guard. With
				// 960 x 768 that is 737280 uints (2949120 bytes) plus 8192 guard bytes.
				uint* rowBuffer = (uint*)RowBufferList[i].ToPointer();
				int rowGuard = 737280;
				for (uint index = 0u; index < 2048u; index += 1u)
				{
					*(int*)(rowBuffer + ((long)rowGuard + (long)(ulong)index) * 4L / 4L) = (int)index;
				}
			}
			// The guards sit just past each table's data area. TableOne is 640 data entries plus
			// 2048 guards: (640 + 2048) * 4 = 10752 bytes. TableTwo and TableEight are 512 entries
			// plus 2048 guards: 10240 bytes. SpriteData is 2957312 bytes, which is 2949120 bytes
			// of pixels plus 8192 guard bytes.
			for (uint index = 0u; index < 2048u; index += 1u)
			{
				*(int*)(TableOne + ((long)(ulong)(640u + index)) * 4L / 4L) = (int)index;
				*(int*)(TableTwo + ((long)(ulong)(512u + index)) * 4L / 4L) = (int)index;
				*(int*)(TableThree + ((long)(ulong)(640u + index)) * 4L / 4L) = (int)index;
				*(int*)(TableFour + ((long)(ulong)(640u + index)) * 4L / 4L) = (int)index;
				*(int*)(TableFive + ((long)(ulong)(640u + index)) * 4L / 4L) = (int)index;
				*(int*)(TableSix + ((long)(ulong)(640u + index)) * 4L / 4L) = (int)index;
				*(int*)(TableEight + ((long)(ulong)(512u + index)) * 4L / 4L) = (int)index;
				*(int*)(SpriteData + ((BufferHeight * BufferWidth + (long)(ulong)index) * 4L) / 4L) = (int)index;
			}
		}

		/// <summary>
		/// Reads back the guard pattern that FillTables wrote. A mismatch only reaches a local
		/// marker assignment, so this method has no visible result. It is meant as a place to set a
		/// debugger stop.
		/// </summary>
		public static unsafe void VerifyTables()
		{
			for (int i = 0; i < 8; i++)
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
				int failedTable = -1;
				if (*(uint*)(TableOne + ((long)(ulong)(640u + index)) * 4L / 4L) != index)
				{
					failedTable = 0;
				}
				if (*(uint*)(TableTwo + ((long)(ulong)(512u + index)) * 4L / 4L) != index)
				{
					failedTable = 1;
				}
				if (*(uint*)(TableThree + ((long)(ulong)(640u + index)) * 4L / 4L) != index)
				{
					failedTable = 2;
				}
				if (*(uint*)(TableFour + ((long)(ulong)(640u + index)) * 4L / 4L) != index)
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
		/// Busy-polls the request counter. PendingRequests is decremented only after the frame is
		/// rendered, so WaitForPending returns only when the work is done. StopSignal is checked
		/// after each pass, so the loop always runs at least once.
		/// </summary>
		public static void RenderLoop()
		{
			Interlocked.Increment(ref ActiveWorkers);
			do
			{
				if (Interlocked.Read(ref PendingRequests) > 0L)
				{
					// Only the latest request number is read. If several requests are pending at
					// once, they all render the current NextRequest.
					int request = (int)Interlocked.Read(ref NextRequest);
					Emulation.RenderScanline(request, true);
					Interlocked.Decrement(ref PendingRequests);
				}
			}
			while (Interlocked.Read(ref StopSignal) <= 0L);
			Interlocked.Decrement(ref ActiveWorkers);
		}

		/// <summary>
		/// Spins until the worker has drained every pending request. It returns at once when
		/// threading is off.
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

		/// <summary>
		/// Does nothing unless ThreadEnabled is set. The same flag gates WaitForPending and
		/// StopRenderThread.
		/// </summary>
		public static void StartRenderThread()
		{
			if (!ThreadEnabled)
			{
				return;
			}
			Logger.WriteLine(StringDecryptor.RenderThreadStartLog(), new object[0]);
			Interlocked.Exchange(ref StopSignal, 0L);
			RenderThread = new Thread(new ThreadStart(RenderLoop));
			RenderThread.Start();
		}

		/// <summary>
		/// Raises the stop signal and spins until each worker has decremented ActiveWorkers on its
		/// way out of RenderLoop.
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
