using System;
using OpenTK.Input;
using App.Config;

namespace App.Core
{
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

		/// <summary>
		/// The keyboard half-rows (port 0xFE), the joysticks and the mouse.
		/// </summary>
		public static bool ReadPort(int port, ref int value)
		{
			return false;
		}

		public static void ReleaseAll()
		{
			Array.Clear(AppState.KeyStates, 0, AppState.KeyStates.Length);
		}
	}
}
