/*
 * Drives the debugger through the calls the main loop makes each frame. A short program with one
 * subroutine is loaded at 8000h, and breakpoints and step flags are set on Emulator. Frame then
 * runs the machine, and the assertions check where PC stopped, what the overlay drew, what the
 * disassembler returns, what the command line changed and how a symbol file labels addresses.
 * Every test shares static state on Emulator and AppState, so the Machine collection keeps them
 * from running in parallel, and each test starts with Start or puts its changes back in finally.
 */
using System;
using System.IO;
using App.Config;
using App.Core;
using Decoding;
using OpenTK.Input;
using Xunit;

namespace Program.Tests
{
	[Collection("Machine")]
	public class DebuggerTests
	{
		// 8000 LD A,1 / CALL 8020 / CALL 8020 / LD B,2 / 800A INC D / JR 800A;  8020 INC C / RET
		private static readonly byte[] Program = { 0x3E, 0x01, 0xCD, 0x20, 0x80, 0xCD, 0x20, 0x80, 0x06, 0x02, 0x14, 0x18, 0xFD };

		/// <summary>
		/// debugAtStart is written to AppState.debugMode only around Machine.Fresh and cleared
		/// right after it, so only that reset sees the request to stop before the first
		/// instruction.
		/// </summary>
		private static Z80 Start(bool debugAtStart = false)
		{
			AppState.debugMode = debugAtStart;
			// The step flags and the temporary break address are static and outlive a test, so
			// they are cleared here to keep one test's stepping from carrying into the next; -1
			// lies outside the 0000h–FFFFh address range.
			Emulator.singleStep = Emulator.stepOver = Emulator.stepOut = Emulator.runToCursor = false;
			Emulator.tempBreakAddress = -1;
			Emulator.command_pos = 0;
			Z80 cpu = Machine.Fresh();
			AppState.debugMode = false;
			// The 960 by 768 buffer is the size the overlay tests rely on when they scan 960 * 768
			// pixels and index rows as y * 960 + x.
			VideoMemory.BufferWidth = VideoMemory.ViewWidth = 960;
			VideoMemory.BufferHeight = 768;
			// The subroutine is loaded before the main program because execution starts at the
			// address of the last Load, here 8000h.
			Machine.Load(0x8020, 0x0C, 0xC9);
			Machine.Load(0x8000, Program);
			// SP sits in RAM at C000h so the CALLs push their return addresses there, and step-out
			// can be checked by SP coming back to C000h.
			cpu.SP = 0xC000;
			return cpu;
		}

		/// <summary>
		/// One pass of Main's loop over the machine.
		/// </summary>
		private static void Frame()
		{
			Emulator.Update();
			VideoMemory.RecycleBlocks();
		}

		[Fact]
		public void StopsAtABreakpointThenStepsStepsOutStepsOverAndRunsToTheCursor()
		{
			Z80 cpu = Start();
			// A breakpoint on the very first instruction makes the first frame stop before
			// anything runs, so PC is still 8000h.
			Emulator.breakpoints[0x8000] = 1;
			Frame();
			Assert.True(Emulator.IsDebug);
			Assert.Equal(0x8000, cpu.PC);

			// singleStep is set again before each stepped frame, and each of those frames runs one
			// instruction: LD A,1 moves PC from 8000h to 8002h, then the CALL moves it to 8020h.
			Emulator.singleStep = true;
			Frame();
			Assert.Equal(0x8002, cpu.PC);
			Assert.Equal(1, cpu.A);
			Emulator.singleStep = true;
			Frame();
			Assert.Equal(0x8020, cpu.PC);
			Assert.Single(cpu.callStack);

			// Step-out unwinds to the return address kept on the call stack without running the
			// rest of the subroutine, which is why C is still 0 here and becomes 1 only after the
			// step over below.
			Emulator.stepOut = true;
			Frame();
			Assert.True(Emulator.IsDebug);
			Assert.Equal(0x8005, cpu.PC);
			Assert.Equal(0xC000, cpu.SP);
			Assert.Empty(cpu.callStack);

			// Step over takes two frames: in the first the machine runs free through the second
			// CALL (IsDebug is false), and in the next it stops at 8008h, with INC C run once.
			Emulator.stepOver = true;
			Frame();
			Assert.False(Emulator.IsDebug);
			Frame();
			Assert.True(Emulator.IsDebug);
			Assert.Equal(0x8008, cpu.PC);
			Assert.Equal(1, cpu.C);

			// Run to cursor also takes two frames; it runs LD B,2 at 8008h and INC D at 800Ah and
			// stops on the JR at 800Bh, giving B=2 and D=1.
			Emulator.cursorAddress = 0x800B;
			Emulator.runToCursor = true;
			Frame();
			Frame();
			Assert.True(Emulator.IsDebug);
			Assert.Equal(0x800B, cpu.PC);
			Assert.Equal(2, cpu.B);
			Assert.Equal(1, cpu.D);

			// The next debugger frame takes the temporary breakpoint away again
			Frame();
			// Both temporary stops are gone, 800Bh from run to cursor and 8008h from step over,
			// while the breakpoint set at 8000h stays 1.
			Assert.Equal(0, Emulator.breakpoints[0x800B]);
			Assert.Equal(0, Emulator.breakpoints[0x8008]);
			Assert.Equal(1, Emulator.breakpoints[0x8000]);
		}

