using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using OpenTK.Input;
using App.Config;
using App.Core;

namespace App.Core
{
	public static class Logger
	{
		public static void WriteLine(string format, params object[] args)
		{
			Console.Out.WriteLine(args == null || args.Length == 0 ? format : string.Format(format, args));
		}

		public static void Flush()
		{
			Console.Out.Flush();
		}
	}

	public static class FileHelper
	{
		public static string ReadAllText(string path)
		{
			return File.ReadAllText(path);
		}
	}

	/// <summary>
	/// The window icon: a blank placeholder.
	/// </summary>
	public static class IconData
	{
		public static byte[] IconBytes = new byte[] { 0x00, 0x00, 0x01, 0x00, 0x01, 0x00, 0x01, 0x01, 0x00, 0x00, 0x01, 0x00, 0x20, 0x00, 0x30, 0x00, 0x00, 0x00, 0x16, 0x00, 0x00, 0x00, 0x28, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x02, 0x00, 0x00, 0x00, 0x01, 0x00, 0x20, 0x00, 0x00, 0x00, 0x00, 0x00, 0x08, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
	}

	/// <summary>
	/// The ROM image: a blank placeholder.
	/// </summary>
	public static class Bootstrap
	{
		public static byte[] Rom = new byte[16384];
	}

	/// <summary>
	/// Draws the emulated display one raster line at a time into VideoMemory's active plane.
	/// </summary>
	public static class Emulation
	{
		public static readonly uint[] UlaColours = new uint[]
		{
			0xFF000000, 0xFF0000D7, 0xFFD70000, 0xFFD700D7, 0xFF00D700, 0xFF00D7D7, 0xFFD7D700, 0xFFD7D7D7,
			0xFF000000, 0xFF0000FF, 0xFFFF0000, 0xFFFF00FF, 0xFF00FF00, 0xFF00FFFF, 0xFFFFFF00, 0xFFFFFFFF
		};

		public static unsafe void RenderScanline(int line, bool threaded)
		{
			uint* plane = VideoMemory.GetActivePlane();
			int row = line - 32;
			if (plane == null || row < 0 || row >= 256)
			{
				return;
			}
			uint* pixels = plane + row * 640;
			uint colour = UlaColours[Emulator.cpu.border];
			for (int x = 0; x < 640; x++)
			{
				pixels[x] = colour;
			}
		}
	}

	/// <summary>
	/// Routes host keys to the emulated keyboard and the debugger.
	/// </summary>
	public static class InputDispatcher
	{
		public enum KeySource
		{
			Window,
			Plugin
		}

		public static void KeyDown(Key key, char character, bool shift, bool ctrl, bool alt, KeySource source)
		{
		}

		public static void KeyUp(Key key, char character, bool shift, bool ctrl, bool alt, KeySource source)
		{
		}

		public static void ReleaseAll()
		{
			Array.Clear(AppState.KeyStates, 0, AppState.KeyStates.Length);
		}
	}

	/// <summary>
	/// The Next's DMA.
	/// </summary>
	public class Dma
	{
		public int Step(int maxUnits)
		{
			return 0;
		}
	}
}

/// <summary>
/// Unmanaged buffers for VideoMemory and the plug-in hook tables.
/// </summary>
public static class D
{
	public static IntPtr A(int bytes)
	{
		IntPtr block = Marshal.AllocHGlobal(bytes);
		unsafe
		{
			Z80.Fill((byte*)block.ToPointer(), 0, bytes);
		}
		return block;
	}

	public static void A(IntPtr block)
	{
		Marshal.FreeHGlobal(block);
	}

	public static List<PluginInfo>[] aku = new List<PluginInfo>[65536];
	public static List<PluginInfo>[] akv = new List<PluginInfo>[65536];
	public static List<PluginInfo>[] akw = new List<PluginInfo>[65536];
	public static List<PluginInfo>[] akx = new List<PluginInfo>[65536];
	public static List<PluginInfo>[] aky = new List<PluginInfo>[256];
	public static List<PluginInfo>[] akz = new List<PluginInfo>[256];
	public static List<PluginInfo>[] ala = new List<PluginInfo>[65536];
	public static Dictionary<string, List<PluginInfo>> alb = new Dictionary<string, List<PluginInfo>>();
}
