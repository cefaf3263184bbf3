/*
 * Decodes one Z80N instruction for the debugger into its text, length, T-state counts, bytes and
 * memory-access kind. Disassemble copies four bytes from the CPU's logical memory into a new
 * Decoder and restores the cycle counter afterwards. Decode then routes on the first byte: CB to
 * Bits, ED to Extended, DD or FD to IndexBits or to Main with an index register set, and anything
 * else to Main. Each path fills in the name and T-states through Set. Byte, Word, Relative, Direct
 * and Reg read operands by advancing operandPos, and its final value becomes the length except
 * where a path sets length itself. Direct and Reg also record the memory-access kind as they read.
 */
using System;
using App.Core;

namespace App.Config
{
    /// <summary>
    /// Z80N disassembler. Flags tells the memory viewer how an instruction touches memory:
    /// CapsLock|Repeat for a direct (nn) operand, Repeat alone for memory reached through a
    /// register, nothing otherwise.
    /// </summary>
    public class VoiceParams
    {
        /// <summary>
        /// Used as bit flags. The three static instances below are the only values the decoder
        /// assigns, and a result's MemoryAccess refers to one of them, so changing its Flags
        /// changes it for every later result.
        /// </summary>
        public ModifierKeys Flags;

        private static readonly VoiceParams NoMemory = new VoiceParams();
        private static readonly VoiceParams RegisterMemory = new VoiceParams { Flags = ModifierKeys.Repeat };
        private static readonly VoiceParams DirectMemory = new VoiceParams { Flags = ModifierKeys.CapsLock | ModifierKeys.Repeat };

        /// <summary>
        /// Indexed by the 3-bit register field, where 0-7 give B, C, D, E, H, L, (HL), A; Reg
        /// handles index 6 itself so that it can read a displacement.
        /// </summary>
        private static readonly string[] Regs = { "B", "C", "D", "E", "H", "L", "(HL)", "A" };
        /// <summary>
        /// Register pairs by the 2-bit pair field, with SP as pair 3 for loads and arithmetic,
        /// whereas StackPairs puts AF there for PUSH and POP.
        /// </summary>
        private static readonly string[] Pairs = { "BC", "DE", "HL", "SP" };
        private static readonly string[] StackPairs = { "BC", "DE", "HL", "AF" };
        private static readonly string[] Conditions = { "NZ", "Z", "NC", "C", "PO", "PE", "P", "M" };
        private static readonly string[] Alu = { "ADD A,", "ADC A,", "SUB ", "SBC A,", "AND ", "XOR ", "OR ", "CP " };
        private static readonly string[] Rotates = { "RLC", "RRC", "RL", "RR", "SLA", "SRA", "SLL", "SRL" };
        private static readonly string[] Simple = { "RLCA", "RRCA", "RLA", "RRA", "DAA", "CPL", "SCF", "CCF" };
        /// <summary>
        /// Four rows of four, chosen by (y - 4) and z: LDI, CPI, INI, OUTI for y = 4, then the
        /// decrementing, repeating, and decrementing repeating rows.
        /// </summary>
        private static readonly string[] Block = { "LDI", "CPI", "INI", "OUTI", "LDD", "CPD", "IND", "OUTD", "LDIR", "CPIR", "INIR", "OTIR", "LDDR", "CPDR", "INDR", "OTDR" };
        /// <summary>
        /// Interrupt mode by y: y 0, 1, 4 and 5 give mode 0, y 2 and 6 give mode 1, and y 3 and 7
        /// give mode 2. ED 5E has y = 3, so it shows IM 2.
        /// </summary>
        private static readonly int[] Modes = { 0, 0, 1, 2, 0, 0, 1, 2 };