		[Fact]
		public unsafe void TheStoppedMachineShowsTheDebuggerThroughTheOverlay()
		{
			// The debugger on at start stops the machine before its first instruction; the mouse
			// captured before is let go, and the debugger's own reads pass a read breakpoint in view
			AppState.mouseCaptured = true;
			Z80 cpu = Start(true);
			// 8001h is the operand byte of LD A,1; with the dump at logical 8000h it is inside the
			// memory view as well as the listing.
			Emulator.breakReads[0x8001] = 1;
			Emulator.dumpAddress = 0x8000;
			Emulator.physicalDump = false;
			Frame();
			Assert.True(Emulator.IsDebug);
			Emulator.cursorAddress = 0x8005;
			// A further Update while stopped leaves the cursor at 8005h where it was put, rather
			// than moving it back to PC.
			Emulator.Update();
			Assert.Equal(0x8005, Emulator.cursorAddress);
			Assert.True(AppState.UISteamProfile);
			Assert.True(AppState.MouseCaptureDisabled);
			Assert.False(AppState.mouseCaptured);
			// Every pixel of the reclaimed overlay must equal DebuggerScreen, and pixels of
			// 0xFFC0C0C0 are counted as drawn text.
			IntPtr overlay = VideoMemory.ReclaimRowBuffer();
			Assert.NotEqual(IntPtr.Zero, overlay);
			uint* pixels = (uint*)overlay.ToPointer();
			Assert.Equal(0xFF182863u, pixels[0]);
			int ink = 0;
			for (int i = 0; i < 960 * 768; i++)
			{
				Assert.Equal(VideoMemory.DebuggerScreen[i], pixels[i]);
				if (pixels[i] == 0xFFC0C0C0u)
				{
					ink++;
				}
			}
			// The text is drawn from the ROM's font
			Assert.True(ink > 1000, ink.ToString());

			// Run on, the read breakpoint stops the instruction that reads
			Emulator.debugger.ResumeExecution();
			Frame();
			Assert.False(Emulator.IsDebug);
			Assert.False(AppState.UISteamProfile);
			Assert.False(AppState.MouseCaptureDisabled);
			// Loading at 9000h moves execution there: LD A,(8001h) reads the watched byte as data
			// and the stop comes on the following JR at 9003h.
			Machine.Load(0x9000, 0x3A, 0x01, 0x80, 0x18, 0xFE);
			Frame();
			Assert.True(Emulator.IsDebug);
			Assert.Equal(0x9003, cpu.PC);
		}

		[Fact]
		public unsafe void TheSourceListingMarksEachBreakpointLine()
		{
			Start(true);
			// Lines 2, 3 and 5 hold 8000, 8002 and 8008; line 4 has no address
			Emulator.sourceText = new System.Collections.Generic.List<string[]> { new[] { "", "ld a,1", "call 8020", "", "ld b,2" } };
			Emulator.asmLabelsLines = new System.Collections.Generic.Dictionary<uint, int> { { 2, 0x8000 }, { 3, 0x8002 }, { 5, 0x8008 } };
			Emulator.asmLines[0x8000] = new Slot { address = 0x8000, line = 2 };
			Emulator.physicalBreakpoints[0x8002] = Emulator.physicalBreakpoints[0x8008] = 1;
			Emulator.sourceMode = true;
			try
			{
				Frame();
				Assert.True(Emulator.IsDebug);
				Assert.Equal(0xFFB60000u, VideoMemory.DebuggerScreen[(8 + 16 + 8) * 960 + 600]);
				Assert.NotEqual(0xFFB60000u, VideoMemory.DebuggerScreen[(8 + 32 + 8) * 960 + 600]);
				Assert.Equal(0xFFB60000u, VideoMemory.DebuggerScreen[(8 + 48 + 8) * 960 + 600]);
			}
			finally
			{
				// The source-listing state is static, so it is put back here or later debugger
				// frames would still draw this listing.
				Emulator.sourceMode = false;
				Emulator.asmLines[0x8000] = null;
				Emulator.physicalBreakpoints[0x8002] = Emulator.physicalBreakpoints[0x8008] = 0;
			}
		}

