// Stand-in for the SD card image library the program was built against, which cannot be had:
// only the members the program calls, with the FAT work handed to DiscUtils.
using System;
using System.IO;
using DiscUtils.Fat;
using DiscUtils.Raw;
using DiscUtils.Streams;

namespace SDCardAccess
{
	public class SDCard
	{
		private Stream stream;
		private FatFileSystem fileSystem;

		/// <summary>
		/// Opens a FAT card image; null when the file is not one.
		/// </summary>
		public static SDCard Open(string file)
		{
			Stream stream = null;
			try
			{
				stream = File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
				// A card image holds a partition table and the file system is on its first
				// partition; with no partition listed the volume is the whole image.
				Disk disk = new Disk(stream, Ownership.None);
				Stream volume = disk.IsPartitioned && disk.Partitions.Count > 0 ? disk.Partitions[0].Open() : stream;
				if (!FatFileSystem.Detect(volume))
				{
					stream.Dispose();
					return null;
				}
				FatFileSystem fileSystem = new FatFileSystem(volume);
				return new SDCard { stream = stream, fileSystem = fileSystem };
			}
			catch (Exception)
			{
				if (stream != null)
				{
					stream.Dispose();
				}
				return null;
			}
		}

		/// <summary>
		/// The bytes of a file on the card, or null when it has none by that name.
		/// </summary>
		public byte[] LoadFile(string name)
		{
			string path = name.Replace('/', '\\').TrimStart('\\');
			if (!fileSystem.FileExists(path))
			{
				return null;
			}
			using (Stream file = fileSystem.OpenFile(path, FileMode.Open, FileAccess.Read))
			{
				MemoryStream copy = new MemoryStream();
				file.CopyTo(copy);
				return copy.ToArray();
			}
		}

		public void Close()
		{
			fileSystem.Dispose();
			stream.Dispose();
		}
	}
}
