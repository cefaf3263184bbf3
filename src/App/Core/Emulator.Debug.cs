using System;
using App.Config;

namespace App.Core
{
	public static partial class Emulator
	{
		private static bool debuggerShown;
		private static bool overlayOption, captureOption, debugOption;

		/// <summary>
		/// A frame while the machine is stopped in the debugger: the pending debugger actions, then
		/// the debugger screen, copied into a row buffer for Main's overlay. Update keeps a frame
		/// block as the active plane meanwhile, so stepping and the screen preview render into it.
		/// While shown, the debugger's own reads and writes pass the memory breakpoints and the
		/// mouse is not captured.
		/// </summary>
		private static unsafe void DebugFrame()
		{
			if (!debuggerShown)
			{
				overlayOption = AppState.UISteamProfile;
				captureOption = AppState.MouseCaptureDisabled;
				debugOption = DebugOn;
				AppState.mouseCaptured = false;
				debuggerShown = true;
			}
			AppState.UISteamProfile = true;
			AppState.MouseCaptureDisabled = true;
			DebugOn = false;
			debugger.HandleHeldKeys();
			debugger.RenderFrame();
			IntPtr buffer = VideoMemory.AcquireRowBuffer();
			uint* target = (uint*)buffer.ToPointer();
			for (int y = 0; y < VideoMemory.BufferHeight; y++)
			{
				uint* source = VideoMemory.DebuggerScreen + y * VideoMemory.ViewWidth;
				for (int x = 0; x < VideoMemory.BufferWidth; x++)
				{
					*target++ = source[x];
				}
			}
			VideoMemory.ReleaseRowBuffer(buffer);
		}
	}
}