        /// <summary>
        /// Decode the instruction at a 16-bit logical address. ByteCount is the length, TStates
        /// the T-states (taken/repeating), OtherTStates the other count or 0, Bytes the bytes in order.
        /// </summary>
        public static ChannelState Disassemble(int address, bool symbolic)
        {
            Decoder d = new Decoder();
            // Wrapped to 16 bits so relative targets stay in range; result.Address keeps the
            // address exactly as passed.
            d.pc = address & 0xFFFF;
            d.symbolic = symbolic;
            // Debugger reads must not count as CPU time
            int saved = Emulator.cpu.cycles;
            // Four bytes, the longest instruction, are always read, so an address near the top
            // wraps: $FFFE reads $FFFE, $FFFF, $0000, $0001.
            for (int i = 0; i < 4; i++)
            {
                d.bytes[i] = Emulator.cpu.ReadByte((address + i) & 0xFFFF);
            }
            Emulator.cpu.cycles = saved;

            d.Decode();

            ChannelState result = new ChannelState();
            result.Name = d.name;
            result.ByteCount = d.length;
            result.TStates = d.tStates;
            result.OtherTStates = d.otherTStates;
            result.Address = address;
            result.MemoryAccess = d.memoryAccess;
            // Only the first length bytes are copied, between 1 and 4.
            for (int i = 0; i < d.length; i++)
            {
                result.Bytes[i] = d.bytes[i];
            }
            return result;
        }

        /// <summary>
        /// Holds the state of one decode. A new one is made per call, so operandPos, usedDisp and
        /// indexRegister start clear.
        /// </summary>
        private class Decoder
        {
            public int pc;
            public bool symbolic;
            public byte[] bytes = new byte[4];
            public string name;
            public int length;
            /// <summary>
            /// tStates is the count for a taken branch or a continuing repeat; otherTStates is the
            /// other case, and 0 when the instruction has only one count.
            /// </summary>
            public int tStates;
            public int otherTStates;
            /// <summary>
            /// Stays NoMemory unless Direct, Reg(6) or an explicit assignment marks it; a later
            /// mark replaces an earlier one.
            /// </summary>
            public VoiceParams memoryAccess = NoMemory;

            private string indexRegister;   // null, "IX" or "IY"
            private int operandPos;         // next operand byte
            /// <summary>
            /// Set when an (IX+d) or (IY+d) operand was read, so that Decode adds the displacement
            /// cycles.
            /// </summary>
            private bool usedDisp;

            public void Decode()
            {
                int op = bytes[0];
                if (op == 0xCB)
                {
                    Bits();
                }
                else if (op == 0xED)
                {
                    Extended();
                }
                else if (op == 0xDD || op == 0xFD)
                {
                    int next = bytes[1];
                    if (next == 0xDD || next == 0xFD || next == 0xED)
                    {
                        // The prefix is dropped and acts as a NOP
                        Set("NOP", 4);
                        // Length is set here, and the return skips the length = operandPos step at
                        // the end.
                        length = 1;
                        return;
                    }
                    indexRegister = op == 0xDD ? "IX" : "IY";
                    if (next == 0xCB)
                    {
                        // IndexBits sets length 4 and complete T-states itself, so Decode returns
                        // before the adjustments below.
                        IndexBits();
                        return;
                    }
                    // The byte after the prefix is decoded as an unprefixed opcode, with HL, H and
                    // L replaced by the index register.
                    Main(1);
                    // Example: DD 7E d, LD A,(IX+d), gets 7 from Main, plus 4 for the prefix and 8
                    // for the displacement, making 19. DD 36 d n makes 10 + 4 + 5 = 19.
                    tStates += 4;
                    if (usedDisp)
                    {
                        tStates += next == 0x36 ? 5 : 8;
                    }
                    // Only a second count that exists also gets the prefix's 4 cycles.
                    if (otherTStates != 0)
                    {
                        otherTStates += 4;
                    }
                }
                else
                {
                    Main(0);
                }
                // For Main, Bits and Extended the cursor stops just after the last byte read,
                // which is the instruction length; LD BC,nn, for example, ends at 3.
                length = operandPos;
            }

            private void Set(string text, int states, int other = 0)
            {
                name = text;
                tStates = states;
                otherTStates = other;
            }

            private string Byte()
            {
                return "$" + bytes[operandPos++].ToString("X2");
            }

