using System;
using OpenTK.Input;
using App.Config;

namespace App.Core
{
	/// <summary>
	/// The ROM image: a blank placeholder.
	/// </summary>
	public static class Bootstrap
	{
		public static byte[] Rom = new byte[16384];
	}
}
