using System;
using App.Config;

namespace App.Core
{
	public static partial class Emulator
	{
		/// <summary>
		/// A frame while the machine is stopped in the debugger.
		/// </summary>
		private static void DebugFrame()
		{
		}
	}
}