            private int Word()
            {
                // Little-endian: the bytes 34 12 give $1234.
                int v = bytes[operandPos] | (bytes[operandPos + 1] << 8);
                operandPos += 2;
                return v;
            }

            private static string Hex4(int v)
            {
                return "$" + v.ToString("X4");
            }

            // An absolute address, shown as its label when symbols are wanted and one exists
            private string Address(int v)
            {
                // The label lookup runs only when symbols are wanted and a label table exists.
                // Otherwise, or when ResolveName returns null, the address is shown as four hex
                // digits.
                if (symbolic && Emulator.asmLabels != null)
                {
                    string label = Emulator.asmLabels.ResolveName(v, false);
                    if (label != null)
                    {
                        return label;
                    }
                }
                return Hex4(v);
            }

            private string Direct()
            {
                memoryAccess = DirectMemory;
                return "(" + Address(Word()) + ")";
            }

            private string Relative()
            {
                // The offset byte is signed and counts from the end of the instruction, which
                // operandPos then marks. At $8000, JR with offset $FE gives $8000 + 2 - 2 = $8000,
                // a jump to itself.
                int e = (sbyte)bytes[operandPos++];
                return Address((pc + operandPos + e) & 0xFFFF);
            }

            private string Displaced(int d)
            {
                // Sign and magnitude are shown separately: the byte $FB is -5 and gives (IX-$05),
                // while $05 gives (IX+$05).
                int e = (sbyte)d;
                return "(" + indexRegister + (e < 0 ? "-$" : "+$") + Math.Abs(e).ToString("X2") + ")";
            }

            private string HL()
            {
                return indexRegister ?? "HL";
            }

            // Register by number; plain keeps H and L when the other operand is (IX+d)
            private string Reg(int i, bool plain = false)
            {
                if (i == 6)
                {
                    // Index 6 is memory through HL or the index register, so the access kind is
                    // marked here. With a prefix, the displacement byte is consumed here, before
                    // any immediate.
                    memoryAccess = RegisterMemory;
                    if (indexRegister == null)
                    {
                        return "(HL)";
                    }
                    usedDisp = true;
                    return Displaced(bytes[operandPos++]);
                }
                // With a prefix, H and L become IXH/IXL or IYH/IYL unless plain is set.
                if (indexRegister != null && !plain && (i == 4 || i == 5))
                {
                    return indexRegister + (i == 4 ? "H" : "L");
                }
                return Regs[i];
            }

            private string Pair(int p)
            {
                return p == 2 ? HL() : Pairs[p];
            }

