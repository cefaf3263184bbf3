using System;
using OpenTK.Input;
using App.Config;

namespace App.Core
{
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

		public static bool WritePort(int port, int value)
		{
			return false;
		}

		public static bool ReadPort(int port, bool live, ref int value)
		{
			return false;
		}

		public static bool WriteNextReg(int reg, int value)
		{
			return false;
		}

		public static bool ReadNextReg(int reg, ref int value)
		{
			return false;
		}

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
}
