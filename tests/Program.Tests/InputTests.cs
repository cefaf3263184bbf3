/*
 * Host keys, mouse state and plugin key hooks are fed in through the same entry points the window
 * uses. The result is read back by running LD BC,port and IN A,(C) on the emulated CPU, so each
 * assertion is the byte a program would see. On keyboard ports a zero bit in the high byte selects
 * a half-row and a zero bit in the low five bits is a key held down. Wheel and KeyHook are minimal
 * implementations of the input device and plugin interfaces.
 */
using System.Collections.Generic;
using App.Config;
using App.Core;
using Decoding;
using Devices;
using Plugin;
using OpenTK.Input;
using Xunit;

namespace Program.Tests
{
	[Collection("Machine")]
	public class InputTests
	{
		/// <summary>
		/// A host key as MainWindow hands it on: the held-key table, then the dispatcher with
		/// TranslateKey's character.
		/// </summary>
		private static void Press(Key key, bool down, bool shift = false, bool ctrl = false)
		{
			// The held-key table is written before the dispatcher runs, so the event already sees
			// its own key as down or up.
			AppState.KeyStates[(int)key] = down ? 1 : 0;
			char c = MainWindow.TranslateKey(key, shift, ctrl, false);
			if (down)
			{
				InputDispatcher.KeyDown(key, c, shift, ctrl, false, InputDispatcher.KeySource.Window);
			}
			else
			{
				InputDispatcher.KeyUp(key, c, shift, ctrl, false, InputDispatcher.KeySource.Window);
			}
		}

		/// <summary>
		/// LD BC,port; IN A,(C) run by the CPU.
		/// </summary>
		private static int In(int port)
		{
			// The port goes in low byte first, so 0xFDFE becomes 01 FE FD; the two instructions
			// then run and A holds the byte read.
			Machine.Load(0x8000, 0x01, (byte)port, (byte)(port >> 8), 0xED, 0x78);
			Emulator.cpu.ExecuteInstruction();
			Emulator.cpu.ExecuteInstruction();
			return Emulator.cpu.A;
		}

		private class Wheel : InputDevice
		{
			public int Initialize() { return 0; }
			public void Shutdown() { }
			public void GetCursorPosition(out int x, out int y) { x = y = 0; }
			public SyncOptions GetButtons() { return SyncOptions.None; }
			public bool IsCursorInTitleBar() { return false; }
			public void SetCursorPosition(int x, int y) { }
			/// <summary>
			/// The wheel reads 3 on every call, which the button port reflects when this device is
			/// installed.
			/// </summary>
			public int GetWheel() { return 3; }
		}

		private class KeyHook : iPlugin
		{
			public int Pressed = -1;
			public List<sIO> Init(iCSpect host) { return null; }
			public void Tick() { }
			public void OSTick() { }
			public void Quit() { }
			public void Reset() { }
			public byte Read(eAccess type, int address, int id, out bool isvalid) { isvalid = false; return 0; }
			public bool Write(eAccess type, int address, int id, byte value) { return false; }
			/// <summary>
			/// Returning true claims the key; the test below expects a claimed key never reaches
			/// the matrix.
			/// </summary>
			public bool KeyPressed(int id) { Pressed = id; return true; }
		}

		[Fact]
		public void HostKeysReachTheKeyboardMatrix()
		{
			Machine.Fresh();
			InputDispatcher.ReleaseAll();
			// A high byte of 00 selects every half-row at once, and FFh means no key is down.
			Assert.Equal(0xFF, In(0x00FE));

			Press(Key.A, true);
			Assert.Equal(0xFE, In(0xFDFE));
			Assert.Equal(0xFF, In(0xFEFE));
			Press(Key.F12, true);
			Assert.Equal(0xFE, In(0x00FE));
			Press(Key.F12, false);

			// Shift is CAPS SHIFT; several half-rows read together
			Press(Key.ShiftLeft, true, true);
			Assert.Equal(0xFE, In(0xFEFE));
			// FCFE selects two half-rows, and their bits are ANDed: CAPS SHIFT in one and A in the
			// other both clear bit 0.
			Assert.Equal(0xFE, In(0xFCFE));
			Press(Key.A, false, true);
			Assert.Equal(0xFF, In(0xFDFE));

			// a symbol typed with Shift is SYMBOL SHIFT + its key, without CAPS SHIFT
			Press(Key.Number2, true, true);
			Assert.Equal(0xFD, In(0x7FFE));
			Assert.Equal(0xFE, In(0xDFFE));
			Assert.Equal(0xFF, In(0xFEFE));
			Press(Key.Number2, false, true);
			// The same host key lands on different matrix keys with and without Shift: bit 2 (FBh)
			// here and bit 1 (FDh) below.
			Press(Key.Plus, true, true);
			Assert.Equal(0xFB, In(0xBFFE));
			Press(Key.Plus, false, true);
			Press(Key.ShiftLeft, false);
			Press(Key.Plus, true);
			Assert.Equal(0xFD, In(0xBFFE));
			Press(Key.Plus, false);

			// the Next's extra keys: cursor up is CAPS SHIFT + 7, backspace CAPS SHIFT + 0
			Press(Key.Up, true);
			Press(Key.BackSpace, true);
			// F6h is 11110110b, bits 0 and 3 clear, for the 0 and 7 keys from Backspace and Up,
			// while CAPS SHIFT is down once for both.
			Assert.Equal(0xF6, In(0xEFFE));
			Assert.Equal(0xFE, In(0xFEFE));

			// a focus change lets go of every key
			InputDispatcher.ReleaseAll();
			Assert.Equal(0xFF, In(0x00FE));
			// ReleaseAll clears the held-key table as well as the matrix.
			Assert.Equal(0, AppState.KeyStates[(int)Key.Up]);
		}