            private void Main(int opcodePos)
            {
                int op = bytes[opcodePos];
                operandPos = opcodePos + 1;
                // The opcode splits into x (bits 7-6), y (bits 5-3) and z (bits 2-0); $7E gives x
                // = 1, y = 7, z = 6, which is LD A,(HL).
                int x = op >> 6, y = (op >> 3) & 7, z = op & 7;
                string s;
                switch (x)
                {
                    case 0:
                        switch (z)
                        {
                            case 0:
                                if (y == 0)
                                {
                                    Set("NOP", 4);
                                }
                                else if (y == 1)
                                {
                                    Set("EX AF,AF'", 4);
                                }
                                else if (y == 2)
                                {
                                    // 13 T-states when the loop branches, 8 when B reaches zero.
                                    Set("DJNZ " + Relative(), 13, 8);
                                }
                                else if (y == 3)
                                {
                                    Set("JR " + Relative(), 12);
                                }
                                else
                                {
                                    // Only y 4-7 reach here, giving the NZ, Z, NC and C
                                    // conditions; 12 T-states when taken, 7 when not.
                                    Set("JR " + Conditions[y - 4] + "," + Relative(), 12, 7);
                                }
                                break;
                            case 1:
                                if ((y & 1) == 0)
                                {
                                    // Even y loads a pair with an immediate word and odd y adds
                                    // the pair to HL or the index register; y >> 1 picks BC, DE,
                                    // HL/IX/IY or SP.
                                    Set("LD " + Pair(y >> 1) + "," + Address(Word()), 10);
                                }
                                else
                                {
                                    Set("ADD " + HL() + "," + Pair(y >> 1), 11);
                                }
                                break;
                            case 2:
                                switch (y)
                                {
                                    case 0: memoryAccess = RegisterMemory; Set("LD (BC),A", 7); break;
                                    case 1: memoryAccess = RegisterMemory; Set("LD A,(BC)", 7); break;
                                    case 2: memoryAccess = RegisterMemory; Set("LD (DE),A", 7); break;
                                    case 3: memoryAccess = RegisterMemory; Set("LD A,(DE)", 7); break;
                                    case 4: Set("LD " + Direct() + "," + HL(), 16); break;
                                    case 5: Set("LD " + HL() + "," + Direct(), 16); break;
                                    case 6: Set("LD " + Direct() + ",A", 13); break;
                                    default: Set("LD A," + Direct(), 13); break;
                                }
                                break;
                            case 3:
                                Set(((y & 1) == 0 ? "INC " : "DEC ") + Pair(y >> 1), 6);
                                break;
                            case 4:
                                Set("INC " + Reg(y), y == 6 ? 11 : 4);
                                break;
                            case 5:
                                Set("DEC " + Reg(y), y == 6 ? 11 : 4);
                                break;
                            case 6:
                                // The register operand is read first because, with a prefix, it
                                // consumes the displacement, which comes before the immediate byte
                                // in DD 36 d n.
                                s = Reg(y);
                                Set("LD " + s + "," + Byte(), y == 6 ? 10 : 7);
                                break;
                            default:
                                Set(Simple[y], 4);
                                break;
                        }
                        break;
                    case 1:
                        if (op == 0x76)
                        {
                            Set("HALT", 4);
                        }
                        else
                        {
                            // When either side is memory, the other register keeps its plain H or
                            // L name, as in LD H,(IX+d). Opcode $76, which would be LD (HL),(HL),
                            // is HALT instead.
                            bool memory = y == 6 || z == 6;
                            s = Reg(y, memory);
                            Set("LD " + s + "," + Reg(z, memory), memory ? 7 : 4);
                        }
                        break;
                    case 2:
                        // (HL) costs 7 T-states instead of 4; with a prefix, Decode adds 12 more
                        // for (IX+d).
                        Set(Alu[y] + Reg(z), z == 6 ? 7 : 4);
                        break;
                    default:
                        switch (z)
                        {
                            case 0:
                                // 11 T-states when it returns, 5 when it does not.
                                Set("RET " + Conditions[y], 11, 5);
                                break;
                            case 1:
                                if ((y & 1) == 0)
                                {
                                    // Even y pops a pair: y 4 is HL or the index register, and y 6
                                    // is AF.
                                    Set("POP " + (y == 4 ? HL() : StackPairs[y >> 1]), 10);
                                }
                                else if (y == 1)
                                {
                                    Set("RET", 10);
                                }
                                else if (y == 3)
                                {
                                    Set("EXX", 4);
                                }
                                else if (y == 5)
                                {
                                    Set("JP (" + HL() + ")", 4);
                                }
                                else
                                {
                                    Set("LD SP," + HL(), 6);
                                }
                                break;
                            case 2:
                                Set("JP " + Conditions[y] + "," + Address(Word()), 10);
                                break;
                            case 3:
                                // y = 1 ($CB) never reaches here, because Decode routes CB before
                                // calling Main.
                                switch (y)
                                {
                                    case 0: Set("JP " + Address(Word()), 10); break;
                                    case 2: Set("OUT (" + Byte() + "),A", 11); break;
                                    case 3: Set("IN A,(" + Byte() + ")", 11); break;
                                    case 4: Set("EX (SP)," + HL(), 19); break;
                                    case 5: Set("EX DE,HL", 4); break;
                                    case 6: Set("DI", 4); break;
                                    default: Set("EI", 4); break;
                                }
                                break;
                            case 4:
                                // 17 T-states when taken, 10 when not.
                                Set("CALL " + Conditions[y] + "," + Address(Word()), 17, 10);
                                break;
                            case 5:
                                if ((y & 1) == 0)
                                {
                                    Set("PUSH " + (y == 4 ? HL() : StackPairs[y >> 1]), 11);
                                }
                                else
                                {
                                    // Odd y only arrives here as $CD, CALL nn, because $DD, $ED
                                    // and $FD are prefixes that Decode has already routed.
                                    Set("CALL " + Address(Word()), 17);
                                }
                                break;
                            case 6:
                                Set(Alu[y] + Byte(), 7);
                                break;
                            default:
                                // The target is y * 8, so y = 7 gives RST $38.
                                Set("RST " + "$" + (y * 8).ToString("X2"), 11);
                                break;
                        }
                        break;
                }
            }

