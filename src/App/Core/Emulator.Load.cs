using System;
using System.IO;
using App.Config;

namespace App.Core
{
	public static partial class Emulator
	{
		private static string loadedFile;

		public static void LoadFile(string path)
		{
			if (path != null)
			{
				loadedFile = path;
			}
		}
	}
}