		[Fact]
		public void DisassemblesPlainPrefixedAndNextInstructions()
		{
			Start();
			var cases = new[]
			{
				Tuple.Create(new byte[] { 0x3E, 0x01 }, "LD A,$01", 7, 0),
				Tuple.Create(new byte[] { 0xCD, 0x20, 0x80 }, "CALL $8020", 17, 0),
				Tuple.Create(new byte[] { 0x10, 0xFE }, "DJNZ $9000", 13, 8),
				Tuple.Create(new byte[] { 0x3A, 0x34, 0x12 }, "LD A,($1234)", 13, 0),
				Tuple.Create(new byte[] { 0xCB, 0x7E }, "BIT 7,(HL)", 12, 0),
				Tuple.Create(new byte[] { 0xDD, 0x36, 0x05, 0x7F }, "LD (IX+$05),$7F", 19, 0),
				Tuple.Create(new byte[] { 0xFD, 0xCB, 0xFE, 0x46 }, "BIT 0,(IY-$02)", 20, 0),
				Tuple.Create(new byte[] { 0xDD, 0x66, 0x01 }, "LD H,(IX+$01)", 19, 0),
				Tuple.Create(new byte[] { 0xED, 0xB0 }, "LDIR", 21, 16),
				Tuple.Create(new byte[] { 0xED, 0x91, 0x07, 0x03 }, "NEXTREG $07,$03", 20, 0),
				Tuple.Create(new byte[] { 0xED, 0x30 }, "MUL D,E", 8, 0),
				Tuple.Create(new byte[] { 0xED, 0x8A, 0x12, 0x34 }, "PUSH $1234", 23, 0),
				Tuple.Create(new byte[] { 0xED, 0x27, 0x55 }, "TEST $55", 11, 0),
			};
			foreach (var c in cases)
			{
				Machine.Load(0x9000, c.Item1);
				// OtherTStates is non-zero only for the cases with a second timing: DJNZ costs 13
				// or 8 and LDIR 21 or 16. DJNZ FEh at 9000h resolves to its own address, 9000h.
				ChannelState line = VoiceParams.Disassemble(0x9000, false);
				Assert.Equal(c.Item2, line.Name);
				Assert.Equal(c.Item1.Length, line.ByteCount);
				Assert.Equal(c.Item3, line.TStates);
				Assert.Equal(c.Item4, line.OtherTStates);
				Assert.Equal(c.Item1[c.Item1.Length - 1], line.Bytes[c.Item1.Length - 1]);
			}
			// A direct (nn) operand and memory through a register, as the listing's value preview reads them
			Machine.Load(0x9000, 0x3A, 0x34, 0x12);
			Assert.Equal(ModifierKeys.CapsLock | ModifierKeys.Repeat, VoiceParams.Disassemble(0x9000, false).MemoryAccess.Flags);
			Machine.Load(0x9000, 0x7E);
			Assert.Equal(ModifierKeys.Repeat, VoiceParams.Disassemble(0x9000, false).MemoryAccess.Flags);
		}

