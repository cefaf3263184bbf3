using App.Core;
using Xunit;

namespace Program.Tests
{
	[CollectionDefinition("Machine", DisableParallelization = true)]
	public class MachineCollection
	{
	}

	/// <summary>
	/// A freshly started machine, as Main builds it, without the window (its 960x768 overlay texture
	/// only gives its size).
	/// </summary>
	public static class Machine
	{
		public static Z80 Fresh()
		{
			AppState.Configure(true);
			AppState.soundEnabled = false;
			Emulator.IsDebug = false;
			Emulator.DebugRequest = false;
			Emulator.breakAddress = -1;
			Emulator.Initialise(false);
			VideoMemory.RecycleBlocks();
			VideoMemory.DebuggerTexture = new Devices.Texture { Width = 960, Height = 768 };
			return Emulator.cpu;
		}

		/// <summary>
		/// Writes code at an address through the CPU's paging and points PC at it.
		/// </summary>
		public static void Load(int address, params byte[] code)
		{
			for (int i = 0; i < code.Length; i++)
			{
				Emulator.cpu.WriteByte(address + i, code[i]);
			}
			Emulator.cpu.PC = address;
		}
	}
}
