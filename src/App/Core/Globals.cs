/*
 * Holds small helpers for console output and file reading, the window icon bytes, and Globals,
 * which hands out zeroed unmanaged blocks and keeps the plug-in hook tables. Emulator and
 * PluginManager look up these tables per port, address, register or key command.
 */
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
			// With no arguments the format is written as it stands, so braces in it are never
			// parsed as placeholders.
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

}

/// <summary>
/// Unmanaged buffers for VideoMemory and the plug-in hook tables.
/// </summary>
public static class Globals
{
	public static IntPtr Alloc(int bytes)
	{
		IntPtr block = Marshal.AllocHGlobal(bytes);
		unsafe
		{
			// AllocHGlobal leaves the block's contents undefined, so it is filled with 0 over its
			// full length before being returned.
			Z80.Fill((byte*)block.ToPointer(), 0, bytes);
		}
		return block;
	}

	public static void Free(IntPtr block)
	{
		Marshal.FreeHGlobal(block);
	}

	/// <summary>
	/// Indexed by 16-bit port or address; a null entry means nothing is hooked there, as RunFrame
	/// checks for ExecuteHooks before calling PluginManager.Write.
	/// </summary>
	public static List<PluginInfo>[] PortWriteHooks = new List<PluginInfo>[65536];
	public static List<PluginInfo>[] PortReadHooks = new List<PluginInfo>[65536];
	public static List<PluginInfo>[] MemoryWriteHooks = new List<PluginInfo>[65536];
	public static List<PluginInfo>[] MemoryReadHooks = new List<PluginInfo>[65536];
	public static List<PluginInfo>[] NextRegWriteHooks = new List<PluginInfo>[256];
	public static List<PluginInfo>[] NextRegReadHooks = new List<PluginInfo>[256];
	public static List<PluginInfo>[] ExecuteHooks = new List<PluginInfo>[65536];
	/// <summary>
	/// Keyed by the command string PluginManager.KeyPressed normalizes, such as "c-s-f".
	/// </summary>
	public static Dictionary<string, List<PluginInfo>> KeyHooks = new Dictionary<string, List<PluginInfo>>();
}
