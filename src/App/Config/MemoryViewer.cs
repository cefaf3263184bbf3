/*
 * Draws and drives the emulator's debugger screen: a code listing (disassembly or colour-coded
 * assembler source), stack, registers, flags, system state, memory around register pairs, a
 * half-size screen preview, a hex and character memory dump and a command line. All of it is
 * painted as 32-bit pixels into VideoMemory.DebuggerScreen, using the 8x8 font read from
 * Bootstrap.Rom. RenderFrame builds one frame: it clears the buffer and lets LayoutPanels store
 * panel positions in VideoMemory, and every later drawing step reads those positions. Keyboard
 * text arrives through HandleKeyInput, which edits Emulator.command_line, bookmarks dump
 * addresses, runs macros or types hex into memory, while HandleHeldKeys acts on per-frame key and
 * step flags held in Emulator. Stepping works through counters in Emulator.breakpoints: StepOver
 * and RunToCursor add a temporary count and resume, and the next HandleHeldKeys call takes that
 * count away before doing anything else.
 */
using System;
using System.Collections.Generic;
using OpenTK.Input;
using App.Core;
using Decoding;

namespace App.Config
{
	/// <summary>
	/// Keeps only the viewer's own state (hovered or edited byte, nibble position, bookmarks,
	/// source window, line cycle count). Addresses that other code also moves, such as the cursor,
	/// the view range and the dump address, are read from and written to static fields of Emulator.
	/// </summary>
	public class MemoryViewer
	{
		/// <summary>
		/// Marks a dump bookmark made in physical mode. It sits above the 32 bits an int address
		/// can fill, so loading a bookmark casts to int and masks with int.MaxValue to get the
		/// address back. Example: physical address 0x12000 is stored as 0x10000012000, logical
		/// 0x8000 as plain 0x8000.
		/// </summary>
		public const long ModeFlagBit = (1L << 40);

        public const int ColumnCount = 227;

        /// <summary>
        /// Height in pixels of one code-listing row, in both disassembly and source view;
        /// DrawCodeView divides the panel height by it to get the row count.
        /// </summary>
        public const int RowHeight = 16;
        /// <summary>
        /// Vertical step between message lines in DrawMessage and height of the command-line cursor
        /// bar: 8 font rows drawn at double height.
        /// </summary>
        public const int GlyphCellHeight = 16;
        public const int DigitCellWidth = 16;
        public const int ByteCellWidth = 8;
        public const int CharCellWidth = 8;
        /// <summary>
        /// Horizontal advance of one double-width glyph in DrawText; narrow text uses 8 instead. It
        /// also sets the message box margins and the character positions on the command line.
        /// </summary>
        public const int GlyphWidth = 16;

        /// <summary>
        /// Cycle count read just before SingleStep runs an instruction; the difference to the count
        /// after it is what moves lineCycles on.
        /// </summary>
        private int lastCycleCount;
        /// <summary>
        /// Cycles used so far on the current raster line. SingleStep adds to it and wraps it at
        /// Emulator.cyclesPerLine; StopExecution and the frame interrupt set it back to zero. The
        /// system panel displays it.
        /// </summary>
        private int lineCycles;

        /// <summary>
        /// Same label table object as Emulator.asmLabels; DrawDisassemblyLine asks it for names to
        /// show in place of addresses.
        /// </summary>
        public RecordTable Labels;
        public CommandConsole Console;
        /// <summary>
        /// True while typed keys go into the memory dump instead of the command line. A left click
        /// on a dump byte sets it; Enter, or a click outside the dump rows, clears it.
        /// </summary>
        public bool isEditingHex;
        /// <summary>
        /// Ten dump bookmarks, one per number key. -1 means empty; otherwise the low bits hold the
        /// dump address and ModeFlagBit tells whether it was taken in physical or logical mode.
        /// </summary>
        public long[] dumpBookmarks;

		/// <summary>
		/// Keys that HandleKeyInput lets reach the command line; any other key is dropped after the
		/// shortcut checks. The list is static but is only filled by the constructor, so it is null
		/// until a viewer has been built.
		/// </summary>
		public static List<Key> editKeys;

        /// <summary>
        /// Frames left to show the status box. ShowStatus sets it, DrawMessage lowers it by one per
        /// call, and RenderFrame only calls DrawMessage while it is above zero, so the box closes
        /// by itself. ResumeExecution sets it straight to zero.
        /// </summary>
        public int messageFrames;
        /// <summary>
        /// Line array of the source file last shown by DrawSourceView. It is compared by reference,
        /// so only a switch to another array, not changed text, re-anchors the view.
        /// </summary>
        private string[] currentSourceLines;
        /// <summary>
        /// Which half of the edited byte the next hex digit replaces: true for bits 4-7, false for
        /// bits 0-3. It flips after each digit, and clicking a byte sets it back to true.
        /// </summary>
        public bool isHighNibble = true;

        // Opcodes that transfer control (jumps, calls, returns, HALT); the list ends with 0xFFFFFFFF
        private uint[] flowOpcodes = new uint[] { 0xC3, 0xE9, 0xDDE9, 0xFDE9, 0xC0, 0xD0, 0xE0, 0xF0, 0xC8, 0xD8, 0xE8, 0xF8, 0xC9, 0xED45, 0xED55, 0xED65, 0xED75, 0xED4D, 0xED5D, 0xED6D, 0xED7D, 0x76, 0xFFFFFFFF };

        /// <summary>
        /// Text for the status box; ShowStatus replaces it.
        /// </summary>
        public string statusMessage = StringDecryptor.Text69();
        /// <summary>
        /// Panel titles, read by index: 0 stack, 1 registers, 2 flags, 3 system state, 4 screen
        /// preview, 5 memory dump, and 6 or 7 for the code panel depending on Emulator.sourceMode.
        /// </summary>
        public readonly string[] headerLabels = new string[] { StringDecryptor.Text145(), StringDecryptor.Text146(), StringDecryptor.Text147(), StringDecryptor.Text148(), StringDecryptor.Text149(), StringDecryptor.Text150(), StringDecryptor.Text151(), StringDecryptor.Text152() };
        /// <summary>
        /// Words that DrawSourceLine draws in white. ContainsIgnoreCase lowercases the token but
        /// not these entries, so an entry can only match if it is lowercase itself. Two entries
        /// appear twice, which changes no lookup result.
        /// </summary>
        public string[] opcodeNames = new string[] { StringDecryptor.Text153(), StringDecryptor.Text154(), StringDecryptor.Text155(), StringDecryptor.Text156(), StringDecryptor.Text157(), StringDecryptor.Text158(), StringDecryptor.Text159(), StringDecryptor.Text160(), StringDecryptor.Text161(), StringDecryptor.Text162(), StringDecryptor.Text163(), StringDecryptor.Text164(), StringDecryptor.Text165(), StringDecryptor.Text166(), StringDecryptor.Text167(), StringDecryptor.Text168(), StringDecryptor.Text169(), StringDecryptor.Text170(), StringDecryptor.Text171(), StringDecryptor.Text172(), StringDecryptor.Text173(), StringDecryptor.Text174(), StringDecryptor.Text175(), StringDecryptor.Text176(), StringDecryptor.Text177(), StringDecryptor.Text178(), StringDecryptor.Text179(), StringDecryptor.Text180(), StringDecryptor.Text181(), StringDecryptor.Text182(), StringDecryptor.Text183(), StringDecryptor.Text184(), StringDecryptor.Text185(), StringDecryptor.Text186(), StringDecryptor.Text187(), StringDecryptor.Text188(), StringDecryptor.Text189(), StringDecryptor.Text190(), StringDecryptor.Text191(), StringDecryptor.Text192(), StringDecryptor.Text193(), StringDecryptor.Text194(), StringDecryptor.Text195(), StringDecryptor.Text196(), StringDecryptor.Text197(), StringDecryptor.Text198(), StringDecryptor.Text199(), StringDecryptor.Text200(), StringDecryptor.Text201(), StringDecryptor.Text202(), StringDecryptor.Text203(), StringDecryptor.Text204(), StringDecryptor.Text205(), StringDecryptor.Text206(), StringDecryptor.Text207(), StringDecryptor.Text208(), StringDecryptor.Text209(), StringDecryptor.Text210(), StringDecryptor.Text211(), StringDecryptor.Text212(), StringDecryptor.Text213(), StringDecryptor.Text214(), StringDecryptor.Text215(), StringDecryptor.Text216(), StringDecryptor.Text217(), StringDecryptor.Text218(), StringDecryptor.Text219(), StringDecryptor.Text220(), StringDecryptor.Text221(), StringDecryptor.Text222(), StringDecryptor.Text223(), StringDecryptor.Text211(), StringDecryptor.Text215(), StringDecryptor.Text224(), StringDecryptor.Text225(), StringDecryptor.Text226(), StringDecryptor.Text227(), StringDecryptor.Text228(), StringDecryptor.Text229(), StringDecryptor.Text230(), StringDecryptor.Text231(), StringDecryptor.Text232(), StringDecryptor.Text233(), StringDecryptor.Text234(), StringDecryptor.Text235(), StringDecryptor.Text236(), StringDecryptor.Text237(), StringDecryptor.Text238(), StringDecryptor.Text239(), StringDecryptor.Text240(), StringDecryptor.Text241(), StringDecryptor.Text242(), StringDecryptor.Text243(), StringDecryptor.Text244() };
        /// <summary>
        /// Words that DrawSourceLine draws in its operand colour when they are not in opcodeNames;
        /// the same lowercase rule applies.
        /// </summary>
        public string[] operandNames = new string[] { StringDecryptor.Text245(), StringDecryptor.Text246(), StringDecryptor.Text247(), StringDecryptor.Text248(), StringDecryptor.Text249(), StringDecryptor.Text250(), StringDecryptor.Text251(), StringDecryptor.Text252(), StringDecryptor.Text253(), StringDecryptor.Text254(), StringDecryptor.Text255(), StringDecryptor.Text256(), StringDecryptor.Text257(), StringDecryptor.Text258(), StringDecryptor.Text259(), StringDecryptor.Text260(), StringDecryptor.Text261(), StringDecryptor.Text262(), StringDecryptor.Text263(), StringDecryptor.Text264(), StringDecryptor.Text265() };

        /// <summary>
        /// First source line index shown in the source view. The start value lies so far below any
        /// real line that the first DrawSourceView call always takes the re-anchor path.
        /// </summary>
        private int sourceTopLine = -10000000;
        private int currentSourceFile = -1;
        /// <summary>
        /// Address of the dump byte that is hovered or being edited. int.MaxValue means none: no
        /// dump cell ever has that address, so nothing is highlighted.
        /// </summary>
        private int editAddress = int.MaxValue;

        /// <summary>
        /// Clears every breakpoint table, empties the bookmarks and the command line, and shares
        /// the label table and a new command console with Emulator. The logical tables get 65536
        /// entries, one per 16-bit address, and the physical table gets 4194304.
        /// </summary>
        public MemoryViewer()
		{
            Emulator.cpu.Fill(Emulator.breakpoints, 0, 0, 65536);
            Emulator.cpu.Fill(Emulator.breakReads, 0, 0, 65536);
            Emulator.cpu.Fill(Emulator.breakWrites, 0, 0, 65536);
            Emulator.cpu.Fill(Emulator.physicalBreakpoints, 0, 0, 4194304);
            // Sets the command line to the same value that HandleKeyInput writes back after each
            // parsed command.
            Emulator.command_line = StringDecryptor.Text69();

            dumpBookmarks = new long[10];
            // -1 marks a slot as unused; HandleKeyInput and RenderFrame test for it before using a
            // bookmark.
            for (int i = 0; i < 10; i++)
            {
                dumpBookmarks[i] = -1L;
            }

            Labels = Emulator.asmLabels;
            // One console object serves both this viewer and Emulator.console, so commands parsed
            // here act on the same console that other code sees.
            Console = Emulator.console = new CommandConsole();

            // Letters, digits, punctuation, cursor-movement and editing keys, and the keypad.
            // Anything else, such as function keys, never reaches the command-line code.
            editKeys = new List<Key>
            {
                Key.A,
                Key.B,
                Key.C,
                Key.D,
                Key.E,
                Key.F,
                Key.G,
                Key.H,
                Key.I,
                Key.J,
                Key.K,
                Key.L,
                Key.M,
                Key.N,
                Key.O,
                Key.P,
                Key.Q,
                Key.R,
                Key.S,
                Key.T,
                Key.U,
                Key.V,
                Key.W,
                Key.X,
                Key.Y,
                Key.Z,
                Key.Number0,
                Key.Number1,
                Key.Number2,
                Key.Number3,
                Key.Number4,
                Key.Number5,
                Key.Number6,
                Key.Number7,
                Key.Number8,
                Key.Number9,
                Key.Comma,
                Key.Minus,
                Key.Plus,
                Key.Space,
                Key.Quote,
                Key.Semicolon,
                Key.Period,
                Key.BackSlash,
                Key.Slash,
                Key.Left,
                Key.Right,
                Key.Home,
                Key.End,
                Key.BackSpace,
                Key.Delete,
                Key.Enter,
                Key.KeypadEnter,
                Key.KeypadSubtract,
                Key.KeypadAdd,
                Key.KeypadDecimal,
                Key.KeypadDivide,
                Key.Keypad0,
                Key.Keypad1,
                Key.Keypad2,
                Key.Keypad3,
                Key.Keypad4,
                Key.Keypad5,
                Key.Keypad6,
                Key.Keypad7,
                Key.Keypad8,
                Key.Keypad9
            };
		}