		[Fact]
		public void KeysGoToTheDebuggerWhileItIsShown()
		{
			Machine.Fresh();
			InputDispatcher.ReleaseAll();
			Press(Key.F1, true);
			Press(Key.F1, false);
			Assert.True(Emulator.DebugRequest);

			// While the debugger is shown, function and cursor keys set the step and key flags and
			// letters go into the command line, so the matrix still reads FFh.
			Emulator.IsDebug = true;
			Emulator.command_line = "";
			Emulator.command_pos = 0;
			Press(Key.F7, true);
			Press(Key.F8, true);
			Press(Key.ShiftLeft, true, true);
			Press(Key.F8, true, true);
			Press(Key.ShiftLeft, false);
			Press(Key.Down, true);
			Press(Key.Q, true);
			Assert.True(Emulator.singleStep && Emulator.stepOver && Emulator.stepOut && Emulator.keyDown);
			Assert.Equal("q", Emulator.command_line);
			Assert.Equal(0xFF, In(0x00FE));
			Press(Key.Q, false);
		}

		[Fact]
		public void MouseAndJoysticksReadThroughTheirPorts()
		{
			Machine.Fresh();
			AppState.mouseDeltaX = 300;
			AppState.mouseDeltaY = -1;
			AppState.MouseLeft = 1;
			AppState.MouseRight = AppState.MouseMiddle = 0;
			AppState.mouse = null;
			// The X port gives the low byte of 300, 2Ch; the Y port reads FFh for -1. The button
			// byte changes from 0Dh to 3Bh when the middle button and the wheel's 3 take the place
			// of the left button.
			Assert.Equal(300 & 0xFF, In(0xFBDF));
			Assert.Equal(0xFF, In(0xFFDF));
			Assert.Equal(0x0D, In(0xFADF));
			AppState.MouseLeft = 0;
			AppState.MouseMiddle = 1;
			AppState.mouse = new Wheel();
			Assert.Equal(0x3B, In(0xFADF));
			AppState.mouse = null;

			// With no joysticks both joystick ports read 0.
			AppState.joysticks = null;
			Assert.Equal(0, In(0x1F));
			Assert.Equal(0, In(0x37));
		}

		[Fact]
		public void PluginKeyHooksTakeTheirKeys()
		{
			Machine.Fresh();
			InputDispatcher.ReleaseAll();
			KeyHook hook = new KeyHook();
			// The hook is registered under the normalised Ctrl+X command with id 7: plain X still
			// reaches the matrix (bit 2 of FEFE), while Ctrl+X goes to the hook and leaves the
			// matrix at FFh.
			global::Globals.KeyHooks[PluginManager.NormalizeCommand(StringDecryptor.CtrlPrefix() + "x")] = new List<PluginInfo> { new PluginInfo(eAccess.KeyPress, 0, "", hook, 7, 0) };
			try
			{
				Press(Key.X, true);
				Assert.Equal(-1, hook.Pressed);
				Assert.Equal(0xFB, In(0xFEFE));
				Press(Key.X, false);
				Press(Key.ControlLeft, true, false, true);
				Press(Key.X, true, false, true);
				Assert.Equal(7, hook.Pressed);
				Assert.Equal(0xFF, In(0xFEFE));
			}
			finally
			{
				// KeyHooks is static, so it is emptied here to keep this hook from catching keys
				// in other tests.
				global::Globals.KeyHooks.Clear();
				InputDispatcher.ReleaseAll();
			}
		}
	}
}
