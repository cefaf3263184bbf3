/*
 * Executes one Z80 instruction per call, including many undocumented behaviours and a set of Z80N
 * extension opcodes, and accepts maskable interrupts and NMIs. ExecuteInstruction fetches an
 * opcode and ExecMain decodes it, handing the CB, ED and DD/FD prefixes to ExecCB, ExecED and
 * ExecIndexed. Each path updates registers, sets flags from precomputed tables and adds T-states
 * to cycles. Calls, RSTs and accepted interrupts push the return address onto the emulated stack
 * and also add a CallFrame to callStack; returns pop both. wz models the internal WZ register,
 * whose high byte shows up in flag bits 5 and 3 after BIT n,(HL). intBlocked is cleared as each
 * instruction starts and set by EI or a doubled prefix, so RaiseInterrupt refuses an interrupt
 * until the next instruction has begun.
 */
using System;
using System.Collections.Generic;
namespace App.Core
{
    public unsafe partial class Z80
    {
        /// <summary>
        /// Each 8-bit register is an int expected to hold 0..255; register pairs are built on
        /// demand by the GetXX/SetXX helpers, and the setters mask on write.
        /// </summary>
        public int A, F, B, C, D, E, H, L;
        /// <summary>
        /// The alternate set is stored as packed 16-bit pairs (high byte &lt;&lt; 8 | low byte), so
        /// Exx and ExAFAF can swap it wholesale with one Get and one Set per pair.
        /// </summary>
        public int AFShadow, BCShadow, DEShadow, HLShadow;
        /// <summary>
        /// IXValue and IYValue hold the full 16 bits; the DD/FD paths split them into high and low
        /// halves when needed. Increments of RegR change only its low 7 bits and keep bit 7.
        /// </summary>
        public int IXValue, IYValue, SP, PC, RegI, RegR, InterruptMode;
        /// <summary>
        /// Each is set to 1 when that kind of interrupt is accepted. RETN clears NmiState; RETI and
        /// EI clear IrqState.
        /// </summary>
        public int NmiState, IrqState;
        /// <summary>
        /// While halted is true, PC points back at the HALT opcode itself.
        /// </summary>
        public bool iff1, iff2, halted;
        /// <summary>
        /// Holds one frame per call or accepted interrupt that has not yet returned, newest last.
        /// Its length is capped at MaxCallFrames by discarding the oldest frame.
        /// </summary>
        public List<CallFrame> callStack = new List<CallFrame>();

        /// <summary>
        /// Bit masks within F: carry, subtract, parity/overflow, undocumented bit 3, half-carry,
        /// undocumented bit 5, zero and sign.
        /// </summary>
        const int FC = 0x01, FN = 0x02, FPV = 0x04, F3 = 0x08, FH = 0x10, F5 = 0x20, FZ = 0x40, FS = 0x80;
        /// <summary>
        /// Limits both the live callStack and the pool of recycled frames.
        /// </summary>
        const int MaxCallFrames = 1024;

        // No maskable interrupt is taken before the next instruction (after EI or a lone prefix)
        bool intBlocked;
        /// <summary>
        /// Internal WZ register. It changes no visible register; BIT n,(HL) copies its high byte
        /// into F5/F3, and the block compares step it.
        /// </summary>
        int wz;
        /// <summary>
        /// CallFrame objects released by returns, reused by PushFrame so that a call does not
        /// always allocate.
        /// </summary>
        readonly Stack<CallFrame> framePool = new Stack<CallFrame>();

        /// <summary>
        /// For each byte i, tabSZ53 holds S, F5 and F3 copied from i plus Z when i is 0. tabSZ53P
        /// also sets P/V when i has even parity.
        /// </summary>
        static readonly byte[] tabSZ53 = BuildFlagTable(false);
        static readonly byte[] tabSZ53P = BuildFlagTable(true);
        /// <summary>
        /// Maps every byte to its bit-reversed form.
        /// </summary>
        static readonly byte[] tabMirror = BuildMirrorTable();
        /// <summary>
        /// Maps the two low bits of the IM opcode's y field to a mode, so the mirrors ED4E, ED66
        /// and ED6E select mode 0 like ED46.
        /// </summary>
        static readonly int[] tabIM = { 0, 0, 1, 2 };

        static byte[] BuildFlagTable(bool parity)
        {
            byte[] t = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                // S, F5 and F3 are bits 7, 5 and 3 of the value itself, so a single mask copies
                // all three.
                int f = (i & (FS | F5 | F3)) | (i == 0 ? FZ : 0);
                if (parity)
                {
                    // Folding the halves together with XOR leaves the parity of all 8 bits in bit
                    // 0. Example: i=0x03 gives 0x03, then 0x03, then 0x02; bit 0 is 0, so the
                    // parity is even and P/V is set.
                    int p = i ^ (i >> 4);
                    p ^= p >> 2;
                    p ^= p >> 1;
                    if ((p & 1) == 0)
                    {
                        f |= FPV;
                    }
                }
                t[i] = (byte)f;
            }
            return t;
        }