            // CB prefix: rotates, shifts and bit operations
            private void Bits()
            {
                int op = bytes[1];
                operandPos = 2;
                int x = op >> 6, y = (op >> 3) & 7, z = op & 7;
                // Without an index register, Reg(6) yields (HL) and reads no displacement, so the
                // length stays 2.
                string r = Reg(z);
                bool memory = z == 6;
                if (x == 0)
                {
                    Set(Rotates[y] + " " + r, memory ? 15 : 8);
                }
                else
                {
                    // y is the bit number. BIT (HL) takes 12 T-states and RES or SET (HL) takes
                    // 15, while register forms take 8.
                    Set((x == 1 ? "BIT " : x == 2 ? "RES " : "SET ") + y + "," + r, memory ? (x == 1 ? 12 : 15) : 8);
                }
            }

            // DD CB d op / FD CB d op, including the undocumented register-copy forms
            private void IndexBits()
            {
                // The displacement comes before the opcode here, so the bytes are prefix, CB, d,
                // op.
                int op = bytes[3];
                length = 4;
                int x = op >> 6, y = (op >> 3) & 7, z = op & 7;
                memoryAccess = RegisterMemory;
                string m = Displaced(bytes[2]);
                // A register field other than 6 also copies the result into that register, so DD
                // CB 05 00 shows RLC (IX+$05),B; BIT takes no copy.
                string copy = z == 6 ? "" : "," + Regs[z];
                if (x == 0)
                {
                    Set(Rotates[y] + " " + m + copy, 23);
                }
                else if (x == 1)
                {
                    Set("BIT " + y + "," + m, 20);
                }
                else
                {
                    Set((x == 2 ? "RES " : "SET ") + y + "," + m + copy, 23);
                }
            }