        // Forget the listing position when PC has left the visible range
        public void EnsurePcVisible()
        {
            // In source mode the view range holds addresses taken from the source line table,
            // which DrawSourceView compares with the physical PC, so PC is put through
            // ResolveAddress before the test. Disassembly mode compares the logical PC directly.
            // Setting viewTop and cursorAddress to -1 makes the next RenderFrame put the cursor on
            // PC and start the listing there.
            if (Emulator.sourceMode)
            {
                int address = ResolveAddress(Emulator.cpu.PC);
                if (address < Emulator.viewTop || address > Emulator.viewBottom)
                {
                    Emulator.viewTop = -1;
                    Emulator.cursorAddress = -1;
                }
            }
            else if (Emulator.cpu.PC < Emulator.viewTop || Emulator.cpu.PC > Emulator.viewBottom)
            {
                Emulator.viewTop = -1;
                Emulator.cursorAddress = -1;
            }
        }


        /// <summary>
        /// Lets the emulator run freely again and clears any status box. If PC already sits on a
        /// logical or physical breakpoint, PC is copied into Emulator.breakAddress before running.
        /// The physical check maps PC through the MMU: PC 0x8123 uses slot 4 and offset 0x0123, and
        /// with bank 10 in that slot gives 10*8192+0x123 = 82211.
        /// </summary>
        public unsafe void ResumeExecution()
        {
            messageFrames = 0;
            Emulator.running = true;
            Emulator.IsDebug = false;
            if (Emulator.breakpoints[Emulator.cpu.PC] != 0)
            {
                Emulator.breakAddress = Emulator.cpu.PC;
            }

            int slot = Emulator.cpu.PC >> 13 & 7;
            int offset = Emulator.cpu.PC & 8191;
            int bank = Emulator.cpu.mmu[slot];
            // Bank 255 marks a slot with no physical bank, so there is no physical breakpoint
            // entry to look at.
            if (bank == 255)
            {
                return;
            }
            int physical = bank * 8192 + offset;
            if (Emulator.physicalBreakpoints[physical] != 0)
            {
                Emulator.breakAddress = Emulator.cpu.PC;
            }
        }


        /// <summary>
        /// Puts the emulator into debug mode, zeroes the line cycle count and the frame flag, and
        /// drops the cursor. EnsurePcVisible runs last, after the cursor is cleared, so the next
        /// RenderFrame re-anchors the listing on PC if PC is outside the shown range.
        /// </summary>
        public void StopExecution()
        {
            Emulator.running = false;
            Emulator.IsDebug = true;
            lineCycles = 0;
            Emulator.cpu.frameDone = 0;
            Emulator.cursorAddress = -1;
            EnsurePcVisible();
        }


        // Draw a character from the ROM font at double height, and double width unless narrow
        public unsafe void DrawGlyph(int x, int y, char c, uint ink, uint paper = 0u, uint* buffer = null, int stride = -1, bool narrow = false)
        {
            // A negative stride means the debugger view width. Each font row becomes two screen
            // rows and each font bit one or two pixels, so a glyph covers 16x16 pixels, or 8x16
            // when narrow.
            if (stride < 0) stride = VideoMemory.ViewWidth;
            // Only codes 32 to 127 have glyphs here; other codes draw nothing.
            if (c < ' ' || c > 127)
            {
                return;
            }
            if (buffer == null) buffer = VideoMemory.DebuggerScreen;

            int pos = x + y * stride;
            // Forces the top byte of the ink on, so a dimmed colour whose top byte was shifted
            // away (as DrawInstruction produces) still gives an opaque pixel.
            ink |= 0xFF000000;
            // Eight bytes per glyph, starting at ROM address 15616 for code 32. Example: 'A' (65)
            // reads bytes 15880 to 15887.
            int fontAddress = 15616 + (c - 32) * 8;
            if (fontAddress >= 16384)
            {
                return;
            }

            int pixelWidth = narrow ? 1 : 2;
            for (int row = 0; row < 8; row++)
            {
                int bits = Bootstrap.Rom[fontAddress++];
                for (int bit = 0; bit < 8; bit++)
                {
                    uint colour;
                    // Bit 7 is the leftmost pixel. A clear bit is drawn in paper only when paper
                    // is non-zero; paper 0 leaves the background showing.
                    if ((bits & (0x80 >> bit)) != 0)
                    {
                        colour = ink;
                    }
                    else if (paper != 0u)
                    {
                        colour = paper;
                    }
                    else
                    {
                        continue;
                    }

                    for (int dx = 0; dx < pixelWidth; dx++)
                    {
                        int write_pos = pos + bit * pixelWidth + dx;
                        buffer[write_pos] = colour;
                        // The same colour also goes one row down, which gives the double height.
                        buffer[write_pos + stride] = colour;
                    }
                }
                // Skips the two rows just written.
                pos += stride * 2;
            }
        }


        /// <summary>
        /// Bounds are checked against the texture size, but the pixel is placed using the stride,
        /// which defaults to the view width.
        /// </summary>
        public unsafe void SetPixel(int x, int y, uint colour = 0xFFFFFFFF, int stride = -1)
        {
            if (stride < 0) stride = VideoMemory.ViewWidth;
            if (x < 0 || x >= VideoMemory.DebuggerTexture.GetWidth() || y < 0 || y >= VideoMemory.DebuggerTexture.GetHeight())
            {
                return;
            }
            VideoMemory.DebuggerScreen[x + y * stride] = colour;
        }


        // Draw a character from the ROM font at its normal 8x8 size
        public unsafe void DrawSmallGlyph(int x, int y, char c, uint ink, uint paper = 0u, uint* buffer = null, int stride = -1)
        {
            // One font bit per pixel, 8x8. Ink 0 leaves set bits untouched and paper 0 leaves
            // clear bits untouched. RenderFrame uses ink 0 with a coloured paper to highlight a
            // cell: the character's shape then lets the cleared background show through the paper.
            if (stride < 0) stride = VideoMemory.ViewWidth;
            // Code 31 is used as a half-width space by DrawSmallText and has no glyph, so it is
            // skipped here.
            if (c == 31)
            {
                return;
            }
            uint* target = buffer;
            if (target == null) target = VideoMemory.DebuggerScreen;

            int pos = x + y * stride;
            int fontAddress = 15616 + (c - 32) * 8;
            for (int row = 0; row < 8; row++)
            {
                int bits = Bootstrap.Rom[fontAddress++];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((bits & (0x80 >> bit)) != 0)
                    {
                        if (ink != 0u)
                        {
                            target[pos + bit] = ink;
                        }
                    }
                    else if (paper != 0u)
                    {
                        target[pos + bit] = paper;
                    }
                }
                pos += stride;
            }
        }


