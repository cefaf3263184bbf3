using System;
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

		public void DeviceName(string name)
		{
			this.name = name;
		}

		public bool IsConnected()
		{
			if (port != null && port.IsOpen)
			{
				return true;
			}
			try
			{
				port = new SerialPort(name, 115200);
				port.Open();
			}
			catch (Exception)
			{
				port = null;
			}
			return port != null;
		}

		public int DeviceId() { return 0; }
		public void Axis(byte index) { }
		public void Label(string text) { }
		public int ButtonCount() { return 0; }
		public void Rumble(byte strength) { }
		public void Reset() { }
		public void Poll() { }
	}

	/// <summary>
	/// A UART back-end over a TCP link to the host and port Emulator.comFile names.
	/// </summary>
	public class ProtocolSession : IInputDevice
	{
		private TcpClient client;

		public void DeviceName(string name)
		{
		}

		public bool IsConnected()
		{
			return client != null && client.Connected;
		}

		public int DeviceId() { return 0; }
		public void Axis(byte index) { }
		public void Label(string text) { }
		public int ButtonCount() { return 0; }
		public void Rumble(byte strength) { }
		public void Reset() { }
		public void Poll() { }
	}

	/// <summary>
	/// The UART ports: 0x133B transmit and status, 0x143B receive, 0x153B select, 0x163B frame.
	/// </summary>
	public static class Uart
	{
		public static bool WritePort(int port, int value)
		{
			return false;
		}

		public static bool ReadPort(int port, bool live, ref int value)
		{
			return false;
		}
	}
}