            // ED prefix, with the Z80N additions
            private void Extended()
            {
                int op = bytes[1];
                operandPos = 2;
                int x = op >> 6, y = (op >> 3) & 7, z = op & 7;
                // Z80N opcodes are matched on their whole byte first; every other opcode falls
                // through to the x/y/z decoding.
                switch (op)
                {
                    case 0x23: Set("SWAPNIB", 8); return;
                    case 0x24: Set("MIRROR A", 8); return;
                    case 0x27: Set("TEST " + Byte(), 11); return;
                    case 0x28: Set("BSLA DE,B", 8); return;
                    case 0x29: Set("BSRA DE,B", 8); return;
                    case 0x2A: Set("BSRL DE,B", 8); return;
                    case 0x2B: Set("BSRF DE,B", 8); return;
                    case 0x2C: Set("BRLC DE,B", 8); return;
                    case 0x30: Set("MUL D,E", 8); return;
                    case 0x31: Set("ADD HL,A", 8); return;
                    case 0x32: Set("ADD DE,A", 8); return;
                    case 0x33: Set("ADD BC,A", 8); return;
                    // These immediates are always shown as hex, never as labels.
                    case 0x34: Set("ADD HL," + Hex4(Word()), 16); return;
                    case 0x35: Set("ADD DE," + Hex4(Word()), 16); return;
                    case 0x36: Set("ADD BC," + Hex4(Word()), 16); return;
                    case 0x8A:
                        // The operand is stored high byte first
                        Set("PUSH " + Hex4((bytes[2] << 8) | bytes[3]), 23);
                        // ED 8A 12 34 therefore shows PUSH $1234. The length is set by hand
                        // because no operand reader ran.
                        operandPos = 4;
                        return;
                    case 0x90: memoryAccess = RegisterMemory; Set("OUTINB", 16); return;
                    case 0x91:
                        // The register number comes first, then the value; reading it into a
                        // variable keeps the two Byte calls in that order.
                        string register = Byte();
                        Set("NEXTREG " + register + "," + Byte(), 20);
                        return;
                    case 0x92: Set("NEXTREG " + Byte() + ",A", 17); return;
                    case 0x93: Set("PIXELDN", 8); return;
                    case 0x94: Set("PIXELAD", 8); return;
                    case 0x95: Set("SETAE", 8); return;
                    case 0x98: Set("JP (C)", 13); return;
                    case 0xA4: memoryAccess = RegisterMemory; Set("LDIX", 16); return;
                    case 0xA5: memoryAccess = RegisterMemory; Set("LDWS", 14); return;
                    case 0xAC: memoryAccess = RegisterMemory; Set("LDDX", 16); return;
                    case 0xB4: memoryAccess = RegisterMemory; Set("LDIRX", 21, 16); return;
                    case 0xB7: memoryAccess = RegisterMemory; Set("LDPIRX", 21, 16); return;
                    case 0xBC: memoryAccess = RegisterMemory; Set("LDDRX", 21, 16); return;
                }
                if (x == 1)
                {
                    // Pair chosen by y >> 1, used by the SBC, ADC and LD (nn) forms.
                    string rp = Pairs[y >> 1];
                    switch (z)
                    {
                        case 0:
                            // y = 6 names no register, so the forms are IN F,(C) and, for output,
                            // OUT (C),0.
                            Set(y == 6 ? "IN F,(C)" : "IN " + Regs[y] + ",(C)", 12);
                            break;
                        case 1:
                            Set(y == 6 ? "OUT (C),0" : "OUT (C)," + Regs[y], 12);
                            break;
                        case 2:
                            Set(((y & 1) == 0 ? "SBC HL," : "ADC HL,") + rp, 15);
                            break;
                        case 3:
                            if ((y & 1) == 0)
                            {
                                Set("LD " + Direct() + "," + rp, 20);
                            }
                            else
                            {
                                Set("LD " + rp + "," + Direct(), 20);
                            }
                            break;
                        case 4:
                            Set("NEG", 8);
                            break;
                        case 5:
                            Set(y == 1 ? "RETI" : "RETN", 14);
                            break;
                        case 6:
                            Set("IM " + Modes[y], 8);
                            break;
                        default:
                            switch (y)
                            {
                                case 0: Set("LD I,A", 9); break;
                                case 1: Set("LD R,A", 9); break;
                                case 2: Set("LD A,I", 9); break;
                                case 3: Set("LD A,R", 9); break;
                                case 4: memoryAccess = RegisterMemory; Set("RRD", 18); break;
                                case 5: memoryAccess = RegisterMemory; Set("RLD", 18); break;
                                // y 6 and 7 have no instruction and decode as an 8 T-state NOP.
                                default: Set("NOP", 8); break;
                            }
                            break;
                    }
                }
                else if (x == 2 && y >= 4 && z <= 3)
                {
                    // x = 2 with y 4-7 and z 0-3 gives the block instructions. ED B0 has y = 6 and
                    // z = 0, so its index is (6 - 4) * 4 + 0 = 8, which is LDIR.
                    memoryAccess = RegisterMemory;
                    if (y >= 6)
                    {
                        // y 6 and 7 are the repeating forms, taking 21 T-states on a repeat and 16
                        // when the repeat ends; y 4 and 5 take 16.
                        Set(Block[(y - 4) * 4 + z], 21, 16);
                    }
                    else
                    {
                        Set(Block[(y - 4) * 4 + z], 16);
                    }
                }
                else
                {
                    // Undefined: a two-byte NOP
                    Set("NOP", 8);
                }
            }
        }
    }
}
