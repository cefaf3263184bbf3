using App.Core;
using Plugin;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// Small machine-code programs run through the emulator, one instruction at a time or a whole
	/// frame at a time.
	/// </summary>
	[Collection("Machine")]
	public class CpuTests
	{
		private static void Run(int address, int instructions, params byte[] code)
		{
			Machine.Load(address, code);
			for (int i = 0; i < instructions; i++)
			{
				Emulator.cpu.ExecuteInstruction();
			}
		}

		/// <summary>
		/// Runs until PC reaches the address, counting T-states.
		/// </summary>
		private static int RunTo(Z80 cpu, int address)
		{
			int start = cpu.cycles;
			for (int i = 0; i < 100000 && cpu.PC != address; i++)
			{
				cpu.ExecuteInstruction();
			}
			Assert.Equal(address, cpu.PC);
			return cpu.cycles - start;
		}

		[Fact]
		public void ArithmeticAndLogicFlagsWithDaaAndUndocumentedBits()
		{
			Z80 cpu = Machine.Fresh();
			// LD A,15h; ADD A,27h; DAA
			Run(0x8000, 3, 0x3E, 0x15, 0xC6, 0x27, 0x27);
			Assert.Equal(0x42, cpu.A);
			Assert.Equal(0x14, cpu.F);
			// LD A,42h; SUB 15h; DAA
			Run(0x8000, 3, 0x3E, 0x42, 0xD6, 0x15, 0x27);
			Assert.Equal(0x27, cpu.A);
			Assert.Equal(0x26, cpu.F);
			// XOR A; CP 28h: bits 3 and 5 come from the operand, SUB takes them from the result
			Run(0x8000, 2, 0xAF, 0xFE, 0x28);
			Assert.Equal(0xBB, cpu.F);
			Run(0x8000, 2, 0xAF, 0xD6, 0x28);
			Assert.Equal(0x9B, cpu.F);
			// LD A,7Fh; ADD A,1: overflow, half carry
			Run(0x8000, 2, 0x3E, 0x7F, 0xC6, 0x01);
			Assert.Equal(0x94, cpu.F);
			// LD A,0F0h; AND 0Fh: zero, parity, H; LD A,80h; DEC A: overflow
			Run(0x8000, 2, 0x3E, 0xF0, 0xE6, 0x0F);
			Assert.Equal(0x54, cpu.F);
			Run(0x8000, 2, 0x3E, 0x80, 0x3D);
			Assert.Equal(0x7F, cpu.A);
			Assert.Equal(0x3E, cpu.F);
		}

		[Fact]
		public void SixteenBitArithmetic()
		{
			Z80 cpu = Machine.Fresh();
			// XOR A; LD HL,0FFFh; LD BC,1; ADD HL,BC
			Run(0x8000, 4, 0xAF, 0x21, 0xFF, 0x0F, 0x01, 0x01, 0x00, 0x09);
			Assert.Equal(0x1000, cpu.GetHL());
			Assert.Equal(0x54, cpu.F);
			// LD HL,7FFFh; LD DE,1; ADC HL,DE; SBC HL,DE
			Run(0x8000, 3, 0x21, 0xFF, 0x7F, 0x11, 0x01, 0x00, 0xED, 0x5A, 0xED, 0x52);
			Assert.Equal(0x8000, cpu.GetHL());
			Assert.Equal(0x94, cpu.F);
			cpu.ExecuteInstruction();
			Assert.Equal(0x7FFF, cpu.GetHL());
			Assert.Equal(0x3E, cpu.F);
			// SCF; LD HL,1; LD DE,0; SBC HL,DE: zero
			Run(0x8000, 4, 0x37, 0x21, 0x01, 0x00, 0x11, 0x00, 0x00, 0xED, 0x52);
			Assert.Equal(0, cpu.GetHL());
			Assert.Equal(0x42, cpu.F);
		}

		[Fact]
		public void BlockCopyAndSearch()
		{
			Z80 cpu = Machine.Fresh();
			for (int i = 0; i < 5; i++)
			{
				cpu.WriteByte(0x9000 + i, (byte)(0x10 + i));
			}
			// LD HL,9000h; LD DE,0A000h; LD BC,5; LDIR
			Run(0x8000, 3, 0x21, 0x00, 0x90, 0x11, 0x00, 0xA0, 0x01, 0x05, 0x00, 0xED, 0xB0);
			int t = RunTo(cpu, 0x800B);
			Assert.Equal(4 * 21 + 16, t);
			Assert.Equal(0x14, cpu.ReadByte(0xA004));
			Assert.Equal(0x9005, cpu.GetHL());
			Assert.Equal(0xA005, cpu.GetDE());
			Assert.Equal(0, cpu.GetBC());
			Assert.Equal(0, cpu.F & 0x04);
			// LD HL,9000h; LD BC,5; LD A,12h; CPIR: found after three bytes
			Run(0x8000, 3, 0x21, 0x00, 0x90, 0x01, 0x05, 0x00, 0x3E, 0x12, 0xED, 0xB1);
			RunTo(cpu, 0x800A);
			Assert.Equal(0x9003, cpu.GetHL());
			Assert.Equal(2, cpu.GetBC());
			Assert.Equal(0x46, cpu.F & 0xC6);
		}

		[Fact]
		public void IndexRegistersWithDisplacementAndDdcb()
		{
			Z80 cpu = Machine.Fresh();
			// LD IX,9010h; LD (IX-2),55h; LD A,(IX-2); LD IY,9000h; SET 7,(IY+3);
			// RLC (IY+3),B (the DDCB register form also loads B); LD IYH,34h
			Run(0x8000, 7, 0xDD, 0x21, 0x10, 0x90, 0xDD, 0x36, 0xFE, 0x55, 0xDD, 0x7E, 0xFE,
				0xFD, 0x21, 0x00, 0x90, 0xFD, 0xCB, 0x03, 0xFE, 0xFD, 0xCB, 0x03, 0x00, 0xFD, 0x26, 0x34);
			Assert.Equal(0x55, cpu.ReadByte(0x900E));
			Assert.Equal(0x55, cpu.A);
			Assert.Equal(0x01, cpu.ReadByte(0x9003));
			Assert.Equal(0x01, cpu.B);
			Assert.Equal(1, cpu.F & 1);
			Assert.Equal(0x3400, cpu.IYValue);
			Assert.Equal(0x801A, cpu.PC);
		}

		/// <summary>
		/// CALL and RET keep the call stack the debugger's step-out restores.
		/// </summary>
		[Fact]
		public void CallStackFollowsCallsAndStepOut()
		{
			Z80 cpu = Machine.Fresh();
			Machine.Load(0x9000, 0xC9);
			// LD SP,0F000h; CALL 9000h (RET); CALL 9000h
			Run(0x8000, 3, 0x31, 0x00, 0xF0, 0xCD, 0x00, 0x90, 0xCD, 0x00, 0x90);
			Assert.Empty(cpu.callStack);
			cpu.ExecuteInstruction();
			Assert.Equal(0x9000, cpu.PC);
			Assert.Equal(0x8009, cpu.callStack[0].ReturnAddress);
			Emulator.debugger.StepOut(cpu);
			Assert.Equal(0x8009, cpu.PC);
			Assert.Equal(0xF000, cpu.SP);
			Assert.Empty(cpu.callStack);
		}

		[Fact]
		public void Z80nMulNextRegAndLdirx()
		{
			Z80 cpu = Machine.Fresh();
			// LD DE,1234h; MUL D,E; NEXTREG 56h,14h; LD A,21h; NEXTREG 57h,A
			Run(0x8000, 5, 0x11, 0x34, 0x12, 0xED, 0x30, 0xED, 0x91, 0x56, 0x14, 0x3E, 0x21, 0xED, 0x92, 0x57);
			Assert.Equal(0x12 * 0x34, cpu.GetDE());
			Assert.Equal(new[] { 255, 255, 10, 11, 4, 5, 0x14, 0x21 }, cpu.mmu);
			Assert.Equal(0x21, cpu.GetNextReg(0x57, false));
			for (int i = 0; i < 5; i++)
			{
				cpu.WriteByte(0x9000 + i, (byte)(0x10 + i));
			}
			// LD HL,9000h; LD DE,0A000h; LD BC,5; LD A,12h; LDIRX: bytes equal to A are skipped
			Run(0x8000, 4, 0x21, 0x00, 0x90, 0x11, 0x00, 0xA0, 0x01, 0x05, 0x00, 0x3E, 0x12, 0xED, 0xB4);
			int flags = cpu.F;
			RunTo(cpu, 0x800D);
			Assert.Equal(new byte[] { 0x10, 0x11, 0x00, 0x13, 0x14 }, new[] { cpu.ReadByte(0xA000), cpu.ReadByte(0xA001), cpu.ReadByte(0xA002), cpu.ReadByte(0xA003), cpu.ReadByte(0xA004) });
			Assert.Equal(0xA005, cpu.GetDE());
			Assert.Equal(0, cpu.GetBC());
			Assert.Equal(flags, cpu.F);
		}

		[Fact]
		public unsafe void PagingThroughNextRegisterPorts()
		{
			Z80 cpu = Machine.Fresh();
			cpu.memory[20 * 8192 + 5] = 0x77;
			Assert.Equal(0, cpu.ReadByte(0xC005));
			// LD BC,243Bh; LD A,56h; OUT (C),A; LD B,25h; LD A,14h; OUT (C),A; XOR A; IN A,(C)
			Run(0x8000, 8, 0x01, 0x3B, 0x24, 0x3E, 0x56, 0xED, 0x79, 0x06, 0x25, 0x3E, 0x14, 0xED, 0x79, 0xAF, 0xED, 0x78);
			Assert.Equal(20, cpu.mmu[6]);
			Assert.Equal(0x14, cpu.A);
			Assert.Equal(0x77, cpu.ReadByte(0xC005));
			cpu.WriteByte(0xC006, 0x88);
			Assert.Equal(0x88, cpu.memory[20 * 8192 + 6]);
			// LD A,2; OUT (0FEh),A: the border
			Run(0x8000, 2, 0x3E, 0x02, 0xD3, 0xFE);
			Assert.Equal(2, cpu.border);
			// slot 0 holds the ROM until a RAM bank is put there
			cpu.WriteByte(0x0005, 0x99);
			Assert.Equal(Bootstrap.Rom[5], cpu.ReadByte(0x0005));
			cpu.SetNextReg(0x50, 20, false, false);
			Assert.Equal(0x77, cpu.ReadByte(0x0005));
			// the machine id and version registers are read only
			cpu.SetNextReg(0x00, 0x55, false, false);
			cpu.SetNextReg(0x01, 0x55, false, false);
			Assert.Equal(8, cpu.GetNextReg(0x00, false));
			Assert.Equal(0x32, cpu.GetNextReg(0x01, false));
		}

		/// <summary>
		/// IM 1: EI; HALT; INC B; JR back to EI, with the handler INC A; EI; RET at 0x38 in a RAM
		/// bank put in slot 0.
		/// </summary>
		[Fact]
		public void HaltWaitsForTheFrameInterruptOncePerFrame()
		{
			Z80 cpu = Machine.Fresh();
			cpu.SetNextReg(0x50, 20, false, false);
			Machine.Load(0x38, 0x3C, 0xFB, 0xC9);
			// XOR A; LD B,A; IM 1; EI; HALT; INC B; JR -5
			Run(0x8000, 5, 0xAF, 0x47, 0xED, 0x56, 0xFB, 0x76, 0x04, 0x18, 0xFB);
			for (int i = 0; i < 1000; i++)
			{
				cpu.ExecuteInstruction();
			}
			Assert.Equal(0x8005, cpu.PC);
			Assert.True(cpu.halted);
			Emulator.Update();
			Assert.Equal(0x38, cpu.PC);
			Assert.Equal(0x8006, cpu.ReadWord(cpu.SP));
			Assert.Equal(0x8006, cpu.callStack[cpu.callStack.Count - 1].ReturnAddress);
			Assert.False(cpu.iff1);
			Assert.Equal(13, cpu.cycles);
			for (int i = 0; i < 3; i++)
			{
				Emulator.Update();
			}
			Assert.Equal(3, cpu.A);
			Assert.Equal(3, cpu.B);
			Assert.Equal(0x38, cpu.PC);
		}

		/// <summary>
		/// IM 2 through the vector at I*256+255; the line interrupt (Next registers 0x22/0x23) with
		/// the frame interrupt switched off.
		/// </summary>
		[Fact]
		public void Im2AndLineInterrupts()
		{
			Z80 cpu = Machine.Fresh();
			Machine.Load(0x90FF, 0x00, 0xA0);
			Machine.Load(0xA000, 0x3C, 0xFB, 0xC9);
			// LD A,90h; LD I,A; XOR A; IM 2; EI; HALT; JR -4
			Run(0x8000, 4, 0x3E, 0x90, 0xED, 0x47, 0xAF, 0xED, 0x5E, 0xFB, 0x76, 0x18, 0xFC);
			Emulator.Update();
			Assert.Equal(0xA000, cpu.PC);
			Assert.Equal(19, cpu.cycles);
			// NEXTREG 22h,06h; NEXTREG 23h,64h: line 100, no frame interrupt
			Run(0x8000, 2, 0xED, 0x91, 0x22, 0x06, 0xED, 0x91, 0x23, 0x64, 0xFB, 0x76, 0x18, 0xFC);
			Assert.Equal(6, cpu.GetNextReg(0x22, false));
			Emulator.breakpoints[0xA000] = 1;
			Emulator.Update();
			Assert.True(Emulator.IsDebug);
			Assert.Equal(100, VideoMemory.RasterLine);
			Assert.Equal(0x86, cpu.GetNextReg(0x22, false));
			Emulator.breakpoints[0xA000] = 0;
			Emulator.debugger.ResumeExecution();
			Emulator.Update();
			Emulator.Update();
			Assert.Equal(0x8009, cpu.PC);
			Assert.Equal(2, cpu.A);
		}

		/// <summary>
		/// A frame of NOPs: 312 lines of 224 T-states times the speed from Next register 0x07.
		/// </summary>
		[Fact]
		public void FrameLengthFollowsCpuSpeed()
		{
			Z80 cpu = Machine.Fresh();
			cpu.SetNextReg(0x50, 20, false, false);
			cpu.SetNextReg(0x51, 21, false, false);
			Emulator.Update();
			Assert.Equal(312 * 224 / 4, cpu.PC);
			Assert.Equal(0, cpu.cycles);
			Assert.False(Emulator.GetTurboMode());
			cpu.SetNextReg(0x07, 1, false, false);
			Assert.Equal(2, cpu.cpuSpeedMultiplier);
			Emulator.Update();
			Assert.Equal(3 * 312 * 224 / 4, cpu.PC);
			PluginHost host = new PluginHost();
			host.SetGlobal(eGlobal.MAIN_CPU_SPEED, true);
			Assert.Equal(true, host.GetGlobal(eGlobal.MAIN_CPU_SPEED));
			Assert.Equal(3, cpu.GetNextReg(0x07, false) & 3);
			Emulator.Update();
			Assert.Equal((11 * 312 * 224 / 4) & 0xFFFF, cpu.PC);
			AppState.fastMode = true;
			Assert.Equal(true, host.GetGlobal(eGlobal.FASTFORWARD_MODE));
			AppState.fastMode = false;
			AppState.speedMultiplier = 4;
			Emulator.ApplyChanges();
			Assert.Equal(4, cpu.cpuSpeedMultiplier);
		}

		[Fact]
		public void BreakpointsStopTheRun()
		{
			Z80 cpu = Machine.Fresh();
			Machine.Load(0x8000);
			Emulator.breakpoints[0x8005] = 1;
			Emulator.physicalBreakpoints[4 * 8192 + 0x10] = 1;
			Emulator.breakWrites[0x9000] = 1;
			Emulator.breakReads[0x9001] = 1;
			try
			{
				Emulator.Update();
				Assert.True(Emulator.IsDebug);
				Assert.Equal(0x8005, Emulator.breakAddress);
				Assert.Equal(0x8005, cpu.PC);
				Emulator.Update();
				Assert.Equal(0x8005, cpu.PC);
				Emulator.debugger.ResumeExecution();
				Emulator.Update();
				Assert.True(Emulator.IsDebug);
				Assert.Equal(0x8010, cpu.PC);
				// LD (9000h),A; LD A,(9001h): each stops after its access, but not with DebugOn off
				Machine.Load(0x8020, 0x32, 0x00, 0x90, 0x3A, 0x01, 0x90);
				Emulator.debugger.ResumeExecution();
				Emulator.Update();
				Assert.True(Emulator.IsDebug);
				Assert.Equal(0x8023, cpu.PC);
				Emulator.debugger.ResumeExecution();
				Emulator.Update();
				Assert.True(Emulator.IsDebug);
				Assert.Equal(0x8026, cpu.PC);
				Emulator.DebugOn = false;
				cpu.PC = 0x8020;
				Emulator.debugger.ResumeExecution();
				Emulator.Update();
				Assert.False(Emulator.IsDebug);
			}
			finally
			{
				Emulator.DebugOn = true;
			}
		}
	}
}
