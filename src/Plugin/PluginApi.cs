using System;
using System.Collections.Generic;

namespace Plugin
{
	/// <summary>
	/// What the emulator offers a plug-in: memory, registers, ports, Next registers, the debugger,
	/// sprites, the copper, palettes, globals, files and named functions.
	/// </summary>
	public unsafe interface iCSpect
	{
		byte GetNextRegister(byte num);
		void SetNextRegister(byte num, byte val);
		byte InPort(UInt16 port);
		void OutPort(UInt16 port, byte val);
		byte[] Peek(UInt16 addr, int num);
		byte Peek(UInt16 addr);
		byte[] PeekPhysical(int addr, int num);
		byte PeekPhysical(int addr);
		byte[] PeekSprite(int addr, int num, byte[] data = null);
		void Poke(UInt16 addr, byte[] values);
		void Poke(UInt16 addr, byte b);
		void PokePhysical(int addr, byte[] values);
		void PokePhysical(int addr, byte b);
		void PokeSprite(int addr, byte[] values);
		Z80Regs GetRegs();
		void SetRegs(Z80Regs regs);
		int Debugger(eDebugCommand command, int extra = 0);
		DissassemblyLine DissasembleMemory(int c, bool symbolic);
		string LookUpSymbol(int addr);
		SSprite GetSprite(int index);
		void SetSprite(int index, SSprite sprite);
		byte CopperRead(int idx);
		void CopperWrite(int idx, byte bin);
		bool CopperIsWritten(int idx);
		object GetGlobal(eGlobal global);
		bool SetGlobal(eGlobal global, object value);
		UInt32 GetColour(int colour, int offset);
		void SetColour(int colour, int offset, int argb);
		UInt32* Get32BITColours();
		byte[] LoadFile(string name);
		object Execute(string cmdline, params object[] args);
	}

	/// <summary>
	/// A plug-in: Init returns the ports, addresses, registers and keys it hooks, each with an id
	/// handed back on every call. Read answers a read hook when it sets isvalid; Write sees a write
	/// hook (true takes the write over) or an execute hook (the opcode about to run); KeyPressed
	/// the key ones (true takes the key).
	/// </summary>
	public interface iPlugin
	{
		List<sIO> Init(iCSpect host);
		void Tick();
		void OSTick();
		void Quit();
		void Reset();
		byte Read(eAccess type, int address, int id, out bool isvalid);
		bool Write(eAccess type, int address, int id, byte value);
		bool KeyPressed(int id);
	}

	public class sIO
	{
		public eAccess Type;
		public int Port;
		public string CMD;
		public int ID;
		public int Priority;

		public sIO(int port, eAccess type, int id = 0, int priority = 0)
		{
			Port = port;
			Type = type;
			ID = id;
			Priority = priority;
		}

		public sIO(string cmd, eAccess type, int id = 0, int priority = 0)
		{
			CMD = cmd;
			Type = type;
			ID = id;
			Priority = priority;
		}
	}

	public enum eAccess
	{
		Port_Write,
		Port_Read,
		Memory_Write,
		Memory_Read,
		NextReg_Write,
		NextReg_Read,
		Memory_EXE,
		KeyPress
	}

	public enum eDebugCommand
	{
		QUERY_DEBUG,
		SET_DEBUG,
		QUERY_BREAK,
		STEP,
		AUTO,
		STEP_INTO,
		RUN_TO,
		STEP_OVER,
		SET_BREAK_PC,
		CLEAR_BREAK_PC,
		QUERY_BREAK_PC,
		SET_BREAK_PHYS,
		CLEAR_BREAK_PHYS,
		QUERY_BREAK_PHYS,
		SET_BREAK_WRITE,
		CLEAR_BREAK_WRITE,
		QUERY_BREAK_WRITE,
		SET_BREAK_READ,
		CLEAR_BREAK_READ,
		QUERY_BREAK_READ,
		CLEAR_ALL
	}

	public enum eGlobal
	{
		FASTFORWARD_MODE,
		INSTANTLOAD_MODE,
		SDHOSTROOT,
		UART_OVER_TCP_IP,
		ISSIM_SPECTRUM,
		UART_RAWMODE,
		UART_LOCKVIA_MODE,
		UART_PAUSE,
		MAIN_CPU_SPEED,
		USE_DXGI,
		SDCARD_READONLY,
		SDCARD_CONSOLE,
		VERTICAL_SCALING,
		HORIZONTAL_SCALING,
		HOST_OS,
		UART_RX_OUTPUT,
		UART_TX_OUTPUT,
		UART_TCP_CONNECTED,
		BASE_PATH,
		UART_UDP_LOCALPORT,
		UART_UDP_REMOTEPORT,
		CLUT_8BIT,
		CLUT_9BIT,
		CLUT_AY,
		CLUT_8BIT_BRIGHT,
		DXGI_ZCOLOUR_MODE,
		MEMORY_BANK_0,
		MEMORY_BANK_1,
		CLUT_TABLE,
		NXRGB_TABLE,
		AY_TABLE
	}

	public class Z80Regs
	{
		public UInt16 AF, BC, DE, HL;
		public UInt16 _AF, _BC, _DE, _HL;
		public UInt16 IX, IY, PC, SP;
		public byte R, I, IM;
		public bool IFF1, IFF2;
	}

	/// <summary>
	/// One hardware sprite's attributes: position (9 bits), palette offset, mirror and rotate,
	/// visibility, pattern (name, N6), 4-bit patterns (H), unified anchor (T) and scaling (0-3
	/// for 1x-8x), decoded from the attribute bytes attr0..attr4. A relative sprite (attr3 bit 6
	/// and attr4 bits 7-6 = 01) holds signed x and y offsets from its anchor.
	/// </summary>
	public struct SSprite
	{
		public int x;
		public int y;
		public byte paloff;
		public bool xmirror;
		public bool ymirror;
		public bool rotate;
		public bool visible;
		public byte name;
		public bool H;
		public bool N6;
		public byte T;
		public byte xscale;
		public byte yscale;
		public byte attr0, attr1, attr2, attr3, attr4;
	}

	public class DissassemblyLine
	{
		public string line;
		public int TStates1;
		public int TStates2;
		public int bytes;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class Function : Attribute
	{
		public string Name;
		public string Title;
		public string Tag;

		public Function(string name, string title, string tag)
		{
			Name = name;
			Title = title;
			Tag = tag;
		}
	}

	public interface IFileIO
	{
		string GetName(int h);
		int FindFreeHandle();
		int SetFileHandle(System.IO.Stream s, string name);
		bool IsOpen(int h);
		long GetLength(int h);
		int Open(string path, System.IO.FileMode fm, System.IO.FileAccess fa, System.IO.FileShare share);
		bool Close(int h);
		void CloseAll();
		int Read(int h, byte[] buffer, int offset, int count);
		int Write(int h, byte[] buffer, int offset, int count);
		long Seek(int h, long offset, System.IO.SeekOrigin origin);
		long GetPosition(int h);
		bool Exists(string path);
		string[] GetFiles(string path);
		void FlushToDisk();
	}
}
