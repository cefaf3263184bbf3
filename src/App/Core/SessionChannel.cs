/*
 * Runs a small state machine over host bytes. Feed collects header fields while ReadingHeader.
 * Once a header is complete it goes to the device's DispatchCommand and the channel moves to
 * Forwarding. While forwarding, NextByte pulls reply bytes from the device, and Feed passes host
 * bytes to the device only during SdCommand.f, otherwise starting a new header.
 */
using Decoding;
using Devices;

namespace App.Core
{
	/// <summary>
	/// Frames host bytes into six-byte command headers for one card, then relays reply bytes until
	/// the device's Command returns to SdCommand.A.
	/// </summary>
	public class SessionChannel
	{
		/// <summary>
		/// One header object is reused, and each new six bytes overwrite its fields.
		/// </summary>
		PacketHeader header;
		int channelId;
		ISdCard device;
		int headerIndex;
		SessionState state = SessionState.ReadingHeader;

		public bool IsAttached
		{
			get
			{
				if (device != null)
				{
					return true;
				}
				return false;
			}
		}

		public SessionChannel(int id, string imagePath)
		{
			channelId = id;
			headerIndex = 0;
			header = new PacketHeader();
			device = null;
			// A null path, or one equal to StringDecryptor.Text69(), leaves device null. Headers
			// are then parsed but never dispatched, and the state stays ReadingHeader.
			if (imagePath != null && imagePath != StringDecryptor.Text69())
			{
				device = new ImageDevice(imagePath);
			}
		}

		public void Close()
		{
			if (device != null)
			{
				device.Close();
				device = null;
			}
		}

		void AcceptHeaderByte(byte value)
		{
			// A 0xFF byte is skipped only before the first header byte, as filler. Later 0xFF
			// bytes are kept as field values. Header bytes 1 to 4 fill Byte3 down to Byte0, most
			// significant first.
			if (headerIndex == 0 && value == 0xFF)
			{
				return;
			}
			switch (headerIndex)
			{
				case 0:
					header.Command = (SdCommand)value;
					break;
				case 1:
					header.Byte3 = value;
					break;
				case 2:
					header.Byte2 = value;
					break;
				case 3:
					header.Byte1 = value;
					break;
				case 4:
					header.Byte0 = value;
					break;
				case 5:
					header.Checksum = value;
					break;
			}
			headerIndex++;
			if (headerIndex == 6)
			{
				if (device != null)
				{
					device.DispatchCommand(header);
					state = SessionState.Forwarding;
				}
				// The index resets after every six bytes, whether or not a device took the header.
				headerIndex = 0;
			}
		}

		public void Feed(byte value)
		{
			switch (state)
			{
				case SessionState.ReadingHeader:
					AcceptHeaderByte(value);
					return;
				case SessionState.Forwarding:
					// Only the block-write command takes host bytes. Any other byte restarts
					// header parsing while the state stays Forwarding.
					if (device != null && device.Command == SdCommand.f)
					{
						device.ReceiveByte(value);
						return;
					}
					AcceptHeaderByte(value);
					return;
			}
		}

		public byte NextByte()
		{
			switch (state)
			{
				case SessionState.ReadingHeader:
					return 0xFF;
				case SessionState.Forwarding:
					byte result = 0xFF;
					if (device != null)
					{
						result = device.ReadNextByte();
						// SdCommand.A after the last reply byte ends the exchange, and the channel waits
						// for the next header.
						if (device.Command == SdCommand.A)
						{
							state = SessionState.ReadingHeader;
						}
					}
					return result;
				default:
					return 0xFF;
			}
		}

		enum SessionState
		{
			Idle = 0,
			ReadingHeader = 1,
			Forwarding = 2,
		}
	}
}
