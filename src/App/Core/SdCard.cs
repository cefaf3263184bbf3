namespace App.Core
{
	/// <summary>
	/// SD card command bytes as they arrive on the SPI port (0x40 | command index); A is the
	/// idle state, which no command byte has.
	/// </summary>
	public enum SdCommand
	{
		A = 0,
		a = 0x40,
		B = 0x41,
		b = 0x48,
		C = 0x49,
		D = 0x4C,
		g = 0x4D,
		E = 0x50,
		e = 0x51,
		f = 0x58,
		h = 0x69,
		d = 0x77,
		H = 0x7A
	}

	/// <summary>
	/// A six-byte SD command frame: the command, a 32-bit argument sent high byte first, the CRC.
	/// </summary>
	public class PacketHeader
	{
		public SdCommand Command;
		public byte Byte3, Byte2, Byte1, Byte0;
		public byte Checksum;

		public uint Pack()
		{
			return (uint)(Byte3 << 24 | Byte2 << 16 | Byte1 << 8 | Byte0);
		}
	}

	/// <summary>
	/// The card behind a SessionChannel.
	/// </summary>
	public interface ISdCard
	{
		SdCommand Command { get; set; }

		void Close();

		void DispatchCommand(PacketHeader header);

		byte ReadNextByte();

		void ReceiveByte(byte value);
	}

	/// <summary>
	/// A 512-byte sector handed out by SectorPool: the chunk it lives in, its offset there and its
	/// LBA.
	/// </summary>
	public class Frame
	{
		public byte[] Chunk;
		public int Offset;
		public int Lba;
	}

	public enum fattribute
	{
		normal = 0x20,
		subdirectory = 0x10
	}

	/// <summary>
	/// The SD card's SPI ports: 0xE7 selects the card, 0xEB moves a byte each way. Card 0 is the
	/// card image; its channel opens the first time the card is selected. Card 1 has no image and
	/// answers 0xFF.
	/// </summary>
	public static class SdCardPorts
	{
		static SessionChannel[] cards = new SessionChannel[2];
		static int selected = -1;

		public static bool WritePort(int port, int value)
		{
			switch (port & 0xFF)
			{
				case 0xE7:
					// Chip selects are active low: bit 0 card 0, bit 1 card 1.
					selected = (value & 1) == 0 ? 0 : (value & 2) == 0 ? 1 : -1;
					if (selected >= 0 && cards[selected] == null)
					{
						cards[selected] = new SessionChannel(selected, selected == 0 ? AppState.configFileSDCardFileName : null);
					}
					return true;
				case 0xEB:
					if (selected >= 0)
					{
						cards[selected].Feed((byte)value);
					}
					return true;
			}
			return false;
		}

		public static bool ReadPort(int port, bool live, ref int value)
		{
			if ((port & 0xFF) != 0xEB)
			{
				return false;
			}
			value = live && selected >= 0 ? cards[selected].NextByte() : 0xFF;
			return true;
		}

		/// <summary>
		/// Takes the cards out, closing their images; the next select opens them again.
		/// </summary>
		public static void Close()
		{
			for (int i = 0; i < cards.Length; i++)
			{
				if (cards[i] != null)
				{
					cards[i].Close();
					cards[i] = null;
				}
			}
			selected = -1;
		}
	}
}