        /// <summary>
        /// Draws the string left to right with DrawGlyph. Spaces are not drawn but move x by
        /// spaceWidth, so word spacing can differ from character width. Narrow halves both the
        /// advance and the space width. Example with defaults: in "LD A", L is at x, D at x+16 and
        /// A at x+48; narrow puts A at x+24.
        /// </summary>
        public unsafe void DrawText(int x, int y, string text, uint ink = 0xFFFFFFFF, uint paper = 0u, uint* buffer = null, int stride = -1, int spaceWidth = 16, bool narrow = false)
        {
            if (stride < 0) stride = VideoMemory.ViewWidth;
            int advance = GlyphWidth;
            if (narrow)
            {
                advance = 8;
                spaceWidth /= 2;
            }
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == ' ')
                {
                    x += spaceWidth;
                }
                else
                {
                    DrawGlyph(x, y, text[i], ink, paper, buffer, stride, narrow);
                    x += advance;
                }
            }
        }


        /// <summary>
        /// 8x8 text with an 8-pixel advance; character 31 moves x by only 4 pixels and draws
        /// nothing, giving a half-width gap.
        /// </summary>
        public unsafe void DrawSmallText(int x, int y, string text, uint ink = 0xFFFFFFFF, uint paper = 0u, uint* buffer = null, int stride = -1)
        {
            if (stride < 0) stride = VideoMemory.ViewWidth;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == 31)
                {
                    x += 4;
                }
                else
                {
                    DrawSmallGlyph(x, y, text[i], ink, paper, buffer, stride);
                    x += 8;
                }
            }
        }


        /// <summary>
        /// Fills the whole buffer, BufferWidth by BufferHeight pixels, rather than a stride-based
        /// rectangle.
        /// </summary>
        public unsafe void ClearScreen(uint colour)
        {
            uint* painting = VideoMemory.DebuggerScreen;
            for (int i = 0; i < VideoMemory.BufferWidth * VideoMemory.BufferHeight; i++)
            {
                painting[i] = colour;
            }
        }


        /// <summary>
        /// Both corners are inclusive: FillRect(0,0,3,1) colours 4 columns by 2 rows, 8 pixels.
        /// Nothing is clipped, so the rectangle has to lie inside the buffer. If x2 &lt; x1 or y2
        /// &lt; y1 nothing is drawn.
        /// </summary>
        public unsafe void FillRect(int x1, int y1, int x2, int y2, uint colour, uint* buffer = null, int stride = -1)
        {
            if (stride < 0) stride = VideoMemory.ViewWidth;
            uint* target = buffer;
            if (target == null) target = VideoMemory.DebuggerScreen;

            int rowStart = x1 + y1 * stride;
            for (int y = y1; y <= y2; y++)
            {
                int pos = rowStart;
                for (int x = x1; x <= x2; x++)
                {
                    target[pos++] = colour;
                }
                rowStart += stride;
            }
        }


        // Draw a two pixel wide frame
        public unsafe void DrawFrame(int x1, int y1, int x2, int y2, uint colour, uint* buffer = null, int stride = -1)
        {
            // The top rows y1 and y1+1 and the bottom rows y2-1 and y2 run from x1 to x2-1; the
            // side columns x1, x1+1, x2-1 and x2 run from y1 to y2. The frame therefore covers
            // x1..x2 and y1..y2 inclusive and is two pixels thick.
            if (stride < 0) stride = VideoMemory.ViewWidth;
            uint* target = buffer;
            if (target == null) target = VideoMemory.DebuggerScreen;

            int top = x1 + y1 * stride;
            int topInner = top + stride;
            int bottom = x1 + (y2 - 1) * stride;
            int bottomInner = bottom + stride;
            for (int x = x1; x < x2; x++)
            {
                target[top++] = colour;
                target[topInner++] = colour;
                target[bottom++] = colour;
                target[bottomInner++] = colour;
            }

            int left = x1 + y1 * stride;
            int right = x2 - 1 + y1 * stride;
            for (int y = y1; y <= y2; y++)
            {
                target[left] = colour;
                target[left + 1] = colour;
                target[right] = colour;
                target[right + 1] = colour;
                left += stride;
                right += stride;
            }
        }


        // Returns the number key (0-9) currently held, clearing every held number key
        private static int ReadNumberKey()
        {
            // Digits 1 to 9 are scanned upwards and 0 last, and each held key is cleared as it is
            // seen, so a press is used only once. With several held, 0 wins, otherwise the highest
            // digit. -1 means none. The index arithmetic relies on OpenTK's Number0 to Number9
            // keys being consecutive.
            int slot = -1;
            for (int digit = 1; digit <= 9; digit++)
            {
                int index = (int)Key.Number0 + digit;
                if (AppState.KeyStates[index] != 0)
                {
                    slot = digit;
                    AppState.KeyStates[index] = 0;
                }
            }
            if (AppState.KeyStates[(int)Key.Number0] != 0)
            {
                slot = 0;
                AppState.KeyStates[(int)Key.Number0] = 0;
            }
            return slot;
        }


        // Handle keyboard input
        public unsafe void HandleKeyInput(Key key, char key_char)
        {
			// Works through the cases in a fixed order and returns after the first that takes the
			// key: Alt macros, Ctrl bookmarks, hex editing, Shift+Enter, then command-line
			// editing. Hex editing therefore never sees Alt+number or Ctrl+number, and while it is
			// active nothing reaches the command line.
			char keyChar = key_char;
			bool shifted = false;
			if (AppState.KeyStates[(int)Key.ShiftLeft] != 0 || AppState.KeyStates[(int)Key.ShiftRight] != 0)
			{
				shifted = true;
			}
			bool ctrled = (AppState.KeyStates[(int)Key.ControlLeft] != 0 || AppState.KeyStates[(int)Key.ControlRight] != 0);
			bool alted = (AppState.KeyStates[(int)Key.AltLeft] != 0 || AppState.KeyStates[(int)Key.AltRight] != 0);

			// Alt+number runs a saved command sequence
			if (alted)
			{
				int load = ReadNumberKey();
				if (load != -1)
				{
					// A macro is a list of commands separated by ';'. Each one is placed alone in
					// the command line and parsed, and the line and cursor are reset after each,
					// so the console sees one command at a time. Example: "a;b" parses "a" and
					// then "b".
					string[] split = Emulator.macros[load].Split(';');
					foreach (string loading in split)
					{
						Emulator.command_line = loading;
						Console.Parse();
						Emulator.command_line = StringDecryptor.Text69();
						Emulator.command_pos = 0;
					}
					return;
				}
			}

			// Ctrl+Shift+number bookmarks the dump address, Ctrl+number returns to it
			if (shifted & ctrled)
			{
				int save = ReadNumberKey();
				if (save != -1)
				{
					// The flag sits above the address, so one long keeps both the mode and the
					// address.
					long flag = 0L;
					if (Emulator.physicalDump)
					{
						flag = ModeFlagBit;
					}
					dumpBookmarks[save] = flag | Emulator.dumpAddress;
					return;
				}
			}
			else if (ctrled)
			{
				int load = ReadNumberKey();
				if (load != -1)
				{
					long state = dumpBookmarks[load];
					if (state != -1L)
					{
						if ((state & ModeFlagBit) != 0L)
						{
							Emulator.physicalDump = true;
						}
						else
						{
							Emulator.physicalDump = false;
						}
						// Casting to int drops bit 40, and masking with int.MaxValue clears the
						// sign bit, leaving the stored address.
						Emulator.dumpAddress = (int)dumpBookmarks[load] & int.MaxValue;
					}
					return;
				}
			}

			// Typing hex digits into the memory dump
			if (isEditingHex)
			{
				if (keyChar == '\r')
				{
					Emulator.debugger.isEditingHex = false;
					return;
				}
				// The typed character is uppercased and looked up among the first 16 characters of
				// this string; its position, 0-15, is the digit value written.
				string hexDigits = StringDecryptor.Text76();
				char typed = keyChar.ToString().ToUpper()[0];
				for (int digit = 0; digit < 16; digit++)
				{
					if (hexDigits[digit] == typed)
					{
						byte value;
						if (Emulator.physicalDump)
						{
							// Physical mode edits cpu.memory directly at editAddress; logical mode
							// goes through ReadByte and WriteByte, which use the CPU's mapping.
							value = Emulator.cpu.memory[editAddress];
						}
						else
						{
							value = Emulator.cpu.ReadByte(editAddress & 65535);
						}

						// Example: byte 0x3A, typing 7 then 5, gives 0x7A after the first digit
						// and 0x75 after the second, and only then does editAddress move to the
						// next byte.
						if (isHighNibble)
						{
							value = (byte)(value & 15 | digit << 4);
						}
						else
						{
							value = (byte)(value & 240 | digit);
						}

						if (Emulator.physicalDump)
						{
							Emulator.cpu.memory[editAddress] = value;
						}
						else
						{
							Emulator.cpu.WriteByte(editAddress, value);
						}

						if (isHighNibble)
						{
							isHighNibble = false;
						}
						else
						{
							isHighNibble = true;
							editAddress++;
						}

						// When the edit moves 304 or more bytes past the dump start, the dump
						// scrolls down 16 addresses, with the same clamps that HandleHeldKeys
						// uses: 65232 in logical mode (65232 + 304 = 65536) and 2158288 in
						// physical mode.
						if (editAddress >= Emulator.dumpAddress + 304)
						{
							Emulator.dumpAddress += 16;
							if (!Emulator.physicalDump)
							{
								if (Emulator.dumpAddress > 65232)
								{
									Emulator.dumpAddress = 65232;
								}
							}
							else if (Emulator.dumpAddress > 2158288)
							{
								Emulator.dumpAddress = 2158288;
							}
						}
					}
				}
				return;
			}

			// Replaces the typed character for punctuation and shifted number keys with fixed
			// characters; keyChar is only used if the key ends up inserted into the command line.
			switch (key)
			{
				case Key.Delete:
					keyChar = ';';
					if (shifted)
					{
						keyChar = ':';
					}
					break;
				case Key.Semicolon:
					keyChar = ';';
					if (shifted)
					{
						keyChar = ':';
					}
					break;
				case Key.Minus:
					keyChar = '-';
					if (shifted)
					{
						keyChar = '_';
					}
					break;
				case Key.Plus:
					keyChar = '=';
					if (shifted)
					{
						keyChar = '+';
					}
					break;
				case Key.Quote:
					if (shifted)
					{
						keyChar = '@';
					}
					break;
				case Key.Number4:
					if (shifted)
					{
						keyChar = '$';
					}
					break;
				case Key.Number5:
					if (shifted)
					{
						keyChar = '%';
					}
					break;
				case Key.Number1:
					if (shifted)
					{
						keyChar = '!';
					}
					break;
				case Key.Number2:
					if (shifted)
					{
						keyChar = '"';
					}
					break;
				case Key.Number7:
					if (shifted)
					{
						keyChar = '&';
					}
					break;
				case Key.Number8:
					if (shifted)
					{
						keyChar = '*';
					}
					break;
			}

			// Shift+Enter moves PC to the cursor
			if (shifted && AppState.KeyStates[(int)Key.Enter] != 0)
			{
				Emulator.cpu.PC = Emulator.cursorAddress;
				return;
			}

			// Any key not in editKeys ends here, after the shortcuts above have had their chance.
			if (!editKeys.Contains(key))
            {
                return;
            }

            // Length before any change; Right and End clamp the cursor to it.
            int count = Emulator.command_line.Length;
            if (key == Key.BackSpace)
            {
                // Backspace at the start and Delete at the end do nothing; elsewhere they remove
                // the character left of, or under, the cursor.
                if (Emulator.command_pos == 0) return;

                Emulator.command_line = Emulator.command_line.Remove(Emulator.command_pos - 1, 1);
                Emulator.command_pos--;
            }
            else if (key == Key.Delete)
            {
                if (Emulator.command_pos == count) return;
                Emulator.command_line = Emulator.command_line.Remove(Emulator.command_pos, 1);
            }
            else if (key == Key.Enter)
            {
				// The console reads Emulator.command_line itself, so the line is reset only after
				// Parse returns.
				Console.Parse();
				Emulator.command_line = StringDecryptor.Text69();
				Emulator.command_pos = 0;
            }
            else if (key == Key.Left)
            {
                // Cursor moves are clamped to 0..length, so the cursor can sit one past the last
                // character for appending.
                Emulator.command_pos--;
                if (Emulator.command_pos < 0)
                {
                    Emulator.command_pos = 0;
                }
            }
            else if (key == Key.Right)
            {
                Emulator.command_pos++;
                if (Emulator.command_pos >= count)
                {
                    Emulator.command_pos = count;
                }
            }
            else if (key == Key.Home)
            {
                Emulator.command_pos = 0;
            }
            else if (key == Key.End)
            {
                Emulator.command_pos = count;
            }
            else
            {
                // A typed character goes in at the cursor, which moves on past it.
                Emulator.command_line = Emulator.command_line.Insert(Emulator.command_pos, keyChar.ToString());
                Emulator.command_pos++;
            }
        }


        // Panel title on a black strip
        public unsafe void DrawLabel(int x, int y, string text)
        {
            // The black strip is text.Length*8 pixels wide and starts 3 pixels above y, and the
            // 8x8 text is drawn on it at y-3, so the title overlaps the panel's top edge.
            FillRect(x + 3, y - 3, x + text.Length * 8 + 3, y + 5, 0xFF000000);
            DrawSmallText(x + 4, y - 3, text, 0xFFFFFF00);
        }


        // Work out where each panel goes and draw its frame
        private unsafe void LayoutPanels()
        {
            // Sizes are fixed on each call; only positions depend on the texture size, and they
            // are stored in VideoMemory for RenderFrame to read afterwards. A width of -1 takes
            // the fixed-coordinate layout at the end instead.
            uint frameColour = 0xFF386FA0;
            int width = VideoMemory.DebuggerTexture.GetWidth();
            int height = VideoMemory.DebuggerTexture.GetHeight();

            VideoMemory.RightColumnWidth = 330;
            VideoMemory.StackPanelWidth = 82;
            VideoMemory.StackPanelHeight = 161;
            VideoMemory.StackPanelTop = 3;
            VideoMemory.RegistersPanelWidth = 243;
            VideoMemory.RegistersPanelHeight = 121;
            VideoMemory.RegistersPanelTop = 3;
            VideoMemory.FlagsPanelWidth = 243;
            VideoMemory.FlagsPanelHeight = 38;
            VideoMemory.FlagsPanelTop = 126;
            VideoMemory.SystemPanelWidth = 327;
            VideoMemory.SystemPanelHeight = 184;
            VideoMemory.SystemPanelTop = 166;
            VideoMemory.PairsPanelWidth = 327;
            VideoMemory.PairsPanelHeight = 69;
            VideoMemory.Sprite4W = 416;
            VideoMemory.ScreenPanelWidth = 327;
            VideoMemory.ScreenPanelHeight = 262;
            VideoMemory.Sprite5X = 345;
            VideoMemory.CommandPanelHeight = 29;
            VideoMemory.CommandPanelMargin = 3;
            VideoMemory.CommandPanelFromBottom = 32;
            VideoMemory.DumpPanelLeft = 3;
            VideoMemory.DumpPanelFromBottom = 194;
            VideoMemory.CodePanelMargin = 3;
            VideoMemory.CodePanelTop = 3;

            // The right column starts 330 pixels from the right edge. Example for a 1280-wide
            // texture: stack at x 950, registers and flags at 950+82+2 = 1034, and system state
            // back at 950.
            if (width != -1)
            {
                // Stack
                int stackX = width - VideoMemory.RightColumnWidth;
                int stackY = VideoMemory.StackPanelTop;
                VideoMemory.StackPanelX = stackX;
                VideoMemory.StackPanelY = stackY;
                DrawFrame(stackX, stackY, stackX + VideoMemory.StackPanelWidth, stackY + VideoMemory.StackPanelHeight, frameColour);
                DrawLabel(stackX, stackY, headerLabels[0]);

                // Registers
                int regsX = stackX + VideoMemory.StackPanelWidth + 2;
                int regsY = VideoMemory.RegistersPanelTop;
                VideoMemory.RegistersPanelX = regsX;
                VideoMemory.RegistersPanelY = regsY;
                DrawFrame(regsX, regsY, regsX + VideoMemory.RegistersPanelWidth, regsY + VideoMemory.RegistersPanelHeight, frameColour);
                DrawLabel(regsX, regsY, headerLabels[1]);

                // Flags
                int flagsX = stackX + VideoMemory.StackPanelWidth + 2;
                int flagsY = VideoMemory.FlagsPanelTop;
                VideoMemory.FlagsPanelX = flagsX;
                VideoMemory.FlagsPanelY = flagsY;
                DrawFrame(flagsX, flagsY, flagsX + VideoMemory.FlagsPanelWidth, flagsY + VideoMemory.FlagsPanelHeight, frameColour);
                DrawLabel(flagsX, flagsY, headerLabels[2]);

                // System state
                int systemX = width - VideoMemory.RightColumnWidth;
                int systemY = VideoMemory.SystemPanelTop;
                VideoMemory.SystemPanelX = systemX;
                VideoMemory.SystemPanelY = systemY;
                DrawFrame(systemX, systemY, systemX + VideoMemory.SystemPanelWidth, systemY + VideoMemory.SystemPanelHeight, frameColour);
                DrawLabel(systemX, systemY, headerLabels[3]);

                // With a height of 768 or more, the screen preview sits above the command line: at
                // height 800, screenY = 800-(262+32) = 506 and the pairs panel starts at 506-71 =
                // 435. Below 768 there is no preview and screenY is the command line's top, so the
                // pairs panel sits right above it: at 720, pairsY = 688-71 = 617.
                int screenY = height - (VideoMemory.ScreenPanelHeight + VideoMemory.CommandPanelFromBottom);
                if (height < 768)
                {
                    screenY = height - VideoMemory.CommandPanelFromBottom;
                }

                // Memory at register pairs
                int pairsY = screenY - (VideoMemory.PairsPanelHeight + 2);
                int pairsX = width - VideoMemory.RightColumnWidth;
                VideoMemory.PairsPanelX = pairsX;
                VideoMemory.PairsPanelY = pairsY;
                DrawFrame(pairsX, pairsY, pairsX + VideoMemory.PairsPanelWidth, pairsY + VideoMemory.PairsPanelHeight, frameColour);

                // Screen preview, only when there is room
                if (height >= 768)
                {
                    int screenX = width - VideoMemory.RightColumnWidth;
                    VideoMemory.ScreenPanelX = screenX;
                    VideoMemory.ScreenPanelY = screenY;
                    DrawFrame(screenX, screenY, screenX + VideoMemory.ScreenPanelWidth, screenY + VideoMemory.ScreenPanelHeight, frameColour);
                    DrawLabel(screenX, screenY - 1, headerLabels[4]);
                }

                // Command line
                int commandX = VideoMemory.CommandPanelMargin;
                int commandY = height - VideoMemory.CommandPanelFromBottom;
                VideoMemory.CommandPanelX = commandX;
                VideoMemory.CommandPanelY = commandY;
                // CommandPanelMargin - commandX is 0 here, so the stored width is width - 6,
                // matching the frame drawn from 3 to width - 3.
                VideoMemory.CommandPanelWidth = width - (VideoMemory.CommandPanelMargin - commandX + 6);
                DrawFrame(commandX, commandY, commandX + width - VideoMemory.CommandPanelMargin * 2, commandY + VideoMemory.CommandPanelHeight, frameColour);

                // Memory dump
                int dumpX = VideoMemory.DumpPanelLeft;
                // The dump starts 194 pixels up from the bottom and ends 2 pixels above the
                // command line, so it is 194-32-2 = 160 pixels high. Its right edge, like the code
                // panel's, is 2 pixels left of the stack panel.
                int dumpY = height - VideoMemory.DumpPanelFromBottom;
                int dumpRight = stackX + 1 - VideoMemory.CodePanelMargin;
                VideoMemory.DumpPanelX = dumpX;
                VideoMemory.DumpPanelY = dumpY;
                VideoMemory.DumpPanelWidth = dumpRight - dumpX;
                VideoMemory.DumpPanelHeight = commandY - 2 - dumpY;
                DrawFrame(dumpX, dumpY, dumpRight, commandY - 2, frameColour);

                // Code listing
                int codeX = VideoMemory.CodePanelMargin;
                int codeY = VideoMemory.CodePanelTop;
                int codeRight = stackX + 1 - VideoMemory.CodePanelMargin;
                // The code panel fills the space above the dump; its background is painted before
                // the frame, so the frame stays on top.
                int codeBottom = dumpY - 2;
                VideoMemory.CodePanelX = codeX;
                VideoMemory.CodePanelY = codeY;
                VideoMemory.CodePanelRight = codeRight;
                VideoMemory.CodePanelBottom = codeBottom;
                FillRect(VideoMemory.CodePanelX + 2, VideoMemory.CodePanelY + 2, VideoMemory.CodePanelRight - 2, VideoMemory.CodePanelBottom - 2, 0xFF272822);
                DrawFrame(codeX, codeY, codeRight, codeBottom, frameColour);

                // The enum value is used as an index into headerLabels: 6 for the disassembly
                // title, 7 for the source title.
                RegisterPane pane = RegisterPane.Six;
                if (Emulator.sourceMode)
                {
                    pane = RegisterPane.Seven;
                }
                DrawLabel(codeX, codeY, headerLabels[(int)pane]);
                DrawLabel(dumpX, dumpY - 2, headerLabels[5]);
                return;
            }

            // Fallback with fixed coordinates, drawing the titles straight from the string table
            // in the same style as DrawLabel.
            DrawFrame(3, 3, 626, 523, frameColour);
            DrawFrame(629, 3, 711, 164, frameColour);
            DrawFrame(714, 3, 956, 126, frameColour);
            DrawFrame(714, 125, 956, 164, frameColour);
            DrawFrame(629, 163, 956, 418, frameColour);
            DrawFrame(630, 346, 956, 418, frameColour);
            DrawFrame(629, 421, 956, 684, frameColour);
            DrawFrame(578, 526, 626, 684, frameColour);
            DrawFrame(3, 526, 575, 684, frameColour);
            DrawFrame(3, 688, 956, 716, frameColour);

            string title = StringDecryptor.Text151();
            if (Emulator.sourceMode)
            {
                title = StringDecryptor.Text152();
            }
            FillRect(6, 0, (title.Length + 1) * 8 - 2, 7, 0xFF000000);
            DrawSmallText(7, 0, title, 0xFFFFFF00);
            FillRect(632, 0, 671, 7, 0xFF000000);
            DrawSmallText(632, 0, StringDecryptor.Text145(), 0xFFFFFF00);
            FillRect(717, 0, 787, 7, 0xFF000000);
            DrawSmallText(717, 0, StringDecryptor.Text146(), 0xFFFFFF00);
            FillRect(718, 122, 755, 129, 0xFF000000);
            DrawSmallText(718, 122, StringDecryptor.Text147(), 0xFFFFFF00);
            FillRect(632, 160, 776, 168, 0xFF000000);
            DrawSmallText(633, 160, StringDecryptor.Text148(), 0xFFFFFF00);
            FillRect(6, 521, 52, 528, 0xFF000000);
            DrawSmallText(6, 521, StringDecryptor.Text150(), 0xFFFFFF00);
            FillRect(633, 416, 687, 423, 0xFF000000);
            DrawSmallText(633, 416, StringDecryptor.Text149(), 0xFFFFFF00);
        }


        /// <summary>
        /// Splits on '\n' only, so any '\r' stays at the end of a line. A trailing newline adds no
        /// empty line: "a\nb\n" gives ["a","b"], "\n" gives one empty line, and an empty string
        /// gives no lines.
        /// </summary>
        public List<string> SplitLines(string text)
        {
            List<string> lines = new List<string>();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    lines.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            if (start != text.Length)
            {
                lines.Add(text.Substring(start, text.Length - start));
            }
            return lines;
        }


        /// <summary>
        /// Returns 0 for an empty list.
        /// </summary>
        public int MaxLineLength(List<string> lines)
        {
            int longest = 0;
            foreach (string line in lines)
            {
                if (line.Length > longest)
                {
                    longest = line.Length;
                }
            }
            return longest;
        }


        /// <summary>
        /// DrawMessage uses this for the box height.
        /// </summary>
        public int LineCount(List<string> lines)
        {
            return lines.Count;
        }


        // Show a message box in the middle of the screen
        public unsafe void DrawMessage(string text)
        {
            // Counts down once per drawn frame; RenderFrame stops calling this when the count
            // reaches 0.
            messageFrames = messageFrames - 1;
            if (messageFrames < 0)
            {
                messageFrames = 0;
            }

            uint ink = 0xFFC0C0C0;
            List<string> lines = SplitLines(text);
            // Box size in double-size glyphs, with two columns and one row of margin on each side,
            // centred in a fixed 960x720 area whatever the texture size. Example: one line of 10
            // characters gives 224x48 pixels, at left (960-224)/2 = 368 and top (720-48)/2 = 336.
            int boxWidth = (MaxLineLength(lines) + 4) * 8 * 2;
            int boxHeight = (LineCount(lines) + 2) * 8 * 2;
            int screenWidth = 960;
            int screenHeight = 720;
            int left = (screenWidth - boxWidth) >> 1;
            int right = left + boxWidth;
            int top = (screenHeight - boxHeight) >> 1;
            int bottom = top + boxHeight;
            FillRect(left, top, right, bottom, 0xFF182863);
            DrawFrame(left + 1, top + 1, right - 1, bottom - 1, 0xFFFFFFFF);

            int innerWidth = right - left - GlyphWidth * 2;
            left += GlyphWidth;
            top += GlyphCellHeight;
            foreach (string line in lines)
            {
                // Each line is centred inside the margins: in the example, innerWidth is 224-32 =
                // 192 and the 160-pixel line is indented (192-160)/2 = 16.
                int indent = (innerWidth - line.Length * 8 * 2) / 2;
                DrawText(left + indent, top, line, ink, 0u, null, -1, GlyphWidth, false);
                top += GlyphCellHeight;
            }
        }


        // Opcodes that access memory through (HL), also through (IX+d)/(IY+d) after a prefix
        private static bool UsesHLIndirect(int opcode)
        {
            // These Z80 opcodes are the (HL) forms: INC, DEC and LD (HL),n; LD r,(HL) and LD
            // (HL),r; and the eight 8-bit ALU operations on (HL). 118 (HALT) is not in the 112-119
            // run.
            switch (opcode)
            {
                case 52:
                case 53:
                case 54:
                case 70:
                case 78:
                case 86:
                case 94:
                case 102:
                case 110:
                case 112:
                case 113:
                case 114:
                case 115:
                case 116:
                case 117:
                case 119:
                case 126:
                case 134:
                case 142:
                case 150:
                case 158:
                case 166:
                case 174:
                case 182:
                case 190:
                    return true;
            }
            return false;
        }


        // Show the memory (or port) value an instruction refers to
        private static string FormatMemoryOperand(ChannelState instruction, string text)
        {
            // Returns the passed text unchanged unless the instruction names a port or an address
            // that the cases below can work out; an address of -1 means none was found. A size of
            // 2 means a little-endian word is shown instead of a byte.
            int address = -1;
            int size = 1;
            // Port instructions: the value is read from the port numbered by Bytes[2] and shown
            // with the one-byte format.
            if (instruction.Name.Contains(StringDecryptor.Text268()))
            {
                int port = instruction.Bytes[2];
                text = StringDecryptor.Text269() + string.Format(StringDecryptor.Text270(), Emulator.cpu.ReadPort(port, false));
            }
            else if (instruction.MemoryAccess != null && (instruction.MemoryAccess.Flags & ModifierKeys.CapsLock) != 0 && (instruction.MemoryAccess.Flags & ModifierKeys.Repeat) != 0)
            {
                // Direct address operand
                int low = instruction.Bytes[1];
                int high = instruction.Bytes[2];
                // Little-endian: bytes 0x00 0x80 give address 0x8000. Unprefixed 34 and 42 (LD
                // (nn),HL and LD HL,(nn)) move a word.
                address = low + (high << 8);
                switch (instruction.Bytes[0])
                {
                    case 34:
                    case 42:
                        size = 2;
                        break;
                    // ED-prefixed forms have the address one byte later. ED 43, 4B, 53, 5B, 63,
                    // 6B, 73 and 7B are the LD (nn),rr and LD rr,(nn) forms, which move a word.
                    case 237:
                        address = instruction.Bytes[2] + (instruction.Bytes[3] << 8);
                        switch (instruction.Bytes[1])
                        {
                            case 67:
                            case 75:
                            case 83:
                            case 91:
                            case 99:
                            case 107:
                            case 115:
                            case 123:
                                size = 2;
                                break;
                        }
                        break;
                    // DD and FD (IX and IY) forms also keep the address in Bytes[2] and Bytes[3];
                    // sub-opcodes 34 and 42 move the index register as a word.
                    case 221:
                    case 253:
                        address = instruction.Bytes[2] + (instruction.Bytes[3] << 8);
                        if (instruction.Bytes[1] == 34 || instruction.Bytes[1] == 42)
                        {
                            size = 2;
                        }
                        break;
                }
            }
            else if (instruction.MemoryAccess != null && (instruction.MemoryAccess.Flags & ModifierKeys.Repeat) != 0)
            {
                // Address held in a register
                int opcode = instruction.Bytes[0];
                address = -1;
                switch (opcode)
                {
                    // 2 and 10 (LD (BC),A and LD A,(BC)) use BC; 18 and 26, the DE forms, use DE.
                    case 2:
                    case 10:
                        address = Emulator.cpu.GetBC();
                        break;
                    case 18:
                    case 26:
                        address = Emulator.cpu.GetDE();
                        break;
                    // CB instructions whose low three bits are 6 work on (HL).
                    case 203:
                        if ((instruction.Bytes[1] & 7) == 6)
                        {
                            address = Emulator.cpu.GetHL();
                        }
                        break;
                    case 221:
                    case 253:
                        {
                            int sub = instruction.Bytes[1];
                            // The displacement is signed: IX 0x8000 with byte 0xFE gives 0x8000-2
                            // = 0x7FFE. DD CB forms keep the displacement in the same byte, so 203
                            // is accepted as well.
                            int displacement = (sbyte)instruction.Bytes[2];
                            int index = opcode == 221 ? Emulator.cpu.IXValue : Emulator.cpu.IYValue;
                            if (UsesHLIndirect(sub) || sub == 203)
                            {
                                address = index + displacement;
                            }
                        }
                        break;
                    default:
                        if (UsesHLIndirect(opcode))
                        {
                            address = Emulator.cpu.GetHL();
                        }
                        break;
                }
            }

            // Addresses wrap at 16 bits for the read; a word at 0xFFFF reads its high byte from
            // 0x0000.
            if (address != -1)
            {
                if (size == 1)
                {
                    text = StringDecryptor.Text269() + string.Format(StringDecryptor.Text270(), Emulator.cpu.ReadByte(address & 65535));
                }
                else
                {
                    text = StringDecryptor.Text269() + string.Format(StringDecryptor.Text271(), Emulator.cpu.ReadByte(address & 65535) + (Emulator.cpu.ReadByte(address + 1 & 65535) << 8));
                }
            }
            return text;
        }


        // Draw mnemonic and operands, with numbers highlighted and the referenced value at the right
        private unsafe string DrawInstruction(ChannelState instruction, int x, int y, uint ink, int width, bool narrow = false)
        {
            // Narrow text is forced on textures under 710 pixels wide. maxChars keeps six
            // characters back from the given width; when nothing fits, Text69 is returned and
            // nothing is drawn.
            if (VideoMemory.DebuggerTexture.GetWidth() < 710)
            {
                narrow = true;
            }
            int charWidth = GlyphWidth;
            if (narrow)
            {
                charWidth = 8;
            }
            int maxChars = width / charWidth - 6;
            if (maxChars <= 0)
            {
                return StringDecryptor.Text69();
            }

            // The name is cut before it is split, so a long operand loses its end. Only the text
            // between the first and second space counts as operands.
            string text = instruction.Name;
            if (text.Length > maxChars)
            {
                text = text.Substring(0, maxChars);
            }
            string[] parts = text.Split(' ');
            string mnemonic = parts[0];
            string operands = StringDecryptor.Text69();
            if (parts.Length > 1)
            {
                operands = parts[1];
            }
            string preview = FormatMemoryOperand(instruction, StringDecryptor.Text69());

            int drawX = x;
            // Numbers normally get their own colour; on a row whose ink has zero RGB (the black
            // text on the cursor row) they are drawn black too.
            uint numberInk = 0xFFC0C000;
            if ((ink & 0xFFFFFF) == 0u)
            {
                numberInk = 0xFF000000;
            }
            DrawText(drawX, y, mnemonic, ink, 0u, null, VideoMemory.ViewWidth, GlyphWidth, narrow);

            // Operands start at column 5, or one column past a longer mnemonic.
            int column = 5;
            if (mnemonic.Length + 1 > column)
            {
                column = mnemonic.Length + 1;
            }
            drawX += column * charWidth;

            text = operands;
            // Each pass draws the text before the next '$' in the normal ink, then the hex digits
            // after it (0-9, A-F) in the number ink, until no '$' is left.
            while (true)
            {
                int dollar = text.IndexOf('$');
                if (dollar < 0)
                {
                    DrawText(drawX, y, text, ink, 0u, null, VideoMemory.ViewWidth, GlyphWidth, narrow);
                    break;
                }
                string before = text.Substring(0, dollar);
                DrawText(drawX, y, before, ink, 0u, null, VideoMemory.ViewWidth, GlyphWidth, narrow);
                drawX += charWidth * before.Length;

                string number = StringDecryptor.Text269();
                for (int i = dollar + 1; i < text.Length; i++)
                {
                    if ((text[i] < '0' || text[i] > '9') && (text[i] < 'A' || text[i] > 'F'))
                    {
                        break;
                    }
                    number += text[i].ToString();
                }
                DrawText(drawX, y, number, numberInk, 0u, null, VideoMemory.ViewWidth, GlyphWidth, narrow);
                drawX += charWidth * number.Length;
                text = text.Substring(dollar + number.Length);
            }

            // The memory preview is right-aligned at 8 pixels per character in narrow text. On the
            // PC row each channel is divided by 8, and on the cursor row by 4, with masks keeping
            // bits from spilling into the next channel: 0xFF3E7AA5 >> 3 & 0x1F1F1F gives 0x070F14.
            // DrawGlyph restores the cleared top byte.
            if (preview != StringDecryptor.Text69())
            {
                uint previewInk = 0xFF3E7AA5;
                if (instruction.Name.Contains(StringDecryptor.Text268()))
                {
                    previewInk = 0xFF7EEAF5;
                }
                if (Emulator.cpu.PC == instruction.Address)
                {
                    previewInk = previewInk >> 3 & 0x1F1F1F;
                }
                else if (instruction.Address == Emulator.cursorAddress)
                {
                    previewInk = previewInk >> 2 & 0x3F3F3F;
                }
                x = x + width - preview.Length * 8;
                DrawText(x, y, preview, previewInk, 0u, null, VideoMemory.ViewWidth, GlyphWidth, true);
            }
            return text;
        }


        // Register name followed by the memory around the address it holds
        public unsafe void DrawAddressRow(int x, int y, string name, int address, int shade)
        {
            // A two-letter name gets Text92 appended so the names line up; x then moves 9 pixels
            // per character of the name.
            string text = name;
            if (name.Length == 2)
            {
                text = text + StringDecryptor.Text92();
            }
            DrawSmallText(x, y, text, 0xFFC0C0C0);
            x = x + 9 * text.Length;

            // Two bytes before the address are shown dim and the ten from the address bright. All
            // reads wrap at 16 bits: HL = 0x0001 shows 0xFFFF and 0x0000 before it. cycles is
            // zeroed before each read, as in the other display reads in this class.
            address = address - 2 & 65535;
            text = StringDecryptor.Text69();
            for (int i = 0; i < 2; i++)
            {
                Emulator.cpu.cycles = 0;
                text = text + string.Format(StringDecryptor.Text272(), Emulator.cpu.ReadByte(address + i & 65535));
            }
            address = address + 2 & 65535;
            DrawSmallText(x, y, text, 0xFF707070);
            x = x + 8 * text.Length;

            text = StringDecryptor.Text69();
            for (int i = 0; i < 10; i++)
            {
                Emulator.cpu.cycles = 0;
                text = text + string.Format(StringDecryptor.Text272(), Emulator.cpu.ReadByte(address + i & 65535));
            }
            DrawSmallText(x, y, text, 0xFFC0C0C0);
        }


        // Draw one disassembled line and advance the address past it
        private unsafe void DrawDisassemblyLine(ref int address, uint ink, int x, int y)
        {
            // quarter limits how long a label may be; charWidth follows Emulator.smallFont.
            int panelWidth = VideoMemory.CodePanelRight - VideoMemory.CodePanelX;
            int quarter = panelWidth / 4;
            int charWidth = GlyphWidth;
            if (Emulator.smallFont)
            {
                charWidth = 8;
            }
            address = address & 65535;

            int drawX = x;
            int drawY = y;
            uint textInk = ink;
            // Row backgrounds are painted in the order cursor, logical breakpoint, physical
            // breakpoint, PC; each later fill covers the earlier one, so the PC colour shows when
            // several apply. Text turns black only on the cursor row.
            if (address == Emulator.cursorAddress)
            {
                FillRect(drawX, drawY, VideoMemory.CodePanelRight - 3, drawY + 15, 0xFF00B7B7);
                textInk = 0xFF000000;
            }

            bool hasBreakpoint = false;
            if (Emulator.breakpoints[address] != 0)
            {
                FillRect(drawX, drawY, VideoMemory.CodePanelRight - 3, drawY + 15, 0xFFFF6000);
                hasBreakpoint = true;
            }
            // The physical breakpoint test maps the address through the current MMU slot; bank 255
            // means there is nothing to test.
            int slot = address >> 13 & 7;
            int bank = Emulator.cpu.mmu[slot];
            if (bank != 255)
            {
                int physical = bank * 8192 + (address & 8191);
                if (Emulator.physicalBreakpoints[physical] != 0)
                {
                    FillRect(drawX, drawY, VideoMemory.CodePanelRight - 3, drawY + 15, 0xFFB60000);
                    hasBreakpoint = true;
                }
            }
            if (address == Emulator.cpu.PC)
            {
                FillRect(drawX, drawY, VideoMemory.CodePanelRight - 3, drawY + 15, 0xFF247A00);
            }

            // Disassembly decides how far the address moves for the next line. An instruction of
            // ByteCount bytes moves it by that many.
            ChannelState instruction = VoiceParams.Disassemble(address, false);
            string text;
            if (!Emulator.showLabels)
            {
                text = string.Format(StringDecryptor.Text271(), address);
                DrawText(drawX, drawY, text, textInk, 0u, null, VideoMemory.ViewWidth, GlyphWidth, Emulator.smallFont);
            }
            else
            {
                // Labels replace the address column. A label containing '@' is shown from the '@'
                // onward, cut to 21 characters and then to quarter/8 - 4 characters.
                string label = Labels.ResolveName(address, false);
                if (label != null)
                {
                    int at = label.IndexOf('@');
                    if (at >= 0)
                    {
                        label = label.Substring(at);
                    }
                    if (label.Length > 21)
                    {
                        label = label.Substring(0, 21);
                    }
                    int maxChars = quarter / 8 - 4;
                    string shown = label;
                    if (shown.Length > maxChars)
                    {
                        shown = shown.Substring(0, maxChars);
                    }
                    DrawText(drawX, drawY, shown, textInk, 0u, null, VideoMemory.ViewWidth, GlyphWidth, true);
                }
            }

            // Instruction bytes
            drawX = drawX + (4 * charWidth + 8);
            // Bytes are drawn in the brighter colour unless the row has a breakpoint and is not
            // the PC row.
            uint bytesInk = 0xFF3E7AA5;
            if (Emulator.cpu.PC == address || !hasBreakpoint)
            {
                bytesInk = 0xFF4093CE;
            }
            // Raw bytes appear only when labels are off.
            if (!Emulator.showLabels)
            {
                Emulator.cpu.cycles = 0;
                // ByteCount picks how many bytes are shown. A length outside 1 to 4 falls back to the
                // address and one byte.
                switch (instruction.ByteCount)
                {
                    case 1:
                        text = string.Format(StringDecryptor.Text270(), Emulator.cpu.ReadByte(address & 65535));
                        break;
                    case 2:
                        text = string.Format(StringDecryptor.Text273(), Emulator.cpu.ReadByte(address & 65535), Emulator.cpu.ReadByte(address + 1 & 65535));
                        break;
                    case 3:
                        text = string.Format(StringDecryptor.Text274(), Emulator.cpu.ReadByte(address & 65535), Emulator.cpu.ReadByte(address + 1 & 65535), Emulator.cpu.ReadByte(address + 2 & 65535));
                        break;
                    case 4:
                        text = string.Format(StringDecryptor.Text275(), Emulator.cpu.ReadByte(address & 65535), Emulator.cpu.ReadByte(address + 1 & 65535), Emulator.cpu.ReadByte(address + 2 & 65535), Emulator.cpu.ReadByte(address + 3 & 65535));
                        break;
                    default:
                        text = string.Format(StringDecryptor.Text276(), address, Emulator.cpu.ReadByte(address & 65535));
                        break;
                }
                DrawText(drawX, drawY, text, bytesInk, 0u, null, VideoMemory.ViewWidth, charWidth, true);
            }

            // T-state count
            drawX = (VideoMemory.CodePanelRight - VideoMemory.CodePanelX) / 3;
            // The T-state column sits at a third of the panel width, but never further right
            // than 25 characters.
            if (drawX > 25 * charWidth)
            {
                drawX = 25 * charWidth;
            }
            // Small font moves the column 4 characters further right. Example: a panel 600 wide
            // with 16-pixel characters gives 200, under the cap of 400; with small font the cap is
            // 200, and 200 + 32 = 232.
            if (Emulator.smallFont)
            {
                drawX = drawX + 4 * charWidth;
            }
            // When an instruction has two timings, both are shown joined by Text94, OtherTStates
            // first. The count is right-aligned to end 4 pixels left of the column.
            if (instruction.OtherTStates == 0)
            {
                text = instruction.TStates.ToString();
            }
            else
            {
                text = instruction.OtherTStates.ToString() + StringDecryptor.Text94() + instruction.TStates.ToString();
            }
            text = text.Trim();
            int countWidth = text.Length * 8 + 4;
            DrawText(drawX - countWidth, drawY, text, 0xFF505050, 0u, null, VideoMemory.ViewWidth, GlyphWidth, true);

            // viewBottom is set on every line, so after the listing it holds the address of the
            // last row drawn. The instruction text starts at the T-state column and gets the rest
            // of the panel width.
            Emulator.viewBottom = address;
            DrawInstruction(instruction, drawX, drawY, textInk, panelWidth - drawX, Emulator.smallFont);
            address = address + instruction.ByteCount;
        }


        // Physical address of a logical one through the MMU
        public unsafe int ResolveAddress(int address)
        {
            // Splits the 16-bit address into an 8K slot (bits 13-15) and an offset. If the slot
            // holds a bank other than 255, the result is bank*8192 + offset; otherwise the logical
            // address is returned unchanged. Example: 0xC010 with bank 20 in slot 6 gives 163856.
            int slot = address >> 13 & 7;
            int bank = Emulator.cpu.mmu[slot];
            if (bank != 255)
            {
                return bank * 8192 + (address & 8191);
            }
            return address;
        }


        /// <summary>
        /// Keys combine file and line the way DrawSourceView builds them (file &lt;&lt; 22 | line
        /// number counted from 1); -1 means the line has no address.
        /// </summary>
        public int FindLineAddress(uint key)
        {
            int address = 0;
            if (Emulator.asmLabelsLines.TryGetValue(key, out address))
            {
                return address;
            }
            return -1;
        }


        /// <summary>
        /// Letters and ! @ _ . may start an identifier; digits may only continue one, so "a1" is
        /// one word but "1a" is not.
        /// </summary>
        public bool IsIdentifierChar(char c, bool first)
        {
            if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '!' || c == '@' || c == '_' || c == '.')
            {
                return true;
            }
            if (!first && c >= '0' && c <= '9')
            {
                return true;
            }
            return false;
        }


        // Split the next token off a source line for syntax colouring
        private TokenKind NextToken(string line, ref int pos, out string token)
        {
            // Reads one token starting at pos and leaves pos just after it. A run of spaces or
            // tabs comes back as Empty, with one Text92 per whitespace character, so the caller
            // can measure how far to move.
            string punctuation = StringDecryptor.Text277();
            token = StringDecryptor.Text69();
            if (pos >= line.Length)
            {
                return TokenKind.EndOfLine;
            }

            if (line[pos] == ' ' || line[pos] == '\t')
            {
                while (pos < line.Length)
                {
                    if (line[pos] == ' ' || line[pos] == '\t')
                    {
                        token = token + StringDecryptor.Text92();
                        pos++;
                    }
                    else
                    {
                        return TokenKind.Empty;
                    }
                }
                return TokenKind.Empty;
            }

            if (IsIdentifierChar(line[pos], true))
            {
                while (pos < line.Length)
                {
                    if (IsIdentifierChar(line[pos], false))
                    {
                        token = token + line[pos].ToString();
                    }
                    else
                    {
                        return TokenKind.Word;
                    }
                    pos++;
                }
                return TokenKind.Word;
            }

            // Numbers start with %, $, ? or a digit and then take decimal digits only, so hex
            // letters end the token: "$FF" gives Number "$" and then Word "FF". An upper-case X
            // right after the first character is always taken; a lower-case x is taken only when
            // the first character matches Text278.
            if (line[pos] == '%' || line[pos] == '$' || line[pos] == '?' || (line[pos] >= '0' && line[pos] <= '9'))
            {
                token = token + line[pos++].ToString();
                char next = ' ';
                if (pos < line.Length)
                {
                    next = line[pos];
                }
                if ((token == StringDecryptor.Text278() && next == 'x') || next == 'X')
                {
                    token = token + line[pos++].ToString();
                }
                while (pos < line.Length)
                {
                    if (line[pos] >= '0' && line[pos] <= '9')
                    {
                        token = token + line[pos].ToString();
                    }
                    else
                    {
                        return TokenKind.Number;
                    }
                    pos++;
                }
                return TokenKind.Number;
            }

            // A comment runs to the end of the line.
            if (line[pos] == ';')
            {
                token = line.Substring(pos);
                pos = line.Length;
                return TokenKind.Comment;
            }

            // Single characters listed in Text277 are Punctuation; any other character is an
            // Operator of length one.
            if (punctuation.IndexOf(line[pos]) >= 0)
            {
                char c = line[pos];
                pos++;
                token = c.ToString();
                return TokenKind.Punctuation;
            }

            token = line[pos++].ToString();
            return TokenKind.Operator;
        }


        /// <summary>
        /// Only the searched word is lowercased, so an entry written with capitals never matches.
        /// </summary>
        public bool ContainsIgnoreCase(string[] words, string word)
        {
            foreach (string entry in words)
            {
                if (entry == word.ToLower())
                {
                    return true;
                }
            }
            return false;
        }


        // Draw a source line with syntax colouring
        private unsafe void DrawSourceLine(int x, int y, string line, uint ink, int charWidth, int spaceWidth)
        {
            // Lines longer than 77 characters are cut. The whole line is drawn once in the base
            // ink, and then each token is drawn again on top in its own colour; whitespace tokens
            // only move x.
            if (line.Length > 77)
            {
                line = line.Substring(0, 77);
            }
            DrawText(x, y, line, ink, 0u, null, VideoMemory.ViewWidth, spaceWidth, true);

            int pos = 0;
            // colour carries over between tokens: an Operator token keeps whatever colour the
            // previous token set, white at the start of the line.
            uint colour = 0xFFFFFFFF;
            while (pos < line.Length)
            {
                string token;
                switch (NextToken(line, ref pos, out token))
                {
                    case TokenKind.Empty:
                        // The token is blanked so that the shared draw step below skips it.
                        x += token.Length * charWidth;
                        token = StringDecryptor.Text69();
                        break;
                    case TokenKind.Comment:
                        colour = 0xFF75715E;
                        break;
                    case TokenKind.Word:
                        // Words found in opcodeNames, words found in operandNames and all other
                        // words, such as labels, each get their own colour.
                        if (ContainsIgnoreCase(opcodeNames, token))
                        {
                            colour = 0xFFFFFFFF;
                        }
                        else if (ContainsIgnoreCase(operandNames, token))
                        {
                            colour = 0xFFFFFF00;
                        }
                        else
                        {
                            colour = 0xFFFF0088;
                        }
                        break;
                    case TokenKind.Punctuation:
                        colour = 0xFFFFFFFF;
                        break;
                    case TokenKind.Number:
                        colour = 0xFF00FF00;
                        break;
                    case TokenKind.EndOfLine:
                        return;
                }
                if (token != StringDecryptor.Text69())
                {
                    // The advance uses charWidth, which the caller passes as 8 to match narrow
                    // glyphs; spaceWidth is halved inside DrawText.
                    DrawText(x, y, token, colour, 0u, null, VideoMemory.ViewWidth, spaceWidth, true);
                    x += token.Length * charWidth;
                }
            }
        }


        // Show the source file around the address, or disassembly when there is no source
        private unsafe void DrawSourceView(ref int address, uint ink, int x, int y)
        {
            // Finds the source slot for the address, falling back to the one for PC; with neither,
            // 32 lines of disassembly are drawn instead, which also moves viewBottom.
            int row = 0;
            int rowHeight = RowHeight;
            int physical = ResolveAddress(address);
            int pcPhysical = ResolveAddress(Emulator.cpu.PC);
            Slot slot = Emulator.asmLines[physical];
            if (slot == null)
            {
                slot = Emulator.asmLines[pcPhysical];
                if (slot == null)
                {
                    for (int i = 0; i < 32; i++)
                    {
                        DrawDisassemblyLine(ref address, ink, x, y + i * rowHeight);
                    }
                    return;
                }
            }

            int rows = 32;
            bool first = true;
            // address is set to the slot's own address, and the source line index counts from 0
            // while slot.line counts from 1.
            address = slot.address;
            uint fileKey = (uint)(slot.file << 22);
            string[] lines = Emulator.sourceText[slot.file];
            int lineIndex = slot.line - 1;
            if (lines != currentSourceLines || lineIndex < sourceTopLine || lineIndex >= sourceTopLine + rows)
            {
                currentSourceLines = lines;
                Emulator.viewTop = lineIndex - 1;
                sourceTopLine = lineIndex;
                currentSourceFile = slot.file;
            }
            else
            {
                lineIndex = sourceTopLine;
            }

            while (row < rows)
            {
                int lineX = x;
                int lineY = y + row * rowHeight;
                // The file number sits from bit 22 up and the 1-based line number below it,
                // matching the keys in Emulator.asmLabelsLines.
                uint key = fileKey | (uint)(lineIndex + 1);
                int lineAddress = FindLineAddress(key);
                if (lineAddress >= 0)
                {
                    if (first)
                    {
                        first = false;
                        // viewTop becomes the first line in the window that has an address;
                        // viewBottom ends as the last such address.
                        Emulator.viewTop = lineAddress;
                    }
                    address = lineAddress;
                    physical = lineAddress;
                }
                else
                {
                    physical = -1;
                }

                // Highlights are painted in the same order as in disassembly, cursor, breakpoint,
                // then PC, so PC is painted last; lines without an address skip the breakpoint
                // test. The fill runs to x 623 whatever the panel width.
                if (lineAddress == Emulator.cursorAddress)
                {
                    FillRect(lineX, lineY, 623, lineY + rowHeight, 0xFF00B7B7);
                }
                if (physical >= 0 && Emulator.physicalBreakpoints[physical] != 0)
                {
                    FillRect(lineX, lineY, 623, lineY + rowHeight, 0xFFB60000);
                }
                if (lineAddress == pcPhysical)
                {
                    FillRect(lineX, lineY, 623, lineY + rowHeight, 0xFF247A00);
                }

                string text = StringDecryptor.Text69();
                // Lines outside the file draw the default value instead.
                if (lineIndex > 0 && lineIndex < lines.Length)
                {
                    text = lines[lineIndex];
                }
                DrawSourceLine(lineX, lineY, text, ink, 8, GlyphWidth);

                lineIndex++;
                row++;
            }
            Emulator.viewBottom = address;
        }


        private void DrawCodeView(ref int address, uint ink, int x, int y)
        {
            if (Emulator.sourceMode)
            {
                DrawSourceView(ref address, ink, x, y);
                return;
            }
            int rowHeight = RowHeight;
            // The row count follows the panel height: a panel from y 3 to 604 gives (604-3)/16 =
            // 37 rows. Each row advances address past the instruction drawn.
            int rows = (VideoMemory.CodePanelBottom - VideoMemory.CodePanelY) / rowHeight;
            for (int row = 0; row < rows; row++)
            {
                DrawDisassemblyLine(ref address, ink, x, y + row * rowHeight);
            }
        }


        // Draw the whole debugger screen
        public unsafe void RenderFrame()
        {
            // Clearing and LayoutPanels come first, because every later step reads panel positions
            // that LayoutPanels stores in VideoMemory.
            int y = 0;
            int x = 0;
            int address = Emulator.cursorAddress;
            uint ink = 0xFFC0C0C0;
            ClearScreen(0xFF182863);
            LayoutPanels();

            // A cursor of -1 (set by StopExecution or EnsurePcVisible) is moved to PC. A cursor
            // outside the last drawn range resets viewTop, so the listing starts at the cursor;
            // otherwise it starts at viewTop and keeps its scroll position.
            if (Emulator.cursorAddress < 0)
            {
                address = Emulator.cursorAddress = Emulator.cpu.PC;
            }
            if (Emulator.cursorAddress < Emulator.viewTop || Emulator.cursorAddress > Emulator.viewBottom)
            {
                Emulator.viewTop = -1;
            }
            if (Emulator.viewTop < 0)
            {
                Emulator.viewTop = Emulator.cursorAddress;
            }
            else
            {
                address = Emulator.viewTop;
            }
            x = 6;
            y = 8;
            DrawCodeView(ref address, ink, x, y);

            // Stack
            x = VideoMemory.StackPanelX + 9;
            y = VideoMemory.StackPanelY + 5;
            int sp = Emulator.cpu.SP;
            string text;
            // Nine stack words from SP upward, wrapping at 16 bits, 17 pixels apart.
            for (int i = 0; i < 9; i++)
            {
                int value = Emulator.cpu.ReadWord(sp);
                sp += 2;
                sp &= 65535;
                text = string.Format(StringDecryptor.Text271(), value);
                DrawText(x, y, text, ink, 0u, null, -1, GlyphWidth, false);
                y += 17;
            }

            // Registers
            x = VideoMemory.RegistersPanelX + 2;
            y = VideoMemory.RegistersPanelY + 5;
            // Main and shadow register pairs side by side, one pair per 16-pixel row; PC's value
            // is drawn a second time at x+48 in its own colour.
            text = string.Format(StringDecryptor.Text279(), Emulator.cpu.GetAF(), Emulator.cpu.AFShadow);
            DrawText(x, y, text, ink, 0u, null, -1, GlyphWidth, false);
            text = string.Format(StringDecryptor.Text280(), Emulator.cpu.GetBC(), Emulator.cpu.BCShadow);
            DrawText(x, y + 16, text, ink, 0u, null, -1, GlyphWidth, false);
            text = string.Format(StringDecryptor.Text281(), Emulator.cpu.GetDE(), Emulator.cpu.DEShadow);
            DrawText(x, y + 32, text, ink, 0u, null, -1, GlyphWidth, false);
            text = string.Format(StringDecryptor.Text282(), Emulator.cpu.GetHL(), Emulator.cpu.HLShadow);
            DrawText(x, y + 48, text, ink, 0u, null, -1, GlyphWidth, false);
            text = string.Format(StringDecryptor.Text283(), Emulator.cpu.IXValue, Emulator.cpu.IYValue);
            DrawText(x, y + 64, text, ink, 0u, null, -1, GlyphWidth, false);
            text = string.Format(StringDecryptor.Text284(), Emulator.cpu.PC, Emulator.cpu.SP);
            DrawText(x, y + 80, text, ink, 0u, null, -1, GlyphWidth, false);
            text = string.Format(StringDecryptor.Text271(), Emulator.cpu.PC);
            DrawText(x + 48, y + 80, text, 0xFF00C000, 0u, null, -1, GlyphWidth, false);
            text = string.Format(StringDecryptor.Text285(), Emulator.cpu.RegI << 8 | Emulator.cpu.RegR & 255);
            DrawText(x, y + 96, text, ink, 0u, null, -1, GlyphWidth, false);

            // Flags
            x = VideoMemory.FlagsPanelX + 19;
            y = VideoMemory.FlagsPanelY + 4;
            text = string.Format(StringDecryptor.Text286());
            DrawText(x, y, text, ink, 0u, null, -1, GlyphWidth, false);
            int flags = Emulator.cpu.GetFlags();
            // F bits 7, 6, 4, 2, 1 and 0, the Z80's S, Z, H, P/V, N and C flags; bits 5 and 3 are
            // not shown.
            text = string.Format(StringDecryptor.Text287(), flags >> 7 & 1, flags >> 6 & 1, flags >> 4 & 1, flags >> 2 & 1, flags >> 1 & 1, flags & 1);
            DrawText(x, y + 16, text, ink, 0u, null, -1, GlyphWidth, false);

            // System state
            x = VideoMemory.SystemPanelX + 3;
            y = VideoMemory.SystemPanelY + 7;
            int lineHeight = 9;
            text = string.Format(StringDecryptor.Text288(), VideoMemory.RasterLine);
            DrawSmallText(x, y, text, ink);
            text = string.Format(StringDecryptor.Text289(), Emulator.cyclesPerLine, lineCycles);
            DrawSmallText(x, y + lineHeight, text, ink);
            // The first value keeps only bits 6 and 7 of Extra1Shadow.
            text = string.Format(StringDecryptor.Text290(), VideoMemory.Extra1Shadow & 192, VideoMemory.Extra1Shadow, Emulator.cpu.speedMode);
            DrawSmallText(x, y + lineHeight * 2, text, ink);
            text = string.Format(StringDecryptor.Text291(), Emulator.cpu.speedMode, Emulator.cpu.speedMode);
            DrawSmallText(x + 190, y, text, ink);

            // The interrupt flip-flops and the pending NMI are shown as 0 or 1.
            int iff1 = 0;
            if (Emulator.cpu.IFF1())
            {
                iff1 = 1;
            }
            int iff2 = 0;
            if (Emulator.cpu.IFF2())
            {
                iff2 = 1;
            }
            text = string.Format(StringDecryptor.Text292(), iff1, iff2);
            DrawSmallText(x + 190, y + lineHeight, text, ink);

            DrawSmallText(x, y + lineHeight * 3, StringDecryptor.Text293(), ink);
            text = string.Format(StringDecryptor.Text294(), Emulator.cpu.mmu[0], Emulator.cpu.mmu[1], Emulator.cpu.mmu[2], Emulator.cpu.mmu[3], Emulator.cpu.mmu[4], Emulator.cpu.mmu[5], Emulator.cpu.mmu[6], Emulator.cpu.mmu[7]);
            DrawSmallText(x + 72, y + lineHeight * 3, text, ink);

            int nmi = 0;
            if (Emulator.nmiPending)
            {
                nmi = 1;
            }
            DrawSmallText(x, y + lineHeight * 4, string.Format(StringDecryptor.Text295(), Emulator.cpu.InterruptMode, Emulator.cpu.NmiState, Emulator.cpu.IrqState, nmi), ink);
            DrawSmallText(x, y + lineHeight * 5, string.Format(StringDecryptor.Text296(), Emulator.statusA, Emulator.statusB, Emulator.statusC, Emulator.statusD), ink);
            DrawSmallText(x, y + lineHeight * 6, StringDecryptor.Text297() + string.Format(StringDecryptor.Text270(), Emulator.cpu.lastPort), ink);
            DrawSmallText(x + 100, y + lineHeight * 6, StringDecryptor.Text298() + string.Format(StringDecryptor.Text299(), Emulator.cpu.lastPortValue), ink);

            // The four channel counters are shown on one line.
            ChannelBank channels = Emulator.cpu.channels;
            text = string.Format(StringDecryptor.Text300(), channels.Counters[0], channels.Counters[1], channels.Counters[2], channels.Counters[3]);
            DrawSmallText(x, y + lineHeight * 7, text, ink);

            // Memory at register pairs
            x = VideoMemory.PairsPanelX + 3;
            y = VideoMemory.PairsPanelY + 3;
            // Eight rows, 8 pixels apart: HL, DE, BC, IX, IY and the shadow HL, DE and BC values,
            // each with the memory around it.
            DrawAddressRow(x, y, StringDecryptor.Text301(), Emulator.cpu.GetHL(), 0);
            DrawAddressRow(x, y + 8, StringDecryptor.Text302(), Emulator.cpu.GetDE(), 1);
            DrawAddressRow(x, y + 16, StringDecryptor.Text303(), Emulator.cpu.GetBC(), 0);
            DrawAddressRow(x, y + 24, StringDecryptor.Text304(), Emulator.cpu.IXValue, 1);
            DrawAddressRow(x, y + 32, StringDecryptor.Text305(), Emulator.cpu.IYValue, 0);
            DrawAddressRow(x, y + 40, StringDecryptor.Text306(), Emulator.cpu.HLShadow, 1);
            DrawAddressRow(x, y + 48, StringDecryptor.Text307(), Emulator.cpu.DEShadow, 0);
            DrawAddressRow(x, y + 56, StringDecryptor.Text308(), Emulator.cpu.BCShadow, 1);

            // Screen preview at half size
            if (VideoMemory.DebuggerTexture.GetHeight() >= 768)
            {
                // All 311 scanlines are rendered before copying; then rows 1 to 255 are copied,
                // taking every second pixel of a 640-pixel row, which gives a 320-pixel-wide
                // half-size image.
                for (int line = 0; line < 311; line++)
                {
                    Emulation.RenderScanline(line, false);
                }
                x = VideoMemory.ScreenPanelX + 4;
                y = VideoMemory.ScreenPanelY + 4;
                int stride = VideoMemory.ViewWidth;
                uint* target = VideoMemory.DebuggerScreen;
                uint* source = VideoMemory.GetActivePlane();
                int rowStart = y * stride + x;
                for (int row = 1; row < 256; row++)
                {
                    int dst = rowStart;
                    int src = row * 640;
                    for (int col = 0; col < 320; col++)
                    {
                        target[dst++] = source[src];
                        src += 2;
                    }
                    rowStart += stride;
                }
            }

            // Memory dump
            x = VideoMemory.DumpPanelX + 3;
            y = VideoMemory.DumpPanelY + 3;
            uint[] dumpColours = new uint[] { 0xFFFFFFFF, 0xFFC0C0C0, 0xFF808080, 0xFFE0E0E0, 0xFFA0A0A0, 0xFF606060 };
            // Each byte cell is 20 pixels wide and each character 8; bytesPerRow is whatever fits
            // after a 24-pixel gap and 128 pixels of character column. Example: a 944-pixel panel
            // gives (944-24-128)/28 = 28 bytes per row.
            int charWidth = 8;
            int cellWidth = 20;
            int dumpAddress = Emulator.dumpAddress;
            int left = x;
            int top = y;
            int available = VideoMemory.DumpPanelWidth - (8 + charWidth * 2) - 16 * charWidth;
            int bytesPerRow = available / (cellWidth + charWidth);
            for (int row = 0; row < 19; row++)
            {
                bool bookmarked = false;
                // shade is 0 or 3, so odd rows use the second half of dumpColours.
                int shade = (row & 1) * 3;
                // The row heading shows bank and offset: in physical mode the bank is
                // address/8192, in logical mode it is the bank in the slot covering the address,
                // with slots above 7 read as slot 7.
                if (Emulator.physicalDump)
                {
                    text = string.Format(StringDecryptor.Text310(), dumpAddress / 8192 & 255, dumpAddress & 8191 & 65535);
                }
                else
                {
                    int slot = dumpAddress / 8192;
                    if (slot > 7)
                    {
                        slot = 7;
                    }
                    text = string.Format(StringDecryptor.Text311(), Emulator.cpu.mmu[slot] & 255, dumpAddress & 8191 & 65535);
                }

                uint colour = dumpColours[shade + 2];
                // A row that starts exactly at a bookmarked address of the current mode is drawn
                // in the bookmark colour, and so is its address.
                for (int i = 0; i < 10; i++)
                {
                    long state = dumpBookmarks[i];
                    if (state != -1L)
                    {
                        bool physical = false;
                        if ((state & ModeFlagBit) != 0L)
                        {
                            physical = true;
                        }
                        if (Emulator.physicalDump == physical && dumpAddress == (int)(state & int.MaxValue))
                        {
                            colour = 0xFFFF0000;
                            bookmarked = true;
                        }
                    }
                }
                DrawSmallText(left, top + row * charWidth, text, colour);

                int offset = 64;
                text = string.Format(StringDecryptor.Text312(), dumpAddress & 16777215);
                colour = dumpColours[shade];
                if (bookmarked)
                {
                    colour = 0xFFFF0000;
                }
                DrawSmallText(left + offset, top + row * 8, text, colour);
                offset += text.Length * charWidth;

                // Mouse hover and click selects a byte to edit
                int bytesX = left + offset;
                int bytesY = top + row * 8;
                // The mouse x is shifted 8 pixels left before use, and one pixel at that position
                // is painted as a pointer.
                int mouseX = AppState.MouseX - 8;
                int mouseY = AppState.MouseY;
                uint* pixels = VideoMemory.DebuggerScreen;
                int screenWidth = VideoMemory.DebuggerTexture.GetWidth();
                int screenHeight = VideoMemory.DebuggerTexture.GetHeight();
                if (mouseY >= 0 && mouseY <= screenHeight && mouseX >= 0 && mouseX < screenWidth)
                {
                    pixels[mouseY * VideoMemory.ViewWidth + mouseX] = 0xFFFFFFFF;
                }
                // A byte is picked by dividing the distance from the first cell by the cell width:
                // bytesX 100 and mouse x 145 give column 2. A click starts editing that byte at
                // its high nibble and is consumed; without a click the byte is only hovered,
                // unless editing is already on.
                if (mouseX >= bytesX && mouseX <= bytesX + cellWidth * bytesPerRow && mouseY >= bytesY && mouseY <= bytesY + 8)
                {
                    if (AppState.MouseLeft != 0)
                    {
                        isEditingHex = true;
                        isHighNibble = true;
                        AppState.MouseLeft = 0;
                        editAddress = dumpAddress + (mouseX - bytesX) / cellWidth;
                    }
                    else if (!isEditingHex)
                    {
                        editAddress = dumpAddress + (mouseX - bytesX) / cellWidth;
                    }
                }
                else if (!isEditingHex)
                {
                    // Outside the row, hovering is dropped when not editing, and a click while
                    // editing ends editing. This runs for each row, so a click on a later row
                    // turns editing off at an earlier row and then on again at the clicked one.
                    editAddress = int.MaxValue;
                }
                else if (AppState.MouseLeft != 0)
                {
                    isEditingHex = false;
                }

                // Hex bytes
                for (int col = 0; col < bytesPerRow; col++)
                {
                    // Physical dumps read cpu.memory directly and clamp the start at 2097152;
                    // logical dumps read through ReadByte with a 16-bit wrap.
                    if (Emulator.physicalDump)
                    {
                        if (dumpAddress > 2097152)
                        {
                            dumpAddress = 2097152;
                        }
                        text = string.Format(StringDecryptor.Text270(), Emulator.cpu.memory[dumpAddress + col]);
                    }
                    else
                    {
                        Emulator.cpu.cycles = 0;
                        text = string.Format(StringDecryptor.Text270(), Emulator.cpu.ReadByte(dumpAddress + col & 65535));
                    }

                    // The selected byte shows with a highlighted paper and no ink, so the digit
                    // shape shows the background. While editing, the nibble that the next key
                    // replaces gets the other paper colour.
                    if (editAddress == dumpAddress + col)
                    {
                        if (!isEditingHex)
                        {
                            DrawSmallText(left + offset, top + row * 8, text, 0u, 0xFF00FFFF);
                        }
                        else if (isHighNibble)
                        {
                            DrawSmallGlyph(left + offset, top + row * 8, text[0], 0u, 0xFFFFFFFF, null, VideoMemory.ViewWidth);
                            DrawSmallGlyph(left + offset + 8, top + row * 8, text[1], 0u, 0xFF00FFFF, null, VideoMemory.ViewWidth);
                        }
                        else
                        {
                            DrawSmallGlyph(left + offset, top + row * 8, text[0], 0u, 0xFF00FFFF, null, VideoMemory.ViewWidth);
                            DrawSmallGlyph(left + offset + 8, top + row * 8, text[1], 0u, 0xFFFFFFFF, null, VideoMemory.ViewWidth);
                        }
                    }
                    else
                    {
                        DrawSmallText(left + offset, top + row * 8, text, dumpColours[shade + 1]);
                    }
                    offset += cellWidth;
                }
                offset += charWidth * 2;

                // Characters
                for (int col = 0; col < bytesPerRow; col++)
                {
                    int value;
                    if (Emulator.physicalDump)
                    {
                        value = Emulator.cpu.memory[dumpAddress + col];
                    }
                    else
                    {
                        Emulator.cpu.cycles = 0;
                        value = Emulator.cpu.ReadByte(dumpAddress + col & 65535);
                    }
                    // Codes outside 32 to 127 are shown as a full stop (46).
                    if (value < 32 || value > 127)
                    {
                        value = 46;
                    }
                    if (editAddress == dumpAddress + col)
                    {
                        DrawSmallGlyph(left + offset, top + row * 8, (char)value, 0u, 0xFF00FFFF, null, VideoMemory.ViewWidth);
                    }
                    else
                    {
                        DrawSmallGlyph(left + offset, top + row * 8, (char)value, dumpColours[shade + 1], 0u, null, VideoMemory.ViewWidth);
                    }
                    offset += charWidth;
                }
                // The next row starts right after this row's last byte.
                dumpAddress += bytesPerRow;
            }

            // Command line with cursor
            int commandWidth = VideoMemory.CommandPanelWidth;
            // Text beyond the panel width is cut off; the cursor is a 1-pixel bar,
            // GlyphCellHeight+1 pixels tall, command_pos*16 pixels from the start of the text.
            int maxChars = commandWidth / GlyphWidth - 1;
            string command = Emulator.command_line;
            if (command.Length > maxChars)
            {
                command = command.Substring(0, maxChars);
            }
            DrawText(VideoMemory.CommandPanelX + 3, VideoMemory.CommandPanelY + 7, command, ink, 0u, null, -1, GlyphWidth, false);
            FillRect(VideoMemory.CommandPanelX + 3 + Emulator.command_pos * GlyphWidth, VideoMemory.CommandPanelY + 7, VideoMemory.CommandPanelX + 3 + Emulator.command_pos * GlyphWidth, VideoMemory.CommandPanelY + 7 + GlyphCellHeight, ink, null, -1);

            // The status box is drawn last, so it covers the panels.
            if (messageFrames > 0)
            {
                DrawMessage(statusMessage);
            }
        }


		/// <summary>
		/// messageFrames counts RenderFrame calls: 3 seconds gives 180.
		/// </summary>
		public void ShowStatus(string message, int seconds)
		{
			statusMessage = message;
			messageFrames = seconds * 60;
		}


        // Step over: run to the next instruction unless this one transfers control
        public void StepOver(Z80 cpu)
        {
            // A breakpoint under PC is recorded in breakAddress first, as in ResumeExecution.
            if (Emulator.breakpoints[cpu.PC] != 0)
            {
                Emulator.breakAddress = cpu.PC;
            }
            ChannelState instruction = VoiceParams.Disassemble(cpu.PC, false);
            Emulator.cpu.cycles = 0;
            int opcode = cpu.ReadByte(cpu.PC);
            int next = cpu.ReadByte(cpu.PC + 1 & 65535);
            // target is the little-endian operand of a three-byte jump, used for the JP cc
            // direction test.
            int target = next | cpu.ReadByte(cpu.PC + 2 & 65535) << 8;

            bool isFlow = false;
            switch (opcode)
            {
                // Forward relative jumps
                case 24:
                case 32:
                case 40:
                case 48:
                case 56:
                    // The JR forms (18, 20, 28, 30 and 38 hex) count as control flow only when the
                    // offset is forward; a backward JR, such as a loop, is run until the
                    // instruction after it instead.
                    if ((next & 128) == 0)
                    {
                        isFlow = true;
                    }
                    break;
                // Forward conditional jumps
                case 194:
                case 210:
                case 218:
                case 226:
                case 234:
                case 242:
                case 250:
                    // The JP cc forms count as control flow only when the target is above PC.
                    if (target > cpu.PC)
                    {
                        isFlow = true;
                    }
                    break;
            }

            // The list is checked twice, first with the two-byte code for prefixed entries such as
            // ED 45 or DD E9, then with the single opcode. CALL (0xCD) and DJNZ are not in it, so
            // a temporary breakpoint goes after them and they run through.
            int code = opcode << 8;
            code |= cpu.ReadByte(cpu.PC + 1 & 65535);
            int i = 0;
            while (flowOpcodes[i] != uint.MaxValue)
            {
                if (flowOpcodes[i++] == code)
                {
                    isFlow = true;
                }
            }
            code = code >> 8 & 255;
            i = 0;
            while (flowOpcodes[i] != uint.MaxValue)
            {
                if (flowOpcodes[i++] == code)
                {
                    isFlow = true;
                }
            }

            if (!isFlow)
            {
                // Not control flow: a temporary breakpoint counter is added after the instruction
                // and the emulator resumes; HandleHeldKeys takes the count away on its next call.
                // Example: a CALL at 0x8000 (3 bytes) gets the breakpoint at 0x8003.
                Emulator.tempBreakAddress = cpu.PC + instruction.ByteCount;
                Emulator.breakpoints[Emulator.tempBreakAddress]++;
                ResumeExecution();
            }
            else
            {
                if (opcode == 118)
                {
                    // HALT: run until the frame ends or the second frame start is reached
                    int halts = 0;
                    // Each pass runs DMA to completion, handles a line interrupt if one is due,
                    // then executes one instruction. This follows the same order as SingleStep.
                    while (cpu.frameDone == 0)
                    {
                        int pending;
                        do
                        {
                            pending = Emulator.dma.Step(4);
                        } while (pending != 0);

                        if (VideoMemory.RasterLine == 0)
                        {
                            // halts counts passes made while RasterLine is 0, so the loop ends
                            // after the second such pass even if frameDone is still 0.
                            halts++;
                        }
                        // The line interrupt fires only on the matching line while control bit 1
                        // is set; bit 7 marks it as happening, and lineInterruptActive stops it
                        // being raised again on later passes over the same line.
                        if (Emulator.lineInterruptLine == VideoMemory.RasterLine && (Emulator.lineInterruptControl & 2) != 0)
                        {
                            Emulator.lineInterruptControl |= 128;
                            if (!Emulator.lineInterruptActive)
                            {
                                cpu.cycles += cpu.RaiseInterrupt(Z80.InterruptSource.LineInterrupt);
                            }
                            Emulator.lineInterruptActive = true;
                            cpu.frameDone = 0;
                        }
                        else
                        {
                            Emulator.lineInterruptActive = false;
                            Emulator.lineInterruptControl &= 127;
                        }
                        cpu.ExecuteInstruction();
                        if (halts == 2)
                        {
                            Emulator.stepOver = false;
                            Emulator.runToCursor = false;
                            EnsurePcVisible();
                            return;
                        }
                    }
                    EnsurePcVisible();
                    Emulator.stepOver = false;
                    Emulator.runToCursor = false;
                    cpu.frameDone = 0;
                    return;
                }
                // Other control flow is left to SingleStep, by setting the flag that
                // HandleHeldKeys reads.
                Emulator.singleStep = true;
            }
            Emulator.stepOver = false;
            Emulator.runToCursor = false;
        }


        // Execute a single instruction, keeping scanline timing and interrupts in step
        public void SingleStep(Z80 cpu)
        {
            // DMA runs until Step reports nothing left, then line interrupts are checked, and only
            // then does the instruction run, all between BeginStep and EndStep.
            Emulator.cpu.BeginStep();
            int pending = 0;
            do
            {
                pending = Emulator.dma.Step(4);
            } while (pending != 0);

            Emulator.CheckLineInterrupt();

            lastCycleCount = cpu.cycles;
            int before = cpu.cycles;
            cpu.ExecuteInstruction();
            int elapsed = cpu.cycles - before;
            // Channels are only advanced when one is triggered, by the instruction's cycles times
            // cpuSpeedMultiplier, plus pending.
            if (Emulator.cpu.channels.AnyTriggered)
            {
                Emulator.cpu.channels.Tick(elapsed * Emulator.cpu.cpuSpeedMultiplier + pending);
            }

            if (cpu.frameDone != 0)
            {
                VideoMemory.RasterLine = 0;
                cpu.cycles = 0;
            }
            else
            {
                // A cycle count lower than before means it was reset during the instruction, and 7
                // is taken off lineCycles in that case; otherwise the difference is added.
                if (cpu.cycles < lastCycleCount)
                {
                    lineCycles -= 7;
                }
                else
                {
                    lineCycles += cpu.cycles - lastCycleCount;
                }
                // Example with 224 cycles per line: lineCycles 230 becomes 6 and the raster line
                // moves on. A remainder above 1000 is dropped to 0.
                if (lineCycles > Emulator.cyclesPerLine)
                {
                    lineCycles -= Emulator.cyclesPerLine;
                    if (lineCycles > 1000)
                    {
                        lineCycles = 0;
                    }
                    VideoMemory.RasterLine++;
                    // Reaching LinesPerFrame lines marks the frame as done. The rest of the frame is
                    // then finished below.
                    if (VideoMemory.RasterLine >= VideoMemory.LinesPerFrame)
                    {
                        cpu.frameDone = 1;
                    }
                }
            }

            if (cpu.frameDone != 0)
            {
                // Finish the frame, stopping at a line interrupt
                bool interrupted = false;
                // Each remaining line is rendered until one matches an enabled line interrupt,
                // which is raised and ends the loop with frameDone cleared.
                while (VideoMemory.RasterLine < VideoMemory.LinesPerFrame)
                {
                    if (Emulator.lineInterruptLine == VideoMemory.RasterLine && (Emulator.lineInterruptControl & 2) != 0)
                    {
                        Emulator.lineInterruptControl |= 128;
                        if (!Emulator.lineInterruptActive)
                        {
                            cpu.cycles += cpu.RaiseInterrupt(Z80.InterruptSource.LineInterrupt);
                        }
                        interrupted = true;
                        Emulator.lineInterruptActive = true;
                        cpu.frameDone = 0;
                        break;
                    }
                    Emulator.lineInterruptActive = false;
                    Emulator.lineInterruptControl &= 127;
                    Emulation.RenderScanline(VideoMemory.RasterLine, false);
                    VideoMemory.RasterLine++;
                }
                // Without a line interrupt, and with bit 2 of lineInterruptControl clear, the
                // frame interrupt is raised and the line and cycle counts restart at 0.
                if (!interrupted && (Emulator.lineInterruptControl & 4) == 0)
                {
                    cpu.cycles = 0;
                    cpu.RaiseInterrupt(Z80.InterruptSource.FrameInterrupt);
                    lineCycles = 0;
                    VideoMemory.RasterLine = 0;
                }
                cpu.frameDone = 0;
            }
            Emulator.cpu.EndStep();
            EnsurePcVisible();
            Emulator.singleStep = false;
        }


        // Run until the cursor address is reached
        public void RunToCursor(Z80 cpu)
        {
            // Breakpoints are counters, so the temporary one adds to any user breakpoint at the
            // cursor: 1 becomes 2, and the decrement at the start of the next HandleHeldKeys call
            // brings it back to 1.
            if (Emulator.breakpoints[Emulator.cursorAddress] != 0)
            {
                Emulator.breakAddress = Emulator.cursorAddress;
            }
            Emulator.tempBreakAddress = Emulator.cursorAddress;
            Emulator.breakpoints[Emulator.tempBreakAddress]++;
            Emulator.runToCursor = false;
            ResumeExecution();
        }


        // Undo the most recent entry of the call stack
        public void StepOut(Z80 cpu)
        {
            // The flag is cleared first, so an empty call stack still ends the request. The most
            // recent frame restores its saved state through CallFrame.Restore and is then removed.
            Emulator.stepOut = false;
            List<CallFrame> stack = cpu.callStack;
            int count = stack.Count;
            if (count == 0)
            {
                return;
            }
            CallFrame frame = stack[count - 1];
            frame.Restore();
            stack.RemoveAt(count - 1);
            EnsurePcVisible();
        }


        // Act on the debugger keys that were pressed since the last frame
        public unsafe void HandleHeldKeys()
        {
            Z80 cpu = Emulator.cpu;
            bool shifted = AppState.KeyStates[(int)Key.ShiftLeft] != 0 || AppState.KeyStates[(int)Key.ShiftRight] != 0;
            bool ctrled = AppState.KeyStates[(int)Key.ControlLeft] != 0 || AppState.KeyStates[(int)Key.ControlRight] != 0;

            // The temporary breakpoint from the previous StepOver or RunToCursor is removed on
            // every call, before any new one is set.
            if (Emulator.tempBreakAddress >= 0)
            {
                Emulator.breakpoints[Emulator.tempBreakAddress]--;
                Emulator.tempBreakAddress = -1;
            }

            // Step requests take priority over keys, one per call and in this order; after them,
            // at most one of the key flags below is handled and cleared.
            if (Emulator.runToCursor)
            {
                RunToCursor(cpu);
                return;
            }
            if (Emulator.stepOver)
            {
                StepOver(cpu);
                return;
            }
            if (Emulator.stepOut)
            {
                StepOut(cpu);
                return;
            }
            if (Emulator.singleStep)
            {
                SingleStep(cpu);
                return;
            }

            if (Emulator.keyDown)
            {
                Emulator.keyDown = false;
                // Ctrl+Shift scrolls listScroll, Shift scrolls the dump by 16 with the same clamps
                // as hex editing, and plain Down moves the cursor to the next instruction.
                if (shifted && ctrled)
                {
                    if (Emulator.listScroll < 65500)
                    {
                        Emulator.listScroll++;
                    }
                }
                else if (shifted)
                {
                    Emulator.dumpAddress += 16;
                    if (!Emulator.physicalDump)
                    {
                        if (Emulator.dumpAddress > 65232)
                        {
                            Emulator.dumpAddress = 65232;
                        }
                    }
                    else if (Emulator.dumpAddress > 2158288)
                    {
                        Emulator.dumpAddress = 2158288;
                    }
                }
                else
                {
                    int previous = Emulator.cursorAddress;
                    // The ByteCount from disassembly is how far the cursor moves, so the cursor
                    // stays on instruction boundaries.
                    ChannelState instruction = VoiceParams.Disassemble(Emulator.cursorAddress, false);
                    Emulator.cursorAddress += instruction.ByteCount;
                    // When the cursor was on the last row, the view scrolls by one instruction at
                    // the top and the new cursor becomes the bottom.
                    if (previous == Emulator.viewBottom)
                    {
                        ChannelState topInstruction = VoiceParams.Disassemble(Emulator.viewTop, false);
                        Emulator.viewTop += topInstruction.ByteCount;
                        Emulator.viewBottom = Emulator.cursorAddress;
                    }
                }
            }
            else if (Emulator.keyUp)
            {
                Emulator.keyUp = false;
                if (shifted && ctrled)
                {
                    if (Emulator.listScroll > 0)
                    {
                        Emulator.listScroll--;
                    }
                }
                else if (shifted)
                {
                    Emulator.dumpAddress -= 16;
                    if (Emulator.dumpAddress < 0)
                    {
                        Emulator.dumpAddress = 0;
                    }
                }
                else
                {
                    // Find the instruction that ends at the cursor
                    int start = Emulator.cursorAddress - 128;
                    // Disassembly runs forward from 128 bytes back, or from 0 near the bottom of
                    // memory. The start of the instruction that ends exactly at the cursor is
                    // used, or, if none ends there, the last start before the cursor. Example: a
                    // 4-byte instruction at 0x8001 with the cursor at 0x8005 gives 0x8001. At
                    // cursor 0 nothing moves.
                    if (start < 0)
                    {
                        start = 0;
                    }
                    int previous = start;
                    while (start < Emulator.cursorAddress)
                    {
                        previous = start;
                        ChannelState instruction = VoiceParams.Disassemble(start, false);
                        start += instruction.ByteCount;
                        if (start == Emulator.cursorAddress)
                        {
                            break;
                        }
                    }
                    Emulator.cursorAddress = previous;
                }
            }
            else if (Emulator.keyPageUp)
            {
                Emulator.keyPageUp = false;
                if (shifted && ctrled)
                {
                    if (Emulator.listScroll < 32)
                    {
                        Emulator.listScroll = 0;
                    }
                    else
                    {
                        Emulator.listScroll -= 32;
                    }
                }
                else if (shifted)
                {
                    Emulator.dumpAddress -= 304;
                    if (Emulator.dumpAddress < 0)
                    {
                        Emulator.dumpAddress = 0;
                    }
                }
                else
                {
                    // Up to 200 instruction starts are collected from 128 bytes before viewTop;
                    // the new top is 31 instructions back, or the earliest start if fewer were
                    // found. Example: 50 starts give index 19. At viewTop 0 nothing changes.
                    int[] starts = new int[200];
                    int count = 0;
                    int start = Emulator.viewTop - 128;
                    if (start < 0)
                    {
                        start = 0;
                    }
                    if (start < Emulator.viewTop)
                    {
                        while (start < Emulator.viewTop)
                        {
                            starts[count++] = start;
                            ChannelState instruction = VoiceParams.Disassemble(start, false);
                            start += instruction.ByteCount;
                            if (start == Emulator.viewTop)
                            {
                                break;
                            }
                        }
                        count -= 31;
                        if (count < 0)
                        {
                            count = 0;
                        }
                        Emulator.viewTop = starts[count];
                        Emulator.cursorAddress = Emulator.viewTop;
                    }
                }
            }
            else if (Emulator.keyPageDown)
            {
                Emulator.keyPageDown = false;
                if (shifted && ctrled)
                {
                    if (Emulator.listScroll < 65500)
                    {
                        Emulator.listScroll += 32;
                    }
                }
                else if (shifted)
                {
                    Emulator.dumpAddress += 304;
                    if (!Emulator.physicalDump)
                    {
                        if (Emulator.dumpAddress > 65232)
                        {
                            Emulator.dumpAddress = 65232;
                        }
                    }
                    else if (Emulator.dumpAddress > 2158288)
                    {
                        Emulator.dumpAddress = 2158288;
                    }
                }
                else
                {
                    // Page down starts the view at the last row drawn, which becomes the first row
                    // of the next frame.
                    Emulator.viewTop = Emulator.viewBottom;
                    Emulator.cursorAddress = Emulator.viewTop;
                }
            }
            else if (Emulator.toggleBreakpoint)
            {
                Emulator.toggleBreakpoint = false;
                // Where the cursor's slot is mapped, the physical table is toggled and the method
                // returns; the logical table is used only for an unmapped slot. A non-zero counter
                // is lowered by one, so a counter above 1 needs several toggles to clear.
                int slot = Emulator.cursorAddress >> 13 & 7;
                int bank = Emulator.cpu.mmu[slot];
                if (bank != 255)
                {
                    int physical = bank * 8192 + (Emulator.cursorAddress & 8191);
                    if (Emulator.physicalBreakpoints[physical] != 0)
                    {
                        Emulator.physicalBreakpoints[physical]--;
                    }
                    else
                    {
                        Emulator.physicalBreakpoints[physical]++;
                    }
                    return;
                }
                if (Emulator.breakpoints[Emulator.cursorAddress] != 0)
                {
                    Emulator.breakpoints[Emulator.cursorAddress] -= 1;
                }
                else
                {
                    Emulator.breakpoints[Emulator.cursorAddress]++;
                }
            }
            else if (Emulator.toggleLogicalBreakpoint)
            {
                Emulator.toggleLogicalBreakpoint = false;
                // Always uses the logical table, with the same counter rule.
                if (Emulator.breakpoints[Emulator.cursorAddress] != 0)
                {
                    Emulator.breakpoints[Emulator.cursorAddress] -= 1;
                }
                else
                {
                    Emulator.breakpoints[Emulator.cursorAddress]++;
                }
            }
        }


        /// <summary>
        /// Only Six and Seven are used, as headerLabels indexes for the code panel title.
        /// </summary>
        private enum RegisterPane
        {
            Zero,
            One,
            Two,
            Three,
            Four,
            Five,
            Six,
            Seven
        }

        /// <summary>
        /// Kinds of token from NextToken; DrawSourceLine picks a colour for each, or moves x for
        /// Empty.
        /// </summary>
        private enum TokenKind
        {
            Empty,
            Word,
            Space,
            Number,
            Comment,
            Symbol,
            Punctuation,
            Operator,
            EndOfLine
        }
    }
}
