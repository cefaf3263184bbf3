/*
 * Declares the contracts between the application and its host: a window that draws textures and
 * quads and exposes its native surface through nativeHandle, plus mouse, joystick and byte-stream
 * input devices, and the flag enums they exchange. NativeEventHeader gives raw events a fixed
 * 512-byte binary layout. The file holds declarations only, with no behaviour.
 */
using System;
using System.Runtime.InteropServices;

using OpenTK;
using OpenTK.Input;
using App.Config;

namespace App.Core
{
	/// <summary>
	/// Pack = 1 removes all padding, so each offset is the running sum of field sizes: Reserved
	/// starts at 18 and Checksum at 508, for 512 bytes in all. The fixed buffers make the struct
	/// unsafe.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public unsafe struct NativeEventHeader
	{
		public fixed byte Header[4];

		public fixed byte Payload[4];

		public byte Kind;

		public byte Flags;

		/// <summary>
		/// This field is one byte because InputModifiers is based on byte; widening that enum's
		/// base type would shift every later offset.
		/// </summary>
		public InputModifiers Modifiers;

		public byte Button;

		public ushort X;

		public ushort Y;

		public ushort Width;

		public fixed byte Reserved[112];

		public byte Status;

		public byte Channel;

		public byte Sequence;

		public byte Device;

		public byte Timestamp;

		public byte Source;

		public byte Target;

		public byte Mode;

		public byte Index;

		public byte Group;

		public ushort Code;

		public byte Level;

		public byte Reason;

		public uint Length;

		public short OffsetX;

		public short OffsetY;

		/// <summary>
		/// F is based on byte, so Extra occupies the single byte at offset 152.
		/// </summary>
		public F Extra;

		public byte Count;

		public uint Capacity;

		public byte Layer;

		public fixed byte Trailer[349];

		public uint Checksum;
	}

	public interface IWindow
	{
		void SetVisible(bool visible);

		bool IsExiting();

		int ClientWidth();

		int ClientHeight();

		IWindowSurface nativeHandle();

		void VSync(VSyncMode mode);

		string Title { get; }

		void ProcessEvents();

		void SaveLayout();

		void RestoreLayout();

		void Initialise(int width, int height);

		void EnterFullScreen(int mode = 0);

		void FullScreenReset();

		void Clear(uint colour);

		void UpdateVSync(float frameRate);

		void flushTextures();

		void Refresh();

		IFrameSource newTexture(int width, int height, uint[] pixels = null);

		void DrawTexture(float x, float y, float width, float height, uint colour = uint.MaxValue, int angle = 0);

		void DrawTextureCentered(float x, float y, float width, float height, uint colour = uint.MaxValue, int angle = 0);

		void DrawQuad(float x, float y, float width, float height, float left, float top, float right, float bottom, uint colour = uint.MaxValue, int angle = 0);
	}
	/// <summary>
	/// The OS window as Main and the mouse back ends see it.
	/// </summary>
	public interface IWindowSurface
	{
		int X { get; set; }

		int Y { get; set; }

		int Width { get; }

		int Height { get; }

		bool CursorVisible { get; set; }

		bool Focused { get; }

		string Title { get; set; }

		void ToScreenPoint(int clientX, int clientY, out int screenX, out int screenY);

		bool HasMoved();

		void ProcessEvents(bool retainEvents);
	}

	/// <summary>
	/// A host mouse; the buttons are SyncOptions Wait (left), Flush (right) and Discard (middle).
	/// </summary>
	public interface InputDevice
	{
		int Initialize();

		void Shutdown();

		void GetCursorPosition(out int x, out int y);

		SyncOptions GetButtons();

		bool IsCursorInTitleBar();

		void SetCursorPosition(int x, int y);

		int GetWheel();
	}

	public enum F : byte
	{
		None
	}

	public delegate void StatusHandler(int index);

	public interface IJoystickSource
	{
		void AddConnectedHandler(JoystickChangedHandler handler);

		void AddDisconnectedHandler(StatusHandler handler);

		void Poll();

		void ReadPlayers(out WindowHints player1, out WindowHints player2);
	}

	[Flags]
	public enum WindowHints
	{
		None = 0,
		/// <summary>
		/// The members are listed out of order, but each is a distinct bit, so any combination is
		/// unambiguous.
		/// </summary>
		Resizable = 8,
		Decorated = 4,
		Floating = 2,
		Visible = 1,
		Focused = 0x10,
		Maximized = 0x20,
		Transparent = 0x40,
		Topmost = 0x80,
		AutoIconify = 0x100,
		CenterCursor = 0x200,
		Focusable = 0x400,
		Vsync = 0x800
	}

	public delegate void JoystickChangedHandler(int index, JoystickCapabilities capabilities);

	/// <summary>
	/// The bits match ModifierKeys up to CapsLock, but NumLock and Repeat sit at 0x40 and 0x80 here
	/// and at 0x20 and 0x40 there. A direct cast between the two types therefore does not carry
	/// those keys across.
	/// </summary>
	[Flags]
	public enum InputModifiers : byte
	{
		Shift = 1,
		Control = 2,
		Alt = 4,
		Super = 8,
		CapsLock = 0x10,
		NumLock = 0x40,
		Repeat = 0x80
	}

	internal delegate void TextAppendHandler(System.Text.StringBuilder text, bool newLine);

	[Flags]
	internal enum RenderHints
	{
		/// <summary>
		/// None is 1 rather than 0, so it is a settable bit like the others: None | Vsync is 5.
		/// </summary>
		None = 1,
		Antialias = 2,
		Vsync = 4
	}

	public interface IInputDevice
	{
		void SetPortName(string name);

		bool IsConnected();

		int ReadByte();

		void WriteByte(byte value);

		void WriteString(string text);

		int BytesWaiting();

		void Rumble(byte strength);

		void Reset();

		void Poll();
	}
	/// <summary>
	/// The values ascend Trace &lt; Debug &lt; Warning, so a numeric comparison orders the levels.
	/// </summary>
	public enum LogLevel
	{
		Trace = 0,
		Debug = 1,
		Warning = 2
	}
}