		[Fact]
		public void TheCommandLineSetsBreakpointsViewsRegistersAndMacros()
		{
			Z80 cpu = Start();
			// A character typed after the cursor moved left goes in at the cursor
			Emulator.command_line = "BP 805; BPW $C000 ;m 4000;HL=1234;a 7f;PC 800A;G 0x8020";
			// Position 6 is just after "BP 805"; Left moves to 5 and the typed 0 goes in between 0
			// and 5, giving "BP 8005". Enter runs every part split on ';', accepting plain, $ and
			// 0x hex, and empties the line.
			Emulator.command_pos = 6;
			Emulator.debugger.HandleKeyInput(Key.Left, ' ');
			Emulator.debugger.HandleKeyInput(Key.Number0, '0');
			Emulator.debugger.HandleKeyInput(Key.Enter, '\r');
			Assert.Equal("", Emulator.command_line);
			Assert.Equal(1, Emulator.breakpoints[0x8005]);
			Assert.Equal(1, Emulator.breakWrites[0xC000]);
			Assert.Equal(0x4000, Emulator.dumpAddress);
			Assert.False(Emulator.physicalDump);
			Assert.Equal(0x1234, cpu.GetHL());
			Assert.Equal(0x7F, cpu.A);
			Assert.Equal(0x800A, cpu.PC);
			Assert.Equal(0x8020, Emulator.cursorAddress);

			// A macro is stored whole, then Alt+digit runs its parts
			Emulator.command_line = "MACRO 3 BPD 8005;MP 14000;DE $BEEF";
			// MACRO stores the rest of the line unchanged without running it, so the breakpoint at
			// 8005h is still set.
			Emulator.console.Parse();
			Assert.Equal("BPD 8005;MP 14000;DE $BEEF", Emulator.macros[3]);
			Assert.Equal(1, Emulator.breakpoints[0x8005]);
			AppState.KeyStates[5] = 1;
			AppState.KeyStates[(int)Key.Number3] = 1;
			try
			{
				Emulator.debugger.HandleKeyInput(Key.Number3, '3');
			}
			finally
			{
				// Only index 5 is cleared here, so that entry of the held-key table does not stay
				// down for later tests.
				AppState.KeyStates[5] = 0;
			}
			// Running macro 3 cleared the 8005h breakpoint, switched the dump to physical address
			// 14000h (past the 64K logical range) and set DE.
			Assert.Equal(0, Emulator.breakpoints[0x8005]);
			Assert.True(Emulator.physicalDump);
			Assert.Equal(0x14000, Emulator.dumpAddress);
			Assert.Equal(0xBEEF, cpu.GetDE());

			// A wrong command changes nothing and says so
			Emulator.command_line = "BP; ZZ 12";
			Emulator.console.Parse();
			Assert.True(Emulator.debugger.messageFrames > 0);
			Emulator.command_line = "BPD";
			Emulator.console.Parse();
			// A bare BPD clears the write breakpoint that the first command line set at C000h.
			Assert.Equal(0, Emulator.breakWrites[0xC000]);
		}

		[Fact]
		public void ASymbolFileGivesLabelsToTheListingAndTheCommandLine()
		{
			string file = Path.GetTempFileName();
			try
			{
				// Logical address, physical address, type, name; slot 4 holds bank 4 after reset
				File.WriteAllText(file, "8000 8000 0 start\r\n8020 8020 0 Inc_C\n");
				// A fresh RecordTable is given before LoadData reads symbolFile, and Start
				// afterwards still leaves the debugger using that same table.
				Emulator.asmLabels = new RecordTable();
				Emulator.symbolFile = file;
				RecordTable.LoadData(false);
				Start();
				Assert.Same(Emulator.asmLabels, Emulator.debugger.Labels);
				// Names come back upper-cased ("start" becomes START, "Inc_C" becomes INC_C), and
				// an address without a label gives null. Disassemble's second argument chooses
				// labels or hex operands.
				Assert.Equal("START", Emulator.debugger.Labels.ResolveName(0x8000, false));
				Assert.Null(Emulator.debugger.Labels.ResolveName(0x8001, false));
				Assert.Equal("CALL INC_C", VoiceParams.Disassemble(0x8002, true).Name);
				Assert.Equal("CALL $8020", VoiceParams.Disassemble(0x8002, false).Name);

				// Lookup by name ignores case: "inc_c" and "START" both resolve.
				Emulator.command_line = "G inc_c;BP START";
				Emulator.console.Parse();
				Assert.Equal(0x8020, Emulator.cursorAddress);
				Assert.Equal(1, Emulator.breakpoints[0x8000]);

				// Another bank in slot 4 has no label at 8000
				Emulator.cpu.mmu[4] = 20;
				Assert.Null(Emulator.debugger.Labels.ResolveName(0x8000, false));

				// A sectioned file: a line that is no section header is passed over up to the end mark
				File.WriteAllLines(file, new[] { StringDecryptor.GetString409() + "x", StringDecryptor.GetString413() });
				// Loading runs on a task with a 10 second wait, so a load that never ends fails
				// the test instead of hanging the run.
				Assert.True(System.Threading.Tasks.Task.Run(() => RecordTable.LoadData(false)).Wait(10000));
			}
			finally
			{
				File.Delete(file);
				Emulator.symbolFile = null;
				Emulator.asmLabels = null;
			}
		}
	}
}
