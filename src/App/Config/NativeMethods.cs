/*
 * Calls Win32 through P/Invoke: LoadLibrary probes whether a DLL loads, and GetMonitorInfo pairs
 * MonitorFromWindow with GetMonitorInfoA to fill a MonitorInfo for a window's monitor. The structs
 * use explicit offsets to match the native layouts.
 */
using System;
using System.Runtime.InteropServices;
using Decoding;

namespace App.Config
{
	public class NativeMethods
	{
		[DllImport("kernel32.dll")]
		public static extern IntPtr LoadLibrary(string dllName);

		[DllImport("User32.dll")]
		public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

		[DllImport("User32.dll")]
		public static extern bool GetMonitorInfoA(IntPtr hMonitor, IntPtr lpmi);

		public bool HasSoundLibrary()
		{
			return !(LoadLibrary(StringDecryptor.Text15()) == System.IntPtr.Zero);
		}

		public static unsafe MonitorInfo GetMonitorInfo(IntPtr window)
		{
			// Flags 0 is MONITOR_DEFAULTTONULL, so a window that is on no monitor yields a null
			// handle.
			IntPtr monitor = NativeMethods.MonitorFromWindow(window, 0U);
			MonitorInfo info = default(MonitorInfo);
			// This gives 72 bytes, the MONITORINFOEXA size, so the device name field is filled
			// too.
			info.Size = (uint)sizeof(MonitorInfo);
			// info is a stack local, so its address stays fixed for the call without pinning.
			IntPtr infoPointer = (IntPtr)((void*)(&info));
			GetMonitorInfoA(monitor, infoPointer);
			return info;
		}

		[StructLayout(LayoutKind.Explicit, Size = 16)]
		public struct MonitorRect
		{
			[FieldOffset(0)]
			public int Left;

			[FieldOffset(4)]
			public int Top;

			[FieldOffset(8)]
			public int Right;

			[FieldOffset(12)]
			public int Bottom;
		}

		[StructLayout(LayoutKind.Explicit)]
		public unsafe struct MonitorInfo
		{
			[FieldOffset(0)]
			public uint Size;

			[FieldOffset(4)]
			public MonitorRect Monitor;

			[FieldOffset(20)]
			public MonitorRect Work;

			[FieldOffset(36)]
			public uint Flags;

			[FieldOffset(40)]
			public fixed byte DeviceName[32];
		}

		[StructLayout(LayoutKind.Explicit)]
		public struct WindowInfo
		{
			[FieldOffset(0)]
			public uint Size;

			[FieldOffset(4)]
			public MonitorRect Window;

			[FieldOffset(20)]
			public MonitorRect Client;

			[FieldOffset(36)]
			public uint Style;
		}
	}
}
