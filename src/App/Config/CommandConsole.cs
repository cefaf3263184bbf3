using App.Core;

namespace App.Config
{
	/// <summary>
	/// The debugger's command line: runs Emulator.command_line.
	/// </summary>
	public class CommandConsole
	{
		public void Parse()
		{
			Emulator.command_line = "";
			Emulator.command_pos = 0;
		}
	}
}
