using System;
using OpenTK.Input;
using App.Config;
using Decoding;

namespace App.Core
{
	/// <summary>
	/// Routes host keys to the plug-ins' key hooks, the debugger and the emulated keyboard.
	/// </summary>
	public static class InputDispatcher
	{
		public enum KeySource
		{
			Window,
			Plugin
		}

		/// <summary>
		/// The 8 half-rows of 5 keys in port 0xFE's order, row 0 (address bit 8) first; C is CAPS
		/// SHIFT and S is SYMBOL SHIFT (typed characters are lower case, so they never match them).
		/// </summary>
		private const string Matrix = "Czxcvasdfgqwert1234509876poiuy\rlkjh Smnb";

		/// <summary>
		/// Characters typed with SYMBOL SHIFT, and the key each goes with.
		/// </summary>
		private const string Symbols = "!\"£$%^&*(),<.>/?;:'@#-_+=";
		private const string SymbolKeys = "1px45h6b89nrmtvcoz723j0kl";

		private const long CapsShift = 1L, SymbolShift = 1L << 36;

		/// <summary>
		/// The matrix keys each host key holds down, and all of them together.
		/// </summary>
		private static readonly long[] held = new long[256];
		private static long matrix;

		public static void KeyDown(Key key, char character, bool shift, bool ctrl, bool alt, KeySource source)
		{
			if (PluginManager.KeyPressed((ctrl ? StringDecryptor.CtrlPrefix() : "") + (shift ? StringDecryptor.ShiftPrefix() : "") + (alt ? StringDecryptor.AltPrefix() : "") + key))
			{
				return;
			}
			if (key == Key.F1)
			{
				if (Emulator.IsDebug)
				{
					Emulator.debugger.ResumeExecution();
				}
				else
				{
					Emulator.DebugRequest = true;
				}
				return;
			}
			if (Emulator.IsDebug)
			{
				DebuggerKey(key, character, shift, ctrl);
				return;
			}
			held[(int)key] = Combination(key, character);
			Update();
		}

		public static void KeyUp(Key key, char character, bool shift, bool ctrl, bool alt, KeySource source)
		{
			held[(int)key] = 0;
			Update();
		}

		/// <summary>
		/// F7 steps, F8 steps over, Shift+F8 steps out, F4 runs to the cursor, Ctrl+F8 toggles a
		/// breakpoint (with Shift a logical one); the cursor keys move the listing and the rest
		/// edit the command line.
		/// </summary>
		private static void DebuggerKey(Key key, char character, bool shift, bool ctrl)
		{
			switch (key)
			{
				case Key.Up: Emulator.keyUp = true; break;
				case Key.Down: Emulator.keyDown = true; break;
				case Key.PageUp: Emulator.keyPageUp = true; break;
				case Key.PageDown: Emulator.keyPageDown = true; break;
				case Key.F4: Emulator.runToCursor = true; break;
				case Key.F7: Emulator.singleStep = true; break;
				case Key.F8:
					if (ctrl && shift)
					{
						Emulator.toggleLogicalBreakpoint = true;
					}
					else if (ctrl)
					{
						Emulator.toggleBreakpoint = true;
					}
					else if (shift)
					{
						Emulator.stepOut = true;
					}
					else
					{
						Emulator.stepOver = true;
					}
					break;
				default: Emulator.debugger.HandleKeyInput(key, character); break;
			}
		}

		/// <summary>
		/// Shift is CAPS SHIFT and Ctrl SYMBOL SHIFT; the Next's extra keys are their key
		/// combinations, and symbols typed on the host are SYMBOL SHIFT with their key.
		/// </summary>
		private static long Combination(Key key, char character)
		{
			switch (key)
			{
				case Key.ShiftLeft: case Key.ShiftRight: return Keys("C");
				case Key.ControlLeft: case Key.ControlRight: return Keys("S");
				case Key.Left: return Keys("C5");
				case Key.Down: return Keys("C6");
				case Key.Up: return Keys("C7");
				case Key.Right: return Keys("C8");
				case Key.Escape: return Keys("C ");
				case Key.CapsLock: return Keys("C2");
			}
			char c = char.ToLowerInvariant(character);
			int symbol = Symbols.IndexOf(c);
			if (symbol >= 0)
			{
				return Keys("S" + SymbolKeys[symbol]);
			}
			if (c == '\b')
			{
				return Keys("C0");
			}
			if (c == '\t')
			{
				return Keys("CS");
			}
			return Keys(c.ToString());
		}

		private static long Keys(string keys)
		{
			long mask = 0;
			foreach (char c in keys)
			{
				int index = Matrix.IndexOf(c);
				if (index >= 0)
				{
					mask |= 1L << index;
				}
			}
			return mask;
		}

		/// <summary>
		/// While a symbol is held, the host's Shift and Ctrl keys drop out so they do not change it.
		/// </summary>
		private static void Update()
		{
			long keys = 0, modifiers = 0;
			for (int i = 0; i < held.Length; i++)
			{
				if (i >= (int)Key.ShiftLeft && i <= (int)Key.ControlRight)
				{
					modifiers |= held[i];
				}
				else
				{
					keys |= held[i];
				}
			}
			matrix = (keys & SymbolShift) != 0 ? keys : keys | modifiers;
		}

		/// <summary>
		/// The keyboard half-rows (port 0xFE), the joysticks and the mouse.
		/// </summary>
		public static bool ReadPort(int port, ref int value)
		{
			if ((port & 1) == 0)
			{
				// each 0 bit of the high byte selects a half-row; pressed keys read 0
				int pressed = 0;
				for (int row = 0; row < 8; row++)
				{
					if ((port & (0x100 << row)) == 0)
					{
						pressed |= (int)(matrix >> (row * 5)) & 0x1F;
					}
				}
				value = ~pressed & 0xFF;
				return true;
			}
			if (port == 0xFBDF)
			{
				value = AppState.mouseDeltaX & 0xFF;
				return true;
			}
			if (port == 0xFFDF)
			{
				value = AppState.mouseDeltaY & 0xFF;
				return true;
			}
			if (port == 0xFADF)
			{
				// buttons read 0 when pressed: bit 0 right, bit 1 left, bit 2 middle; the wheel in bits 4-7
				int wheel = AppState.mouse != null ? AppState.mouse.GetWheel() : 0;
				value = wheel << 4 | 0x0F & ~(AppState.MouseRight | AppState.MouseLeft << 1 | AppState.MouseMiddle << 2);
				return true;
			}
			if ((port & 0xFF) == 0x1F || (port & 0xFF) == 0x37)
			{
				WindowHints first = WindowHints.None, second = WindowHints.None;
				if (AppState.joysticks != null)
				{
					AppState.joysticks.ReadPlayers(out first, out second);
				}
				value = (int)((port & 0xFF) == 0x1F ? first : second) & 0xFF;
				return true;
			}
			return false;
		}

		public static void ReleaseAll()
		{
			Array.Clear(AppState.KeyStates, 0, AppState.KeyStates.Length);
			Array.Clear(held, 0, held.Length);
			matrix = 0;
		}
	}
}
