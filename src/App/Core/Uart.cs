using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net.Sockets;

namespace App.Core
{
	/// <summary>
	/// A UART back-end on a host serial port.
	/// </summary>
	public class SerialBridge : IInputDevice
	{
		private SerialPort port;
		private string name;

		public void SetPortName(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Opens the port on first use; false when it cannot be opened.
		/// </summary>
		public bool IsConnected()
		{
			if (port == null)
			{
				try
				{
					port = new SerialPort(name, 115200);
					port.Open();
				}
				catch (Exception)
				{
					port = null;
				}
			}
			return port != null && port.IsOpen;
		}

		/// <summary>
		/// The next received byte, 0 when none waits.
		/// </summary>
		public int ReadByte()
		{
			return BytesWaiting() > 0 ? port.ReadByte() : 0;
		}

		/// <summary>
		/// Sends a byte.
		/// </summary>
		public void WriteByte(byte value)
		{
			if (IsConnected())
			{
				port.Write(new byte[] { value }, 0, 1);
			}
		}

		public void WriteString(string text)
		{
			if (IsConnected())
			{
				port.Write(text);
			}
		}

		/// <summary>
		/// How many received bytes wait.
		/// </summary>
		public int BytesWaiting()
		{
			return IsConnected() ? port.BytesToRead : 0;
		}

		public void Rumble(byte value)
		{
		}

		public void Reset()
		{
			if (IsConnected())
			{
				port.DiscardInBuffer();
				port.DiscardOutBuffer();
			}
		}

		public void Poll()
		{
		}
	}

	/// <summary>
	/// A UART back-end over a TCP link to the "host:port" Emulator.uartTcpAddress names.
	/// </summary>
	public class ProtocolSession : IInputDevice
	{
		private TcpClient client;
		private NetworkStream stream;
		private Queue<byte> received = new Queue<byte>();
		private DateTime nextAttempt = DateTime.MinValue;

		public void SetPortName(string name)
		{
		}

		/// <summary>
		/// Connects on first use (again at most once a second after a failure); false while there
		/// is no link.
		/// </summary>
		public bool IsConnected()
		{
			if (client != null && client.Connected)
			{
				return true;
			}
			if (string.IsNullOrEmpty(Emulator.uartTcpAddress) || DateTime.Now < nextAttempt)
			{
				return false;
			}
			nextAttempt = DateTime.Now.AddSeconds(1);
			try
			{
				int colon = Emulator.uartTcpAddress.LastIndexOf(':');
				client = new TcpClient();
				if (!client.ConnectAsync(Emulator.uartTcpAddress.Substring(0, colon), int.Parse(Emulator.uartTcpAddress.Substring(colon + 1))).Wait(2000))
				{
					client.Close();
					client = null;
					return false;
				}
				client.NoDelay = true;
				stream = client.GetStream();
			}
			catch (Exception)
			{
				client = null;
			}
			return client != null;
		}

		/// <summary>
		/// The next received byte, 0 when none waits.
		/// </summary>
		public int ReadByte()
		{
			return BytesWaiting() > 0 ? received.Dequeue() : 0;
		}

		/// <summary>
		/// Sends a byte.
		/// </summary>
		public void WriteByte(byte value)
		{
			if (IsConnected())
			{
				try
				{
					stream.Write(new byte[] { value }, 0, 1);
				}
				catch (Exception)
				{
					Disconnect();
				}
			}
		}

		/// <summary>
		/// A lost link is no link: the next IsConnected connects again.
		/// </summary>
		private void Disconnect()
		{
			client.Close();
			client = null;
		}

		public void WriteString(string text)
		{
			foreach (char c in text)
			{
				WriteByte((byte)c);
			}
		}

		/// <summary>
		/// How many received bytes wait.
		/// </summary>
		public int BytesWaiting()
		{
			Poll();
			return received.Count;
		}

		public void Rumble(byte value)
		{
		}

		public void Reset()
		{
			received.Clear();
		}

		/// <summary>
		/// Takes in what has arrived, without waiting; the link readable with nothing to read has
		/// been closed by the peer.
		/// </summary>
		public void Poll()
		{
			if (IsConnected() && client.Client.Poll(0, SelectMode.SelectRead))
			{
				int count = 0;
				byte[] data = new byte[Math.Max(client.Available, 1)];
				try
				{
					count = stream.Read(data, 0, data.Length);
				}
				catch (Exception)
				{
					// a failed read is a lost link, as a read of nothing is
				}
				if (count == 0)
				{
					Disconnect();
				}
				for (int i = 0; i < count; i++)
				{
					received.Enqueue(data[i]);
				}
			}
		}
	}

	/// <summary>
	/// The UART ports: 0x133B transmit and status, 0x143B receive, 0x153B select, 0x163B frame.
	/// UART 0 is AppState.uart0Link, UART 1 AppState.uart1Link.
	/// </summary>
	public static class Uart
	{
		public static int selected;
		public static int prescaler;
		public static int frame;

		private static IInputDevice Device
		{
			get { return selected == 0 ? AppState.uart0Link : AppState.uart1Link; }
		}

		public static bool WritePort(int port, int value)
		{
			switch (port)
			{
				case 0x133B:
					if (Device != null && !Emulator.uartPaused)
					{
						if (Emulator.uartTx)
						{
							Console.Write((char)value);
						}
						Device.WriteByte((byte)value);
					}
					return true;
				case 0x143B:
					prescaler = (value & 0x80) != 0 ? (prescaler & 0x7F) | (value & 0x7F) << 7 : (prescaler & ~0x7F) | (value & 0x7F);
					return true;
				case 0x153B:
					selected = (value >> 6) & 1;
					if ((value & 0x10) != 0)
					{
						prescaler = (prescaler & 0x3FFF) | (value & 7) << 14;
					}
					return true;
				case 0x163B:
					frame = value & 0x7F;
					if ((value & 0x80) != 0 && Device != null)
					{
						Device.Reset();
					}
					return true;
			}
			return false;
		}

		public static bool ReadPort(int port, bool live, ref int value)
		{
			switch (port)
			{
				case 0x133B:
					// bit 0: a received byte waits
					value = Device != null && !Emulator.uartPaused && Device.BytesWaiting() > 0 ? 1 : 0;
					return true;
				case 0x143B:
					value = 0;
					if (live && Device != null && !Emulator.uartPaused && Device.BytesWaiting() > 0)
					{
						value = Device.ReadByte();
						if (Emulator.uartRx)
						{
							Console.Write((char)value);
						}
					}
					return true;
				case 0x153B:
					value = selected << 6 | (prescaler >> 14) & 7;
					return true;
				case 0x163B:
					value = frame;
					return true;
			}
			return false;
		}
	}
}
