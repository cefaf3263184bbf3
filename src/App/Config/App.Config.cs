/*
 * Declares option enums, a four-int struct and two contracts, a register-based byte sink and a
 * pixel frame source, used by the rest of the program. There is no logic here, so the member
 * values themselves are what matters and must stay fixed wherever they are stored or cast.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Config
{
	public delegate ushort[] IndexProvider();

	/// <summary>
	/// Each member is a distinct bit, so Wait | Flush is 3 and None (0) means no bit is set.
	/// </summary>
	[Flags]
	public enum SyncOptions
	{
		None = 0,
		Wait = 1,
		Flush = 2,
		Discard = 4
	}

	public enum ResultCode
	{
		Success,
		Pending,
		/// <summary>
		/// Failed is -1 while Success and Pending take the implicit 0 and 1, so only Failed is
		/// below zero.
		/// </summary>
		Failed = -1
	}

	public enum ScrollDirection
	{
		None,
		Up,
		Down
	}

	public enum BufferUsage
	{
		Unset = 0,
		StaticDraw = 1073741824,
		DynamicDraw = 536870912,
		StreamDraw = 268435456,
		ReadOnly = 134217728,
		Persistent = 1895825408
	}

	public enum CursorShape
	{
		Arrow = 0,
		Text = 1,
		Crosshair = 2,
		Hand = 3,
		ResizeH = 4,
		ResizeV = 5
	}

	public interface IBufferSink
	{
		byte[] Bytes();

		void Bytes(byte[] value);

		void SetOutput(byte[] buffer, int sampleRate);

		void WriteRegister(int register, byte value);

		byte ReadRegister(int register);

		void RenderSample(int position);

		void Flush();

		void SetStereoMode(ChannelId mode);

		void Reset();
	}

	public enum WindowState
	{
		Normal = 0,
		Minimized = 1,
		Maximized = 2,
		Fullscreen = 3,
		Hidden = 4
	}

	[Flags]
	public enum ModifierKeys
	{
		Shift = 1,
		Control = 2,
		Alt = 4,
		Super = 8,
		CapsLock = 0x10,
		NumLock = 0x20,
		Repeat = 0x40,
		Synthetic = 0x80
	}

	/// <summary>
	/// The explicit offsets place the four ints back to back, giving a 16-byte struct.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct IntQuad
	{
		[FieldOffset(0)]
		public int First;

		[FieldOffset(4)]
		public int Second;

		[FieldOffset(8)]
		public int Third;

		[FieldOffset(12)]
		public int Fourth;
	}

	public interface IFrameSource
	{
		int GetWidth();

		int GetHeight();

		void Load(uint[] pixels);

		void Upload(IntPtr pixels);

		void Bind(int unit = 0);

		void Dispose();
	}

	public enum ButtonAction
	{
		Idle = 0,
		Pressed = 1,
		Held = 2,
		Released = 3,
		Tapped = 4,
		Dragged = 5,
		Cancelled = 6
	}
}
