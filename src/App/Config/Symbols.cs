namespace App.Config
{
	/// <summary>
	/// One label of a symbol file.
	/// </summary>
	public class Record
	{
		public uint flags;
		public int address;
		public int physicalAddress;
		public int fileIndex = -1;
		public ResultCode type;
		public string name;
		public string upperName;
		public string sourceFileName;
	}

	/// <summary>
	/// The source line a physical address was assembled from.
	/// </summary>
	public class Slot
	{
		public int address;
		public int line;
		public int file;
		public string fileName;
	}

	/// <summary>
	/// How the copper runs: from its start once, always, restarted each frame, or waiting on
	/// the raster as the UART's time base.
	/// </summary>
	public enum PlayState
	{
		Simple,
		Realtime,
		Vsync,
		UartTime,
		Waiting
	}
}
