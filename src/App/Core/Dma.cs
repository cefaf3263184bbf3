using System;
using OpenTK.Input;
using App.Config;

namespace App.Core
{
	/// <summary>
	/// The Next's DMA.
	/// </summary>
	public class Dma
	{
		public int Step(int maxUnits)
		{
			return 0;
		}

		public bool WritePort(int port, int value)
		{
			return false;
		}

		public bool ReadPort(int port, bool live, ref int value)
		{
			return false;
		}
	}
}
