using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using App.Config;
using App.Core;
using DiscUtils.Fat;
using DiscUtils.Partitions;
using DiscUtils.Raw;
using DiscUtils.Streams;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// Talks to the SD card over the SPI ports from inside the started program's domain.
	/// </summary>
	public class SdProbe : StartProbe
	{
		public string CardFile() { return AppState.configFileSDCardFileName; }

		/// <summary>
		/// Selects card, then CMD17 for the sector; the 512 bytes after the 0xFE token.
		/// </summary>
		public byte[] ReadSector(int card, int lba)
		{
			Z80 cpu = Emulator.cpu;
			cpu.OutPort(0xE7, ~(1 << card), 0, Z80.PortAccess.Normal);
			foreach (byte b in new byte[] { 0x51, (byte)(lba >> 24), (byte)(lba >> 16), (byte)(lba >> 8), (byte)lba, 0xFF })
			{
				cpu.OutPort(0xEB, b, 0, Z80.PortAccess.Normal);
			}
			int tries = 0;
			while (cpu.ReadPort(0xEB, true) != 0xFE && ++tries < 16)
			{
			}
			byte[] sector = new byte[512];
			for (int i = 0; i < sector.Length; i++)
			{
				sector[i] = (byte)cpu.ReadPort(0xEB, true);
			}
			cpu.OutPort(0xE7, 0xFF, 0, Z80.PortAccess.Normal);
			return sector;
		}
	}

	[Collection("Machine")]
	public class SdCardTests
	{
		static readonly byte[] Contents = Enumerable.Range(0, 1024).Select(i => (byte)(i * 7 + 3)).ToArray();

		/// <summary>
		/// An 8 MiB card image, an MBR with one FAT partition holding DIR\FILE.BIN; or the FAT
		/// volume alone, with no partition table.
		/// </summary>
		static string MakeImage(bool partitioned = true)
		{
			string path = Path.GetTempFileName();
			using (FileStream stream = File.Create(path))
			{
				Disk disk = Disk.Initialize(stream, Ownership.None, 8 * 1024 * 1024);
				if (partitioned)
				{
					BiosPartitionTable.Initialize(disk, WellKnownPartitionType.WindowsFat);
				}
				stream.Position = 0;
				using (FatFileSystem fat = partitioned ? FatFileSystem.FormatPartition(disk, 0, null)
					: FatFileSystem.FormatPartition(stream, null, disk.Geometry.Value, 0, 16384, 0))
				{
					fat.CreateDirectory("DIR");
					using (Stream file = fat.OpenFile("DIR\\FILE.BIN", FileMode.Create))
					{
						file.Write(Contents, 0, Contents.Length);
					}
				}
			}
			return path;
		}

		/// <summary>
		/// The sector holding the file's first 512 bytes.
		/// </summary>
		static int FileSector(byte[] image)
		{
			for (int lba = 0; ; lba++)
			{
				if (image.Skip(lba * 512).Take(512).SequenceEqual(Contents.Take(512)))
				{
					return lba;
				}
			}
		}

		/// <summary>
		/// Selects card 0, CMD0, CMD8, CMD55+ACMD41 until ready, CMD17 of lba to 0x9000, CMD24 of
		/// 0x9200 to lba, deselects and halts at 0x8077. Replies go to 0xA000: R1 of CMD0 and CMD8,
		/// CMD8's four echo bytes, R1 of CMD17 and CMD24, the data response.
		/// </summary>
		static readonly byte[] Routine =
		{
			0x31, 0x00, 0xFF, 0x3E, 0xFE, 0xD3, 0xE7,
			0x21, 0x00, 0x81, 0xCD, 0xE0, 0x80, 0x32, 0x00, 0xA0,
			0x21, 0x06, 0x81, 0xCD, 0xE0, 0x80, 0x32, 0x01, 0xA0,
			0x21, 0x02, 0xA0, 0x01, 0xEB, 0x04, 0xED, 0xB2,
			0x21, 0x0C, 0x81, 0xCD, 0xE0, 0x80, 0x21, 0x12, 0x81, 0xCD, 0xE0, 0x80, 0xB7, 0x20, 0xF1,
			0x21, 0x18, 0x81, 0xCD, 0xE0, 0x80, 0x32, 0x06, 0xA0,
			0xDB, 0xEB, 0xFE, 0xFE, 0x20, 0xFA,
			0x21, 0x00, 0x90, 0x01, 0xEB, 0x00, 0xED, 0xB2, 0xED, 0xB2, 0xDB, 0xEB, 0xDB, 0xEB,
			0x21, 0x1E, 0x81, 0xCD, 0xE0, 0x80, 0x32, 0x07, 0xA0,
			0x3E, 0xFE, 0xD3, 0xEB, 0x21, 0x00, 0x92, 0x01, 0xEB, 0x00, 0xED, 0xB3, 0xED, 0xB3,
			0x3E, 0xFF, 0xD3, 0xEB, 0xD3, 0xEB,
			0xDB, 0xEB, 0xFE, 0xFF, 0x28, 0xFA, 0x32, 0x08, 0xA0,
			0x3E, 0xFF, 0xD3, 0xE7, 0x76
		};

		/// <summary>
		/// At 0x80E0: send six bytes from HL, then read until a byte other than 0xFF.
		/// </summary>
		static readonly byte[] SendCommand = { 0x01, 0xEB, 0x06, 0xED, 0xB3, 0xDB, 0xEB, 0xFE, 0xFF, 0x28, 0xFA, 0xC9 };

		static byte[] RunRoutine(string image, int lba, byte[] write)
		{
			Z80 cpu = Machine.Fresh();
			AppState.configFileSDCardFileName = image;
			Machine.Load(0x80E0, SendCommand);
			byte[] block = { (byte)(lba >> 24), (byte)(lba >> 16), (byte)(lba >> 8), (byte)lba, 0xFF };
			Machine.Load(0x8100, new byte[] { 0x40, 0, 0, 0, 0, 0x95, 0x48, 0, 0, 1, 0xAA, 0x87, 0x77, 0, 0, 0, 0, 0x65, 0x69, 0x40, 0, 0, 0, 0x77, 0x51 }
				.Concat(block).Concat(new byte[] { 0x58 }).Concat(block).ToArray());
			Machine.Load(0x9200, write);
			Machine.Load(0x8000, Routine);
			for (int i = 0; i < 100000 && cpu.PC != 0x8077; i++)
			{
				cpu.ExecuteInstruction();
			}
			Assert.Equal(0x8077, cpu.PC);
			Assert.Equal(new byte[] { 1, 1, 0, 0, 1, 0xAA, 0, 0, 5 }, Enumerable.Range(0xA000, 9).Select(a => cpu.ReadByte(a)));
			return Enumerable.Range(0x9000, 512).Select(a => cpu.ReadByte(a)).ToArray();
		}

		[Fact]
		public void Z80RoutineReadsAndWritesASectorOverTheSpiPorts()
		{
			string image = MakeImage();
			try
			{
				int lba = FileSector(File.ReadAllBytes(image));
				byte[] write = Enumerable.Range(0, 512).Select(i => (byte)(255 - i)).ToArray();
				Emulator.sdCardReadOnly = false;
				Assert.Equal(Contents.Take(512), RunRoutine(image, lba, write));
				SdCardPorts.Close();
				Assert.Equal(write, File.ReadAllBytes(image).Skip(lba * 512).Take(512));

				// A read-only card takes the block, answers 5, and the image keeps it unchanged.
				Emulator.sdCardReadOnly = true;
				Assert.Equal(write, RunRoutine(image, lba, Contents.Take(512).ToArray()));
				SdCardPorts.Close();
				Assert.Equal(write, File.ReadAllBytes(image).Skip(lba * 512).Take(512));
			}
			finally
			{
				Emulator.sdCardReadOnly = false;
				SdCardPorts.Close();
				File.Delete(image);
			}
		}

		/// <summary>
		/// Only card 0 holds the image: card 1 and a deselected slot answer 0xFF.
		/// </summary>
		[Fact]
		public void OnlyTheSelectedCardZeroAnswers()
		{
			string image = MakeImage();
			try
			{
				Machine.Fresh();
				AppState.configFileSDCardFileName = image;
				SdProbe probe = new SdProbe();
				Assert.Equal(File.ReadAllBytes(image).Take(512), probe.ReadSector(0, 0));
				Assert.All(probe.ReadSector(1, 0), b => Assert.Equal(0xFF, b));
				Emulator.cpu.OutPort(0xEB, 0x40, 0, Z80.PortAccess.Normal);
				Assert.Equal(0xFF, Emulator.cpu.ReadPort(0xEB, true));
			}
			finally
			{
				SdCardPorts.Close();
				File.Delete(image);
			}
		}

		[Fact]
		public void IsSdCardImageAcceptsACardImageAndRefusesOtherFiles()
		{
			string image = MakeImage();
			string whole = MakeImage(false);
			string plain = Path.GetTempFileName();
			string zip = Path.GetTempFileName();
			File.WriteAllBytes(plain, Contents);
			File.WriteAllBytes(zip, new byte[] { (byte)'P', (byte)'K', 3, 4 }.Concat(Contents).ToArray());
			try
			{
				Machine.Fresh();
				AppState.configFileSDCardFileName = null;
				Assert.False(EmulatorHost.IsSdCardImage(plain));
				Assert.False(EmulatorHost.IsSdCardImage(plain + "missing"));
				// The zip is refused with a message box, closed here as a user would.
				bool zipAccepted = true;
				Form[] open = Application.OpenForms.Cast<Form>().ToArray();
				Thread probing = new Thread(() => zipAccepted = EmulatorHost.IsSdCardImage(zip));
				probing.Start();
				Form box = null;
				for (int i = 0; i < 500 && box == null; i++)
				{
					Thread.Sleep(20);
					box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !open.Contains(f));
				}
				Assert.NotNull(box);
				box.Invoke((Action)box.Close);
				Assert.True(probing.Join(10000));
				Assert.False(zipAccepted);
				Assert.Null(AppState.configFileSDCardFileName);
				Assert.True(EmulatorHost.IsSdCardImage(image));
				Assert.Equal(image, AppState.configFileSDCardFileName);
				Assert.True(EmulatorHost.IsSdCardImage(whole));
			}
			finally
			{
				File.Delete(image);
				File.Delete(whole);
				File.Delete(plain);
				File.Delete(zip);
			}
		}

		[Fact]
		public void LoadFileReadsFromTheCardImageOrTheHostFolder()
		{
			string image = MakeImage();
			string whole = MakeImage(false);
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(folder, "DIR"));
			File.WriteAllBytes(Path.Combine(folder, "DIR", "HOST.BIN"), Contents.Skip(1).ToArray());
			try
			{
				Machine.Fresh();
				Emulator.exePath = Path.GetTempPath();
				PluginHost host = new PluginHost();

				Emulator.storeUsingArchive = true;
				AppState.configFileSDCardFileName = image;
				Assert.Equal(Contents, host.LoadFile("DIR/FILE.BIN"));
				Assert.Null(host.LoadFile("DIR/NONE.BIN"));
				AppState.configFileSDCardFileName = whole;
				Assert.Equal(Contents, host.LoadFile("DIR/FILE.BIN"));

				Emulator.storeUsingArchive = false;
				AppState.configFileSDCardFileName = folder;
				Assert.Equal(Contents.Skip(1), host.LoadFile("DIR/HOST.BIN"));
				Assert.Null(host.LoadFile("DIR/FILE.BIN"));
			}
			finally
			{
				Emulator.storeUsingArchive = false;
				File.Delete(image);
				File.Delete(whole);
				Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// A card named by a host folder (here a relative one) is the FAT volume built from it:
		/// DiscUtils reads the folder's files from the built image, and the SPI ports serve that
		/// volume's sectors.
		/// </summary>
		[Fact]
		public void HostFolderCardIsTheFatVolumeBuiltFromIt()
		{
			string folder = Path.GetRandomFileName();
			string image = Path.GetTempFileName();
			Directory.CreateDirectory(Path.Combine(folder, "Dir"));
			File.WriteAllBytes(Path.Combine(folder, "top.bin"), Contents);
			byte[] big = Enumerable.Range(0, 70000).Select(i => (byte)(i / 3)).ToArray();
			File.WriteAllBytes(Path.Combine(folder, "Dir", "big.dat"), big);
			// More entries than one directory cluster holds.
			for (int i = 0; i < 1030; i++)
			{
				File.WriteAllBytes(Path.Combine(folder, "Dir", i + ".e"), new byte[0]);
			}
			try
			{
				new FatFormatter().WriteImage(folder, image);
				using (FileStream stream = File.OpenRead(image))
				using (FatFileSystem fat = new FatFileSystem(new Disk(stream, Ownership.None).Partitions[0].Open()))
				{
					Assert.Equal(new[] { "DIR" }, fat.GetDirectories("").Select(Path.GetFileName));
					Assert.Equal(new[] { "TOP.BIN" }, fat.GetFiles("").Select(Path.GetFileName));
					Assert.Equal(Contents, new BinaryReader(fat.OpenFile("TOP.BIN", FileMode.Open)).ReadBytes(99999));
					Assert.Equal(big, new BinaryReader(fat.OpenFile("DIR\\BIG.DAT", FileMode.Open)).ReadBytes(99999));
					Assert.Equal(1031, fat.GetFiles("DIR").Count());
				}

				Machine.Fresh();
				AppState.configFileSDCardFileName = folder;
				SdProbe probe = new SdProbe();
				byte[] mbr = probe.ReadSector(0, 0);
				Assert.Equal(new byte[] { 0x0C, 0x55, 0xAA }, new[] { mbr[450], mbr[510], mbr[511] });
				int start = BitConverter.ToInt32(mbr, 454);
				byte[] boot = probe.ReadSector(0, start);
				int data = start + BitConverter.ToUInt16(boot, 14) + boot[16] * BitConverter.ToInt32(boot, 36);
				byte[] root = probe.ReadSector(0, data + (BitConverter.ToInt32(boot, 44) - 2) * boot[13]);
				int entry = Enumerable.Range(0, 16).First(e => System.Text.Encoding.ASCII.GetString(root, e * 32, 11) == "TOP     BIN") * 32;
				int cluster = BitConverter.ToUInt16(root, entry + 26) | BitConverter.ToUInt16(root, entry + 20) << 16;
				Assert.Equal(Contents.Take(512), probe.ReadSector(0, data + (cluster - 2) * boot[13]));
			}
			finally
			{
				SdCardPorts.Close();
				File.Delete(image);
				Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// Main with the image as its one argument: the card it mounts answers on the SPI ports.
		/// </summary>
		[Fact]
		public void ProgramStartedWithAnImageMountsIt()
		{
			string image = MakeImage();
			StartedProgram<SdProbe> started = new StartedProgram<SdProbe>(image);
			try
			{
				started.WaitForFrames(2);
				Assert.Equal(image, started.Probe.CardFile());
				Assert.Equal(File.ReadAllBytes(image).Take(512), started.Probe.ReadSector(0, 0));
			}
			finally
			{
				started.Close();
				File.Delete(image);
			}
		}
	}
}