        static byte[] BuildMirrorTable()
        {
            byte[] t = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                // Bit b of i moves to bit 7-b. Example: 0x01 becomes 0x80 and 0x06 becomes 0x60.
                int m = 0;
                for (int b = 0; b < 8; b++)
                {
                    if ((i & (1 << b)) != 0)
                    {
                        m |= 0x80 >> b;
                    }
                }
                t[i] = (byte)m;
            }
            return t;
        }

        /// <summary>
        /// The pair getters assume both halves are already in 0..255; the setters drop any bits
        /// above 16.
        /// </summary>
        public int GetAF() { return (A << 8) | F; }
        public int GetBC() { return (B << 8) | C; }
        public int GetDE() { return (D << 8) | E; }
        public int GetHL() { return (H << 8) | L; }
        public int GetFlags() { return F; }
        public void SetAF(int v) { A = (v >> 8) & 0xFF; F = v & 0xFF; }
        public void SetBC(int v) { B = (v >> 8) & 0xFF; C = v & 0xFF; }
        public void SetDE(int v) { D = (v >> 8) & 0xFF; E = v & 0xFF; }
        public void SetHL(int v) { H = (v >> 8) & 0xFF; L = v & 0xFF; }
        public bool IFF1() { return iff1; }
        public bool IFF2() { return iff2; }

        /// <summary>
        /// Swaps BC, DE and HL with their shadows; AF is exchanged separately by ExAFAF.
        /// </summary>
        public void Exx()
        {
            int t = GetBC(); SetBC(BCShadow); BCShadow = t;
            t = GetDE(); SetDE(DEShadow); DEShadow = t;
            t = GetHL(); SetHL(HLShadow); HLShadow = t;
        }

        public void ExAFAF()
        {
            int t = GetAF();
            SetAF(AFShadow);
            AFShadow = t;
        }

        void IncR()
        {
            // Counts only in the low 7 bits. Example: RegR=0xFF becomes 0x80, not 0x00.
            RegR = (RegR & 0x80) | ((RegR + 1) & 0x7F);
        }

        /// <summary>
        /// Used for opcode and prefix bytes, so R counts each opcode fetch. FetchN, used for
        /// operands, leaves R alone.
        /// </summary>
        int FetchOp()
        {
            int v = Fetch(PC);
            PC = (PC + 1) & 0xFFFF;
            RegR = (RegR & 0x80) | ((RegR + 1) & 0x7F);
            return v;
        }

        int FetchN()
        {
            int v = Fetch(PC);
            PC = (PC + 1) & 0xFFFF;
            return v;
        }

        /// <summary>
        /// Little-endian: the low byte comes first in the instruction stream.
        /// </summary>
        int FetchNN()
        {
            int lo = FetchN();
            return lo | (FetchN() << 8);
        }

        /// <summary>
        /// Both byte addresses wrap at 16 bits, so a word at 0xFFFF takes its high byte from
        /// 0x0000.
        /// </summary>
        int MemRead16(int a)
        {
            int lo = ReadByte(a & 0xFFFF);
            return lo | (ReadByte((a + 1) & 0xFFFF) << 8);
        }

        void MemWrite16(int a, int v)
        {
            WriteByte(a & 0xFFFF, (byte)v);
            WriteByte((a + 1) & 0xFFFF, (byte)(v >> 8));
        }

        /// <summary>
        /// The high byte goes to SP-1 and the low byte to SP-2, leaving the word little-endian in
        /// memory for PopW and MemRead16.
        /// </summary>
        void PushW(int v)
        {
            SP = (SP - 1) & 0xFFFF;
            WriteByte(SP, (byte)(v >> 8));
            SP = (SP - 1) & 0xFFFF;
            WriteByte(SP, (byte)v);
        }

        int PopW()
        {
            int lo = ReadByte(SP);
            SP = (SP + 1) & 0xFFFF;
            int hi = ReadByte(SP);
            SP = (SP + 1) & 0xFFFF;
            return lo | (hi << 8);
        }

        /// <summary>
        /// Records the return address with SP as it is after the push. At the cap, the oldest frame
        /// at index 0 is removed and refilled; otherwise a pooled frame is reused, and only if none
        /// is pooled is a new one created. Cpu is set on every path.
        /// </summary>
        void PushFrame(int returnAddress)
        {
            CallFrame frame;
            if (callStack.Count >= MaxCallFrames)
            {
                frame = callStack[0];
                callStack.RemoveAt(0);
                frame.ReturnAddress = returnAddress;
                frame.StackPointer = SP;
            }
            else if (framePool.Count > 0)
            {
                frame = framePool.Pop();
                frame.ReturnAddress = returnAddress;
                frame.StackPointer = SP;
            }
            else
            {
                frame = new CallFrame(this, returnAddress, SP);
            }
            frame.Cpu = this;
            callStack.Add(frame);
        }

        void DropFrames(int spBefore)
        {
            // spBefore is the SP that held the popped return address. Frames are removed from the
            // top while their saved SP is at or below it, which also discards frames whose stack
            // space was released without a RET. Example: a CALL at SP=0xFFF0 saves 0xFFEE, and a
            // RET at SP=0xFFEE drops it. Removal stops at the first frame with a higher SP.
            int n = callStack.Count;
            while (n > 0 && callStack[n - 1].StackPointer <= spBefore)
            {
                n--;
                // Keeps the pool from growing past the cap; frames beyond it are simply released.
                if (framePool.Count < MaxCallFrames)
                {
                    framePool.Push(callStack[n]);
                }
                callStack.RemoveAt(n);
            }
        }

        /// <summary>
        /// PC already points past the operand bytes, so the same value is both pushed and stored in
        /// the frame. wz takes the target address.
        /// </summary>
        void DoCall(int address)
        {
            PushW(PC);
            PushFrame(PC);
            PC = address;
            wz = address;
        }

        void DoRet()
        {
            // SP is captured before PopW so that DropFrames compares against the slot the return
            // address came from.
            int sp = SP;
            PC = PopW();
            wz = PC;
            DropFrames(sp);
        }

        /// <summary>
        /// Returns the T-states the acceptance took, or 0 when interrupts are disabled or the
        /// previous instruction blocked them. cycles is not changed here. Mode 2 reads the handler
        /// address from the table word at (I &lt;&lt; 8) | 0xFF; every other mode jumps to 0x38.
        /// </summary>
        public int RaiseInterrupt(InterruptSource source)
        {
            if (!iff1 || intBlocked)
            {
                return 0;
            }
            // Leaving HALT first makes the pushed return address point past the HALT opcode.
            LeaveHalt();
            iff1 = false;
            iff2 = false;
            IrqState = 1;
            // Acceptance counts as an opcode fetch for R.
            IncR();
            PushW(PC);
            PushFrame(PC);
            if (InterruptMode == 2)
            {
                // Example: I=0x80 reads the low byte from 0x80FF and the high byte from 0x8100.
                PC = MemRead16((RegI << 8) | 0xFF);
                wz = PC;
                return 19;
            }
            PC = 0x38;
            wz = PC;
            return 13;
        }

        /// <summary>
        /// Not maskable: iff1 and intBlocked are ignored. Copying iff1 into iff2 lets RETN restore
        /// the earlier enable state. Unlike RaiseInterrupt, this adds its 11 T-states to cycles
        /// directly.
        /// </summary>
        public void TriggerNmi()
        {
            LeaveHalt();
            iff2 = iff1;
            iff1 = false;
            NmiState = 1;
            IncR();
            PushW(PC);
            PushFrame(PC);
            PC = 0x66;
            wz = PC;
            cycles += 11;
        }

        // HALT keeps PC on itself; an interrupt returns past it.
        void LeaveHalt()
        {
            if (halted)
            {
                halted = false;
                // Steps PC past the HALT opcode that ExecMain had rewound to.
                PC = (PC + 1) & 0xFFFF;
            }
        }

        public void ExecuteInstruction()
        {
            // Cleared before anything runs, so an EI or prefix block covers only the boundary
            // right after the instruction that set it.
            intBlocked = false;
            // A halted CPU behaves like repeated NOPs: 4 T-states and one R increment per call,
            // with PC left unchanged.
            if (halted)
            {
                cycles += 4;
                IncR();
                return;
            }
            ExecMain(FetchOp());
        }

        int GetReg8(int r)
        {
            // r is the 3-bit register field of an opcode: 0..5 select B, C, D, E, H, L, 6 selects
            // the byte at (HL), and 7 (the default) selects A.
            switch (r)
            {
                case 0: return B;
                case 1: return C;
                case 2: return D;
                case 3: return E;
                case 4: return H;
                case 5: return L;
                case 6: return ReadByte(GetHL());
                default: return A;
            }
        }

        void SetReg8(int r, int v)
        {
            // Same field layout as GetReg8; r=6 writes to memory at HL, and callers must pass
            // values already in 0..255.
            switch (r)
            {
                case 0: B = v; break;
                case 1: C = v; break;
                case 2: D = v; break;
                case 3: E = v; break;
                case 4: H = v; break;
                case 5: L = v; break;
                case 6: WriteByte(GetHL(), (byte)v); break;
                default: A = v; break;
            }
        }

        // rr index: 0 BC, 1 DE, 2 HL, 3 SP
        int GetRR(int r)
        {
            // The default case also catches index values above 3.
            switch (r)
            {
                case 0: return GetBC();
                case 1: return GetDE();
                case 2: return GetHL();
                default: return SP;
            }
        }

        void SetRR(int r, int v)
        {
            switch (r)
            {
                case 0: SetBC(v); break;
                case 1: SetDE(v); break;
                case 2: SetHL(v); break;
                default: SP = v & 0xFFFF; break;
            }
        }

        bool Cond(int cc)
        {
            // cc is the 3-bit condition field: NZ, Z, NC, C, PO, PE, P, M for 0..7.
            switch (cc)
            {
                case 0: return (F & FZ) == 0;
                case 1: return (F & FZ) != 0;
                case 2: return (F & FC) == 0;
                case 3: return (F & FC) != 0;
                case 4: return (F & FPV) == 0;
                case 5: return (F & FPV) != 0;
                case 6: return (F & FS) == 0;
                default: return (F & FS) != 0;
            }
        }

        // 0 ADD, 1 ADC, 2 SUB, 3 SBC, 4 AND, 5 XOR, 6 OR, 7 CP
        void Alu(int op, int v)
        {
            int r;
            switch (op)
            {
                case 0:
                case 1:
                    // ADC adds the carry bit as 1 or 0. Overflow moves bit 7 of (A^r)&(v^r) down
                    // to bit 2 (P/V). Example: A=0x7F, v=0x01 gives r=0x80, so V and H are set and
                    // C is clear.
                    r = A + v + (op == 1 ? F & FC : 0);
                    F = tabSZ53[r & 0xFF] | ((r >> 8) & FC) | ((A ^ v ^ r) & FH) | (((A ^ r) & (v ^ r) & 0x80) >> 5);
                    A = r & 0xFF;
                    break;
                case 2:
                case 3:
                    // A borrow makes r negative, and the arithmetic shift r >> 8 then has bit 0
                    // set, which becomes the carry. Example: A=0x00, v=0x01 gives r=-1, so A=0xFF
                    // and C is set.
                    r = A - v - (op == 3 ? F & FC : 0);
                    F = tabSZ53[r & 0xFF] | ((r >> 8) & FC) | FN | ((A ^ v ^ r) & FH) | (((A ^ v) & (A ^ r) & 0x80) >> 5);
                    A = r & 0xFF;
                    break;
                case 4:
                    A &= v;
                    // AND always sets H; XOR and OR take every flag from the parity table, which
                    // leaves H, N and C clear.
                    F = tabSZ53P[A] | FH;
                    break;
                case 5:
                    A ^= v;
                    F = tabSZ53P[A];
                    break;
                case 6:
                    A |= v;
                    F = tabSZ53P[A];
                    break;
                default:
                    // CP leaves A unchanged and takes F5/F3 from the operand rather than the
                    // result; the other flags match SUB.
                    r = A - v;
                    F = (tabSZ53[r & 0xFF] & (FS | FZ)) | (v & (F5 | F3)) | ((r >> 8) & FC) | FN | ((A ^ v ^ r) & FH) | (((A ^ v) & (A ^ r) & 0x80) >> 5);
                    break;
            }
        }

        int Inc8(int v)
        {
            // Carry is kept. Overflow is set only when 0x7F becomes 0x80, and H when the low
            // nibble wraps to 0.
            int r = (v + 1) & 0xFF;
            F = (F & FC) | tabSZ53[r] | (r == 0x80 ? FPV : 0) | ((r & 0x0F) == 0 ? FH : 0);
            return r;
        }

        int Dec8(int v)
        {
            // Carry is kept. Overflow is set only when 0x80 becomes 0x7F, and H when the low
            // nibble borrows, leaving it at 0xF.
            int r = (v - 1) & 0xFF;
            F = (F & FC) | FN | tabSZ53[r] | (r == 0x7F ? FPV : 0) | ((r & 0x0F) == 0x0F ? FH : 0);
            return r;
        }

        int Add16(int a, int b)
        {
            // Only H, C, F5 and F3 change; F5/F3 come from the high byte of the result. H is the
            // carry into bit 12. Example: 0x0FFF + 0x0001 gives (a^b^r) = 0x1FFE, whose bit 12
            // sets H. wz becomes the first operand plus one.
            int r = a + b;
            F = (F & (FS | FZ | FPV)) | ((r >> 8) & (F5 | F3)) | (((a ^ b ^ r) >> 8) & FH) | ((r >> 16) & FC);
            wz = (a + 1) & 0xFFFF;
            return r & 0xFFFF;
        }

        void Adc16(int v)
        {
            int hl = GetHL();
            // Unlike Add16, this sets S, Z and V from the full 16-bit result. Overflow bit 15 is
            // shifted down to bit 2.
            int r = hl + v + (F & FC);
            F = ((r >> 8) & (FS | F5 | F3)) | ((r & 0xFFFF) == 0 ? FZ : 0) | (((hl ^ v ^ r) >> 8) & FH) | (((hl ^ r) & (v ^ r) & 0x8000) >> 13) | ((r >> 16) & FC);
            wz = (hl + 1) & 0xFFFF;
            SetHL(r);
        }

        void Sbc16(int v)
        {
            int hl = GetHL();
            // Borrow works as in the 8-bit SUB: a negative r puts 1 into bit 16 of r >> 16 after
            // the arithmetic shift, so the carry is set.
            int r = hl - v - (F & FC);
            F = ((r >> 8) & (FS | F5 | F3)) | ((r & 0xFFFF) == 0 ? FZ : 0) | (((hl ^ v ^ r) >> 8) & FH) | (((hl ^ v) & (hl ^ r) & 0x8000) >> 13) | ((r >> 16) & FC) | FN;
            wz = (hl + 1) & 0xFFFF;
            SetHL(r);
        }

        // CB rotates/shifts: RLC RRC RL RR SLA SRA SLL SRL
        int Shift(int kind, int v)
        {
            // c is the bit shifted out and becomes the carry. Kind 6 shifts a 1 into bit 0, and
            // kind 5 keeps bit 7. Example: RL with carry set and v=0x80 gives r=0x01 and c=1. H
            // and N are always cleared.
            int r, c;
            switch (kind)
            {
                case 0: c = v >> 7; r = ((v << 1) | c) & 0xFF; break;
                case 1: c = v & 1; r = (v >> 1) | (c << 7); break;
                case 2: c = v >> 7; r = ((v << 1) | (F & FC)) & 0xFF; break;
                case 3: c = v & 1; r = (v >> 1) | ((F & FC) << 7); break;
                case 4: c = v >> 7; r = (v << 1) & 0xFF; break;
                case 5: c = v & 1; r = (v >> 1) | (v & 0x80); break;
                case 6: c = v >> 7; r = ((v << 1) | 1) & 0xFF; break;
                default: c = v & 1; r = v >> 1; break;
            }
            F = tabSZ53P[r] | c;
            return r;
        }

        void Bit(int n, int v, int xy)
        {
            // xy supplies F5/F3: the register value for register forms, wz's high byte for (HL),
            // and the address's high byte for indexed forms. P/V mirrors Z, and S is set only when
            // testing bit 7 finds it set.
            int m = v & (1 << n);
            F = (F & FC) | FH | (xy & (F5 | F3)) | (m == 0 ? FZ | FPV : 0) | (m & FS);
        }

        void Daa()
        {
            // The correction is 0x06 when H is set or the low nibble exceeds 9, plus 0x60 when
            // carry is set or A exceeds 0x99; the second case also forces carry. N decides whether
            // it is added or subtracted. Example: A=0x0F after an add with H clear gives
            // corr=0x06, so A=0x15 and H is set.
            int a = A, lo = A & 0x0F, corr = 0, c = F & FC, h;
            if ((F & FH) != 0 || lo > 9)
            {
                corr = 0x06;
            }
            if (c != 0 || a > 0x99)
            {
                corr |= 0x60;
                c = FC;
            }
            if ((F & FN) != 0)
            {
                h = ((F & FH) != 0 && lo < 6) ? FH : 0;
                a = (a - corr) & 0xFF;
            }
            else
            {
                h = lo > 9 ? FH : 0;
                a = (a + corr) & 0xFF;
            }
            F = tabSZ53P[a] | (F & FN) | h | c;
            A = a;
        }

        void ExecMain(int op)
        {
            int t, v;
            // Opcodes 0x40..0x7F are LD r,r' and 0x80..0xBF are ALU A,r, both decoded from bit
            // fields; opcode 0x76, which would be LD (HL),(HL), is HALT.
            if (op >= 0x40 && op < 0xC0)
            {
                int src = op & 7;
                if (op < 0x80)
                {
                    int dst = (op >> 3) & 7;
                    if (op == 0x76)
                    {
                        halted = true;
                        // PC is rewound to the HALT byte so a halted CPU stays on it until
                        // LeaveHalt steps past it.
                        PC = (PC - 1) & 0xFFFF;
                        cycles += 4;
                    }
                    else if (src == 6)
                    {
                        SetReg8(dst, ReadByte(GetHL()));
                        cycles += 7;
                    }
                    else if (dst == 6)
                    {
                        WriteByte(GetHL(), (byte)GetReg8(src));
                        cycles += 7;
                    }
                    else
                    {
                        SetReg8(dst, GetReg8(src));
                        cycles += 4;
                    }
                }
                else if (src == 6)
                {
                    Alu((op >> 3) & 7, ReadByte(GetHL()));
                    cycles += 7;
                }
                else
                {
                    Alu((op >> 3) & 7, GetReg8(src));
                    cycles += 4;
                }
                return;
            }
            switch (op)
            {
                case 0x00: cycles += 4; break;
                // The low byte of the operand comes first, so C is loaded before B.
                case 0x01: C = FetchN(); B = FetchN(); cycles += 10; break;
                case 0x11: E = FetchN(); D = FetchN(); cycles += 10; break;
                case 0x21: L = FetchN(); H = FetchN(); cycles += 10; break;
                case 0x31: SP = FetchNN(); cycles += 10; break;
                case 0x02:
                    t = GetBC();
                    WriteByte(t, (byte)A);
                    // For stores of A, wz's low byte is the address plus one (within 8 bits) and
                    // its high byte is A.
                    wz = ((t + 1) & 0xFF) | (A << 8);
                    cycles += 7;
                    break;
                case 0x12:
                    t = GetDE();
                    WriteByte(t, (byte)A);
                    wz = ((t + 1) & 0xFF) | (A << 8);
                    cycles += 7;
                    break;
                case 0x0A:
                    t = GetBC();
                    A = ReadByte(t);
                    wz = (t + 1) & 0xFFFF;
                    cycles += 7;
                    break;
                case 0x1A:
                    t = GetDE();
                    A = ReadByte(t);
                    wz = (t + 1) & 0xFFFF;
                    cycles += 7;
                    break;
                // The pair setters mask to 16 bits, so 0xFFFF + 1 wraps to 0; 16-bit INC and DEC
                // leave the flags untouched.
                case 0x03: SetBC(GetBC() + 1); cycles += 6; break;
                case 0x13: SetDE(GetDE() + 1); cycles += 6; break;
                case 0x23: SetHL(GetHL() + 1); cycles += 6; break;
                case 0x33: SP = (SP + 1) & 0xFFFF; cycles += 6; break;
                case 0x0B: SetBC(GetBC() - 1); cycles += 6; break;
                case 0x1B: SetDE(GetDE() - 1); cycles += 6; break;
                case 0x2B: SetHL(GetHL() - 1); cycles += 6; break;
                case 0x3B: SP = (SP - 1) & 0xFFFF; cycles += 6; break;
                case 0x09: SetHL(Add16(GetHL(), GetBC())); cycles += 11; break;
                case 0x19: SetHL(Add16(GetHL(), GetDE())); cycles += 11; break;
                case 0x29: t = GetHL(); SetHL(Add16(t, t)); cycles += 11; break;
                case 0x39: SetHL(Add16(GetHL(), SP)); cycles += 11; break;
                case 0x04: B = Inc8(B); cycles += 4; break;
                case 0x0C: C = Inc8(C); cycles += 4; break;
                case 0x14: D = Inc8(D); cycles += 4; break;
                case 0x1C: E = Inc8(E); cycles += 4; break;
                case 0x24: H = Inc8(H); cycles += 4; break;
                case 0x2C: L = Inc8(L); cycles += 4; break;
                case 0x3C: A = Inc8(A); cycles += 4; break;
                case 0x05: B = Dec8(B); cycles += 4; break;
                case 0x0D: C = Dec8(C); cycles += 4; break;
                case 0x15: D = Dec8(D); cycles += 4; break;
                case 0x1D: E = Dec8(E); cycles += 4; break;
                case 0x25: H = Dec8(H); cycles += 4; break;
                case 0x2D: L = Dec8(L); cycles += 4; break;
                case 0x3D: A = Dec8(A); cycles += 4; break;
                case 0x34:
                    t = GetHL();
                    WriteByte(t, (byte)Inc8(ReadByte(t)));
                    cycles += 11;
                    break;
                case 0x35:
                    t = GetHL();
                    WriteByte(t, (byte)Dec8(ReadByte(t)));
                    cycles += 11;
                    break;
                case 0x06: B = FetchN(); cycles += 7; break;
                case 0x0E: C = FetchN(); cycles += 7; break;
                case 0x16: D = FetchN(); cycles += 7; break;
                case 0x1E: E = FetchN(); cycles += 7; break;
                case 0x26: H = FetchN(); cycles += 7; break;
                case 0x2E: L = FetchN(); cycles += 7; break;
                case 0x3E: A = FetchN(); cycles += 7; break;
                case 0x36: WriteByte(GetHL(), (byte)FetchN()); cycles += 10; break;
                case 0x07:
                    // S, Z and P/V are kept. Bit 0 of the new A is the old bit 7, so masking A
                    // with FC yields the carry.
                    A = ((A << 1) | (A >> 7)) & 0xFF;
                    F = (F & (FS | FZ | FPV)) | (A & (F5 | F3 | FC));
                    cycles += 4;
                    break;
                case 0x0F:
                    t = A & 1;
                    A = (A >> 1) | (t << 7);
                    F = (F & (FS | FZ | FPV)) | (A & (F5 | F3)) | t;
                    cycles += 4;
                    break;
                case 0x17:
                    t = A >> 7;
                    A = ((A << 1) | (F & FC)) & 0xFF;
                    F = (F & (FS | FZ | FPV)) | (A & (F5 | F3)) | t;
                    cycles += 4;
                    break;
                case 0x1F:
                    t = A & 1;
                    A = (A >> 1) | ((F & FC) << 7);
                    F = (F & (FS | FZ | FPV)) | (A & (F5 | F3)) | t;
                    cycles += 4;
                    break;
                case 0x08: ExAFAF(); cycles += 4; break;
                case 0x10:
                    // The offset is signed and relative to PC after the operand. Example: DJNZ
                    // 0xFE at 0x8000 loops back to 0x8000 until B reaches 0.
                    t = (sbyte)FetchN();
                    B = (B - 1) & 0xFF;
                    if (B != 0)
                    {
                        PC = (PC + t) & 0xFFFF;
                        wz = PC;
                        cycles += 13;
                    }
                    else
                    {
                        cycles += 8;
                    }
                    break;
                case 0x18:
                    t = (sbyte)FetchN();
                    PC = (PC + t) & 0xFFFF;
                    wz = PC;
                    cycles += 12;
                    break;
                case 0x20:
                case 0x28:
                case 0x30:
                case 0x38:
                    t = (sbyte)FetchN();
                    // For 0x20, 0x28, 0x30 and 0x38, (op >> 3) & 3 gives 0..3, which selects NZ,
                    // Z, NC or C in Cond.
                    if (Cond((op >> 3) & 3))
                    {
                        PC = (PC + t) & 0xFFFF;
                        wz = PC;
                        cycles += 12;
                    }
                    else
                    {
                        cycles += 7;
                    }
                    break;
                case 0x22:
                    t = FetchNN();
                    MemWrite16(t, GetHL());
                    wz = (t + 1) & 0xFFFF;
                    cycles += 16;
                    break;
                case 0x2A:
                    t = FetchNN();
                    SetHL(MemRead16(t));
                    wz = (t + 1) & 0xFFFF;
                    cycles += 16;
                    break;
                case 0x32:
                    t = FetchNN();
                    WriteByte(t, (byte)A);
                    wz = ((t + 1) & 0xFF) | (A << 8);
                    cycles += 13;
                    break;
                case 0x3A:
                    t = FetchNN();
                    A = ReadByte(t);
                    wz = (t + 1) & 0xFFFF;
                    cycles += 13;
                    break;
                case 0x27: Daa(); cycles += 4; break;
                case 0x2F:
                    A ^= 0xFF;
                    F = (F & (FS | FZ | FPV | FC)) | FH | FN | (A & (F5 | F3));
                    cycles += 4;
                    break;
                case 0x37:
                    // SCF takes F5/F3 from A | F and sets the carry, clearing H and N.
                    F = (F & (FS | FZ | FPV)) | ((A | F) & (F5 | F3)) | FC;
                    cycles += 4;
                    break;
                case 0x3F:
                    // CCF copies the old carry into H (bit 0 shifted left by 4) and then inverts C
                    // with the final XOR.
                    F = ((F & (FS | FZ | FPV | FC)) | ((F & FC) << 4) | ((A | F) & (F5 | F3))) ^ FC;
                    cycles += 4;
                    break;
                case 0xC0:
                case 0xC8:
                case 0xD0:
                case 0xD8:
                case 0xE0:
                case 0xE8:
                case 0xF0:
                case 0xF8:
                    // (op >> 3) & 7 is the condition field; a taken return costs 11 T-states and a
                    // skipped one 5.
                    if (Cond((op >> 3) & 7))
                    {
                        DoRet();
                        cycles += 11;
                    }
                    else
                    {
                        cycles += 5;
                    }
                    break;
                case 0xC9: DoRet(); cycles += 10; break;
                case 0xC1: SetBC(PopW()); cycles += 10; break;
                case 0xD1: SetDE(PopW()); cycles += 10; break;
                case 0xE1: SetHL(PopW()); cycles += 10; break;
                case 0xF1: SetAF(PopW()); cycles += 10; break;
                case 0xC5: PushW(GetBC()); cycles += 11; break;
                case 0xD5: PushW(GetDE()); cycles += 11; break;
                case 0xE5: PushW(GetHL()); cycles += 11; break;
                case 0xF5: PushW(GetAF()); cycles += 11; break;
                case 0xC2:
                case 0xCA:
                case 0xD2:
                case 0xDA:
                case 0xE2:
                case 0xEA:
                case 0xF2:
                case 0xFA:
                    // wz takes the target whether or not the jump is taken, and both outcomes cost
                    // 10 T-states.
                    t = FetchNN();
                    wz = t;
                    if (Cond((op >> 3) & 7))
                    {
                        PC = t;
                    }
                    cycles += 10;
                    break;
                case 0xC3:
                    PC = FetchNN();
                    wz = PC;
                    cycles += 10;
                    break;
                case 0xC4:
                case 0xCC:
                case 0xD4:
                case 0xDC:
                case 0xE4:
                case 0xEC:
                case 0xF4:
                case 0xFC:
                    t = FetchNN();
                    wz = t;
                    if (Cond((op >> 3) & 7))
                    {
                        DoCall(t);
                        cycles += 17;
                    }
                    else
                    {
                        cycles += 10;
                    }
                    break;
                case 0xCD: DoCall(FetchNN()); cycles += 17; break;
                case 0xC6:
                case 0xCE:
                case 0xD6:
                case 0xDE:
                case 0xE6:
                case 0xEE:
                case 0xF6:
                case 0xFE:
                    Alu((op >> 3) & 7, FetchN());
                    cycles += 7;
                    break;
                case 0xC7:
                case 0xCF:
                case 0xD7:
                case 0xDF:
                case 0xE7:
                case 0xEF:
                case 0xF7:
                case 0xFF:
                    // The target comes from bits 3..5 of the opcode. Example: 0xFF calls 0x38 and
                    // 0xC7 calls 0x0000.
                    DoCall(op & 0x38);
                    cycles += 11;
                    break;
                case 0xCB: ExecCB(); break;
                case 0xED: ExecED(); break;
                case 0xDD:
                case 0xFD:
                    // Fetched as an opcode, so R counts both the prefix and the byte after it.
                    v = FetchOp();
                    if (v == 0xDD || v == 0xFD)
                    {
                        // Prefix followed by prefix: the first one is a 4 T-state NOP
                        PC = (PC - 1) & 0xFFFF;
                        // The R increment for the second prefix is undone and PC points at it
                        // again, so it is fetched afresh as the next instruction; intBlocked keeps
                        // an interrupt out between the two.
                        RegR = (RegR & 0x80) | ((RegR - 1) & 0x7F);
                        intBlocked = true;
                        cycles += 4;
                    }
                    else if (op == 0xDD)
                    {
                        IXValue = ExecIndexed(v, IXValue);
                    }
                    else
                    {
                        IYValue = ExecIndexed(v, IYValue);
                    }
                    break;
                case 0xD3:
                    t = FetchN();
                    // The port address has A in the high byte and the immediate in the low byte.
                    OutPort((A << 8) | t, A, 0, PortAccess.Normal);
                    wz = ((t + 1) & 0xFF) | (A << 8);
                    cycles += 11;
                    break;
                case 0xDB:
                    t = (A << 8) | FetchN();
                    wz = (t + 1) & 0xFFFF;
                    A = InPort(t) & 0xFF;
                    cycles += 11;
                    break;
                case 0xD9: Exx(); cycles += 4; break;
                case 0xE3:
                    t = MemRead16(SP);
                    MemWrite16(SP, GetHL());
                    SetHL(t);
                    wz = t;
                    cycles += 19;
                    break;
                // JP (HL) leaves wz unchanged.
                case 0xE9: PC = GetHL(); cycles += 4; break;
                case 0xEB:
                    t = D; D = H; H = t;
                    t = E; E = L; L = t;
                    cycles += 4;
                    break;
                // DI clears both flip-flops, taking effect immediately.
                case 0xF3: iff1 = false; iff2 = false; cycles += 4; break;
                case 0xFB:
                    // EI enables at once, but intBlocked delays acceptance until after the next
                    // instruction starts.
                    iff1 = true;
                    iff2 = true;
                    intBlocked = true;
                    IrqState = 0;
                    cycles += 4;
                    break;
                case 0xF9: SP = GetHL(); cycles += 6; break;
            }
        }

        void ExecCB()
        {
            // r=6 selects (HL) and turns the operation into read-modify-write; BIT only reads.
            // Register forms always cost 8 T-states.
            int op = FetchOp();
            int r = op & 7, n = (op >> 3) & 7, v;
            if (r == 6)
            {
                int a = GetHL();
                v = ReadByte(a);
                switch (op >> 6)
                {
                    case 0: WriteByte(a, (byte)Shift(n, v)); cycles += 15; break;
                    case 1: Bit(n, v, wz >> 8); cycles += 12; break;
                    case 2: WriteByte(a, (byte)(v & ~(1 << n))); cycles += 15; break;
                    default: WriteByte(a, (byte)(v | (1 << n))); cycles += 15; break;
                }
                return;
            }
            v = GetReg8(r);
            switch (op >> 6)
            {
                case 0: SetReg8(r, Shift(n, v)); break;
                case 1: Bit(n, v, v); break;
                case 2: SetReg8(r, v & ~(1 << n)); break;
                default: SetReg8(r, v | (1 << n)); break;
            }
            cycles += 8;
        }

        int IndexAddr(int xy)
        {
            // The displacement is a signed byte. Example: IX=0x8000 with d=0xFF gives 0x7FFF,
            // which also becomes wz.
            int a = (xy + (sbyte)FetchN()) & 0xFFFF;
            wz = a;
            return a;
        }

        // DDCB/FDCB d op; register forms also copy the result into the register
        void ExecIndexCB(int xy)
        {
            // The displacement precedes the operation byte, and that byte is read with FetchN, so
            // R is not incremented for it.
            int a = IndexAddr(xy);
            int op = FetchN();
            int v = ReadByte(a), n = (op >> 3) & 7, r;
            switch (op >> 6)
            {
                case 0: r = Shift(n, v); break;
                // BIT writes nothing back and returns before the 23 T-state write path.
                case 1: Bit(n, v, a >> 8); cycles += 20; return;
                case 2: r = v & ~(1 << n); break;
                default: r = v | (1 << n); break;
            }
            WriteByte(a, (byte)r);
            // A register field other than 6 also copies the result into that register, with 4 and
            // 5 meaning H and L.
            if ((op & 7) != 6)
            {
                SetReg8(op & 7, r);
            }
            cycles += 23;
        }

        // One DD/FD-prefixed instruction with xy as the index register; returns the new xy
        int ExecIndexed(int op, int xy)
        {
            int t, a;
            // In the LD and ALU square, fields 4 and 5 select the high and low halves of xy,
            // except when the other operand is (xy+d); then H and L are the real registers through
            // GetReg8/SetReg8.
            if (op >= 0x40 && op < 0xC0)
            {
                int src = op & 7;
                if (op < 0x80)
                {
                    int dst = (op >> 3) & 7;
                    if (op == 0x76)
                    {
                        halted = true;
                        PC = (PC - 1) & 0xFFFF;
                        // A prefixed HALT costs the 4 T-states of the prefix on top of HALT's own
                        // 4.
                        cycles += 8;
                    }
                    else if (src == 6)
                    {
                        SetReg8(dst, ReadByte(IndexAddr(xy)));
                        cycles += 19;
                    }
                    else if (dst == 6)
                    {
                        WriteByte(IndexAddr(xy), (byte)GetReg8(src));
                        cycles += 19;
                    }
                    else
                    {
                        // Example: DD 65 has dst=4 and src=5, so the low byte of IX is copied into
                        // its high byte.
                        t = src == 4 ? xy >> 8 : src == 5 ? xy & 0xFF : GetReg8(src);
                        if (dst == 4)
                        {
                            xy = (xy & 0xFF) | (t << 8);
                        }
                        else if (dst == 5)
                        {
                            xy = (xy & 0xFF00) | t;
                        }
                        else
                        {
                            SetReg8(dst, t);
                        }
                        cycles += 8;
                    }
                }
                else if (src == 6)
                {
                    Alu((op >> 3) & 7, ReadByte(IndexAddr(xy)));
                    cycles += 19;
                }
                else
                {
                    Alu((op >> 3) & 7, src == 4 ? xy >> 8 : src == 5 ? xy & 0xFF : GetReg8(src));
                    cycles += 8;
                }
                return xy;
            }
            switch (op)
            {
                // Add16 sets H, C, F5 and F3 and sets wz to the old index value plus one.
                case 0x09: xy = Add16(xy, GetBC()); cycles += 15; break;
                case 0x19: xy = Add16(xy, GetDE()); cycles += 15; break;
                case 0x29: xy = Add16(xy, xy); cycles += 15; break;
                case 0x39: xy = Add16(xy, SP); cycles += 15; break;
                case 0x21: xy = FetchNN(); cycles += 14; break;
                case 0x22:
                    t = FetchNN();
                    MemWrite16(t, xy);
                    wz = (t + 1) & 0xFFFF;
                    cycles += 20;
                    break;
                case 0x2A:
                    t = FetchNN();
                    xy = MemRead16(t);
                    wz = (t + 1) & 0xFFFF;
                    cycles += 20;
                    break;
                case 0x23: xy = (xy + 1) & 0xFFFF; cycles += 10; break;
                case 0x2B: xy = (xy - 1) & 0xFFFF; cycles += 10; break;
                // The 8-bit helpers produce flags exactly as for the plain registers; only the
                // half they return is replaced.
                case 0x24: xy = (xy & 0xFF) | (Inc8(xy >> 8) << 8); cycles += 8; break;
                case 0x25: xy = (xy & 0xFF) | (Dec8(xy >> 8) << 8); cycles += 8; break;
                case 0x2C: xy = (xy & 0xFF00) | Inc8(xy & 0xFF); cycles += 8; break;
                case 0x2D: xy = (xy & 0xFF00) | Dec8(xy & 0xFF); cycles += 8; break;
                case 0x26: xy = (xy & 0xFF) | (FetchN() << 8); cycles += 11; break;
                case 0x2E: xy = (xy & 0xFF00) | FetchN(); cycles += 11; break;
                case 0x34:
                    a = IndexAddr(xy);
                    WriteByte(a, (byte)Inc8(ReadByte(a)));
                    cycles += 23;
                    break;
                case 0x35:
                    a = IndexAddr(xy);
                    WriteByte(a, (byte)Dec8(ReadByte(a)));
                    cycles += 23;
                    break;
                case 0x36:
                    a = IndexAddr(xy);
                    WriteByte(a, (byte)FetchN());
                    cycles += 19;
                    break;
                case 0xCB: ExecIndexCB(xy); break;
                case 0xE1: xy = PopW(); cycles += 14; break;
                case 0xE5: PushW(xy); cycles += 15; break;
                case 0xE3:
                    t = MemRead16(SP);
                    MemWrite16(SP, xy);
                    xy = t;
                    wz = t;
                    cycles += 23;
                    break;
                case 0xE9: PC = xy; cycles += 8; break;
                case 0xF9: SP = xy; cycles += 10; break;
                default:
                    // The prefix has no effect: 4 T-states plus the plain instruction
                    cycles += 4;
                    // The opcode runs as if unprefixed, so H and L keep their usual meaning, and
                    // xy is returned unchanged.
                    ExecMain(op);
                    break;
            }
            return xy;
        }

        void ExecED()
        {
            int op = FetchOp();
            int t, v, n;
            // ED 40..7F are decoded by field in ExecED4x; the remaining cases are the block
            // instructions and the Z80N additions.
            if (op >= 0x40 && op < 0x80)
            {
                ExecED4x(op);
                return;
            }
            switch (op)
            {
                case 0xA0: BlockLd(1); cycles += 16; break;
                case 0xA8: BlockLd(-1); cycles += 16; break;
                case 0xB0:
                case 0xB8:
                    BlockLd(op == 0xB0 ? 1 : -1);
                    // LDIR and LDDR repeat while BlockLd leaves P/V set, which means BC is not yet
                    // zero.
                    RepeatIf((F & FPV) != 0);
                    break;
                case 0xA1: BlockCp(1); cycles += 16; break;
                case 0xA9: BlockCp(-1); cycles += 16; break;
                case 0xB1:
                case 0xB9:
                    BlockCp(op == 0xB1 ? 1 : -1);
                    // CPIR and CPDR repeat only while BC is nonzero (P/V set) and no match has
                    // been found (Z clear).
                    RepeatIf((F & (FPV | FZ)) == FPV);
                    break;
                case 0xA2: BlockIn(1); cycles += 16; break;
                case 0xAA: BlockIn(-1); cycles += 16; break;
                case 0xB2:
                case 0xBA:
                    BlockIn(op == 0xB2 ? 1 : -1);
                    // The I/O repeats stop when B reaches zero.
                    RepeatIo(B != 0);
                    break;
                case 0xA3: BlockOut(1); cycles += 16; break;
                case 0xAB: BlockOut(-1); cycles += 16; break;
                case 0xB3:
                case 0xBB:
                    BlockOut(op == 0xB3 ? 1 : -1);
                    RepeatIo(B != 0);
                    break;

                // Z80N extensions
                case 0x23: A = ((A << 4) | (A >> 4)) & 0xFF; cycles += 8; break;
                case 0x24: A = tabMirror[A]; cycles += 8; break;
                case 0x27:
                    // Flags are set as for AND n, but A is left unchanged.
                    t = A & FetchN();
                    F = tabSZ53P[t] | FH;
                    cycles += 11;
                    break;
                // SetDE keeps the low 16 bits, so shift counts of 16..31 give 0.
                case 0x28: SetDE(GetDE() << (B & 31)); cycles += 8; break;
                // The cast to short makes the shift arithmetic, copying bit 15 into the vacated
                // bits.
                case 0x29: SetDE((short)GetDE() >> (B & 31)); cycles += 8; break;
                case 0x2A: SetDE(GetDE() >> (B & 31)); cycles += 8; break;
                // OR with -65536 fills the upper bits with ones, so the shift brings ones in.
                // Example: DE=0x0001 with B=1 gives 0x8000.
                case 0x2B: SetDE((GetDE() | -65536) >> (B & 31)); cycles += 8; break;
                case 0x2C:
                    // Rotates DE left by B & 15. Example: DE=0x8001 with n=1 gives 0x10003, which
                    // masks to 0x0003. With n=0, t >> 16 is 0, so DE is unchanged.
                    n = B & 15;
                    t = GetDE();
                    SetDE((t << n) | (t >> (16 - n)));
                    cycles += 8;
                    break;
                // Unsigned 8x8 multiply, at most 0xFE01; no flags change.
                case 0x30: SetDE(D * E); cycles += 8; break;
                // The adds in this group treat A and immediates as unsigned, wrap at 16 bits and
                // leave the flags alone.
                case 0x31: SetHL(GetHL() + A); cycles += 8; break;
                case 0x32: SetDE(GetDE() + A); cycles += 8; break;
                case 0x33: SetBC(GetBC() + A); cycles += 8; break;
                case 0x34: SetHL(GetHL() + FetchNN()); cycles += 16; break;
                case 0x35: SetDE(GetDE() + FetchNN()); cycles += 16; break;
                case 0x36: SetBC(GetBC() + FetchNN()); cycles += 16; break;
                case 0x8A:
                    // Unlike FetchNN, the high byte of the immediate comes first.
                    t = FetchN() << 8;
                    t |= FetchN();
                    PushW(t);
                    cycles += 23;
                    break;
                case 0x90:
                    t = GetHL();
                    // Writes the byte at HL to port BC and then increments HL; B and the flags are
                    // left unchanged.
                    OutPort(GetBC(), ReadByte(t), 0, PortAccess.Normal);
                    SetHL(t + 1);
                    cycles += 16;
                    break;
                case 0x91:
                    // Both immediates are read in order, first the register number and then the
                    // value, and passed on together.
                    t = FetchN();
                    v = FetchN();
                    SetNextReg(t, v, false, false);
                    cycles += 20;
                    break;
                case 0x92:
                    SetNextReg(FetchN(), A, false, false);
                    cycles += 17;
                    break;
                case 0x93:
                    // Steps HL through a layout where bits 8..10 count first, then bits 5..7, then
                    // bits 11 and up. When bits 8..10 are already all ones, they are cleared and
                    // 0x20 is added. Example: 0x4700 becomes 0x4020.
                    t = GetHL();
                    if ((t & 0x0700) != 0x0700)
                    {
                        t += 0x100;
                    }
                    else if ((t & 0xE0) != 0xE0)
                    {
                        t = (t & 0xF8FF) + 0x20;
                    }
                    else
                    {
                        t = (t & 0xF81F) + 0x800;
                    }
                    SetHL(t);
                    cycles += 8;
                    break;
                case 0x94:
                    // Builds an address from D and E: bits 6..7 of D go to bits 11..12, bits 0..2
                    // to 8..10, bits 3..5 to 5..7, and E/8 fills bits 0..4. Example: D=0x09,
                    // E=0x10 gives 0x4122.
                    SetHL(0x4000 | ((D & 0xC0) << 5) | ((D & 0x07) << 8) | ((D & 0x38) << 2) | (E >> 3));
                    cycles += 8;
                    break;
                // A gets a single bit selected by E & 7, counted from the top. Example: E=3 gives
                // 0x10.
                case 0x95: A = 0x80 >> (E & 7); cycles += 8; break;
                case 0x98:
                    // Keeps the top two bits of PC and adds the port value times 64. Example:
                    // PC=0x8123 with input 0x05 gives 0x8140.
                    PC = ((PC & 0xC000) + ((InPort(GetBC()) & 0xFF) << 6)) & 0xFFFF;
                    cycles += 13;
                    break;
                case 0xA4: BlockLdx(1); cycles += 16; break;
                case 0xAC: BlockLdx(-1); cycles += 16; break;
                case 0xB4:
                case 0xBC:
                    BlockLdx(op == 0xB4 ? 1 : -1);
                    // LDIRX and LDDRX repeat until BC reaches zero.
                    RepeatIf(B != 0 || C != 0);
                    break;
                case 0xB7:
                    // Reads from HL with its low three bits replaced by E & 7, skips the write
                    // when the byte equals A, and steps DE and BC. HL itself does not move.
                    t = ReadByte((GetHL() & 0xFFF8) + (E & 7));
                    if (t != A)
                    {
                        WriteByte(GetDE(), (byte)t);
                    }
                    SetDE(GetDE() + 1);
                    SetBC(GetBC() - 1);
                    RepeatIf(B != 0 || C != 0);
                    break;
                case 0xA5:
                    // L wraps within 8 bits without carrying into H, and D is stepped with Inc8,
                    // so the flags change as for INC D.
                    WriteByte(GetDE(), ReadByte(GetHL()));
                    L = (L + 1) & 0xFF;
                    D = Inc8(D);
                    cycles += 14;
                    break;
                // Every other ED opcode acts as an 8 T-state no-op.
                default: cycles += 8; break;
            }
        }

        void RepeatIf(bool repeat)
        {
            if (repeat)
            {
                // Rewinding PC by 2 points back at the ED prefix, so the instruction runs again on
                // the next call and an interrupt can be taken between repeats. wz becomes that
                // address plus one.
                PC = (PC - 2) & 0xFFFF;
                wz = (PC + 1) & 0xFFFF;
                cycles += 21;
            }
            else
            {
                cycles += 16;
            }
        }

        // INxR/OTxR: WZ stays as set by the single-step form
        void RepeatIo(bool repeat)
        {
            // The repeat rewinds PC to the ED prefix exactly as RepeatIf does and costs the same
            // 21 or 16 T-states.
            if (repeat)
            {
                PC = (PC - 2) & 0xFFFF;
                cycles += 21;
            }
            else
            {
                cycles += 16;
            }
        }

        void ExecED4x(int op)
        {
            // y is bits 3..5 of the opcode and selects the register, pair or variant; the low
            // three bits select the group.
            int y = (op >> 3) & 7, t, v;
            switch (op & 7)
            {
                case 0:
                    t = GetBC();
                    v = InPort(t) & 0xFF;
                    wz = (t + 1) & 0xFFFF;
                    F = (F & FC) | tabSZ53P[v];
                    // With y=6 the input byte only sets the flags.
                    if (y != 6)
                    {
                        SetReg8(y, v);
                    }
                    cycles += 12;
                    break;
                case 1:
                    t = GetBC();
                    // With y=6 the byte written is 0.
                    OutPort(t, y == 6 ? 0 : GetReg8(y), 0, PortAccess.Normal);
                    wz = (t + 1) & 0xFFFF;
                    cycles += 12;
                    break;
                case 2:
                    // Even y is SBC HL,rr and odd y is ADC HL,rr, with rr = y >> 1.
                    if ((y & 1) == 0)
                    {
                        Sbc16(GetRR(y >> 1));
                    }
                    else
                    {
                        Adc16(GetRR(y >> 1));
                    }
                    cycles += 15;
                    break;
                case 3:
                    t = FetchNN();
                    // Even y stores the pair and odd y loads it; y >> 1 selects BC, DE, HL or SP,
                    // so HL also has these ED forms.
                    if ((y & 1) == 0)
                    {
                        MemWrite16(t, GetRR(y >> 1));
                    }
                    else
                    {
                        SetRR(y >> 1, MemRead16(t));
                    }
                    wz = (t + 1) & 0xFFFF;
                    cycles += 20;
                    break;
                case 4:
                    // NEG is computed as 0 - A through the SUB path. Example: A=0x01 gives 0xFF
                    // with C and N set.
                    v = A;
                    A = 0;
                    Alu(2, v);
                    cycles += 8;
                    break;
                case 5:
                    // RETI (ED4D) and RETN with mirrors; both copy IFF2 to IFF1
                    iff1 = iff2;
                    if (y == 1)
                    {
                        IrqState = 0;
                    }
                    else
                    {
                        NmiState = 0;
                    }
                    DoRet();
                    cycles += 14;
                    break;
                case 6:
                    // Example: ED56 has y=2 and selects mode 1, and ED5E has y=3 and selects mode
                    // 2.
                    InterruptMode = tabIM[y & 3];
                    cycles += 8;
                    break;
                default:
                    switch (y)
                    {
                        case 0: RegI = A; cycles += 9; break;
                        // All 8 bits of R are loaded, including bit 7, which later increments
                        // preserve.
                        case 1: RegR = A; cycles += 9; break;
                        case 2:
                            A = RegI;
                            // P/V reports iff2, so code can read the interrupt enable state.
                            F = (F & FC) | tabSZ53[A] | (iff2 ? FPV : 0);
                            cycles += 9;
                            break;
                        case 3:
                            A = RegR & 0xFF;
                            F = (F & FC) | tabSZ53[A] | (iff2 ? FPV : 0);
                            cycles += 9;
                            break;
                        case 4:
                            t = GetHL();
                            v = ReadByte(t);
                            // The low nibble of A goes to the high nibble of (HL), whose old high
                            // nibble moves to its low nibble; the old low nibble of (HL) replaces
                            // A's low nibble. Example: A=0x12, (HL)=0x34 gives (HL)=0x23, A=0x14.
                            WriteByte(t, (byte)((A << 4) | (v >> 4)));
                            A = (A & 0xF0) | (v & 0x0F);
                            F = (F & FC) | tabSZ53P[A];
                            wz = (t + 1) & 0xFFFF;
                            cycles += 18;
                            break;
                        case 5:
                            t = GetHL();
                            v = ReadByte(t);
                            // The reverse rotation: (HL)'s low nibble moves up, A's low nibble
                            // fills (HL)'s low nibble, and (HL)'s high nibble replaces A's low
                            // nibble.
                            WriteByte(t, (byte)((v << 4) | (A & 0x0F)));
                            A = (A & 0xF0) | (v >> 4);
                            F = (F & FC) | tabSZ53P[A];
                            wz = (t + 1) & 0xFFFF;
                            cycles += 18;
                            break;
                        default: cycles += 8; break;
                    }
                    break;
            }
        }

        // LDI/LDD; the T-states are added by the caller
        void BlockLd(int dir)
        {
            // The pair setters wrap at 16 bits, so HL=0x0000 with dir=-1 becomes 0xFFFF.
            int hl = GetHL(), de = GetDE();
            int v = ReadByte(hl);
            WriteByte(de, (byte)v);
            SetHL(hl + dir);
            SetDE(de + dir);
            int bc = (GetBC() - 1) & 0xFFFF;
            SetBC(bc);
            int n = v + A;
            // S, Z and C are kept, and P/V is set while BC is nonzero. F3 is bit 3 of A plus the
            // byte, and F5 is its bit 1 moved up by the shift. Example: A=0x00 with byte 0x0A sets
            // both.
            F = (F & (FS | FZ | FC)) | (bc != 0 ? FPV : 0) | (n & F3) | ((n << 4) & F5);
        }

        void BlockCp(int dir)
        {
            int hl = GetHL();
            int v = ReadByte(hl);
            int r = (A - v) & 0xFF;
            int h = (A ^ v ^ r) & FH;
            SetHL(hl + dir);
            int bc = (GetBC() - 1) & 0xFFFF;
            SetBC(bc);
            // n subtracts the half-carry from the result; its bit 3 gives F3 and its bit 1 gives
            // F5. Carry is kept.
            int n = r - (h >> 4);
            F = (F & FC) | FN | (tabSZ53[r] & (FS | FZ)) | h | (bc != 0 ? FPV : 0) | (n & F3) | ((n << 4) & F5);
            // wz steps by dir on each compare.
            wz = (wz + dir) & 0xFFFF;
        }

        void BlockIn(int dir)
        {
            int bc = GetBC();
            int v = InPort(bc) & 0xFF;
            int hl = GetHL();
            WriteByte(hl, (byte)v);
            // wz uses BC before B is decremented. k adds the byte to C stepped by dir within 8
            // bits.
            wz = (bc + dir) & 0xFFFF;
            B = (B - 1) & 0xFF;
            SetHL(hl + dir);
            BlockIoFlags(v, v + ((C + dir) & 0xFF));
        }

        void BlockOut(int dir)
        {
            int hl = GetHL();
            int v = ReadByte(hl);
            // B is decremented before the port write, so the port address carries the new B. k
            // uses L after HL has moved.
            B = (B - 1) & 0xFF;
            int bc = GetBC();
            OutPort(bc, v, 0, PortAccess.Normal);
            wz = (bc + dir) & 0xFFFF;
            SetHL(hl + dir);
            BlockIoFlags(v, v + L);
        }

        void BlockIoFlags(int v, int k)
        {
            // S, Z, F5 and F3 come from the new B, and N is bit 7 of the transferred byte. H and C
            // are set when k exceeds 0xFF, and P/V is the parity of (k & 7) XOR B.
            F = tabSZ53[B] | ((v >> 6) & FN) | (k > 0xFF ? FH | FC : 0) | (tabSZ53P[(k & 7) ^ B] & FPV);
        }

        // LDIX/LDDX: copy unless the byte equals A; DE always increments; flags unchanged
        void BlockLdx(int dir)
        {
            // HL moves by dir while DE always increments, and BC is decremented without touching
            // any flag; the caller repeats while BC is nonzero.
            int hl = GetHL(), de = GetDE();
            int v = ReadByte(hl);
            if (v != A)
            {
                WriteByte(de, (byte)v);
            }
            SetHL(hl + dir);
            SetDE(de + 1);
            SetBC(GetBC() - 1);
        }
    }
}
