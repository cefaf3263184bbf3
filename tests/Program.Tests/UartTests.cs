using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using App.Core;
using Xunit;

namespace Program.Tests
{
	[Collection("Machine")]
	public class UartTests
	{
		private static void RunToHalt(Z80 cpu, int limit)
		{
			for (int i = 0; i < limit && !cpu.halted; i++)
			{
				cpu.ExecuteInstruction();
			}
		}

		[Fact]
		public void BytesGoOutToTheTcpPeerAndItsAnswerComesBack()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Task<string> peer = Task.Run(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					byte[] got = new byte[2];
					int count = 0;
					while (count < 2)
					{
						count += stream.Read(got, count, 2 - count);
					}
					stream.Write(new byte[] { (byte)'O', (byte)'K' }, 0, 2);
					stream.Flush();
					System.Threading.Thread.Sleep(500);
					return System.Text.Encoding.ASCII.GetString(got);
				}
			});
			Z80 cpu = Machine.Fresh();
			Emulator.comFile = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
			AppState.nexFile = new ProtocolSession();
			AppState.nexFile.DeviceName(AppState.rom0DefaultFile);
			Assert.True(AppState.nexFile.IsConnected());
			Machine.Load(0x8000,
				0x01, 0x3B, 0x13, 0x3E, 0x48, 0xED, 0x79, 0x3E, 0x49, 0xED, 0x79, // send "HI" to 0x133B
				0x21, 0x00, 0x90, 0x16, 0x02,                                     // HL = 0x9000, D = 2
				0x01, 0x3B, 0x13, 0xED, 0x78, 0xE6, 0x01, 0x28, 0xFA,             // wait for status bit 0
				0x06, 0x14, 0xED, 0x78, 0x77, 0x23, 0x15, 0x20, 0xEE, 0x76);      // read 0x143B into (HL)
			RunToHalt(cpu, 20000000);
			Assert.Equal("HI", peer.Result);
			Assert.Equal((byte)'O', cpu.ReadByte(0x9000));
			Assert.Equal((byte)'K', cpu.ReadByte(0x9001));
			Assert.True(Emulator.uartTcpConnected);
			listener.Stop();
			Emulator.comFile = null;
		}

		[Fact]
		public void AMissingSerialPortStaysUnconnectedAndTheUartStillRuns()
		{
			Z80 cpu = Machine.Fresh();
			AppState.nexFile = new SerialBridge();
			AppState.nexFile.DeviceName("/dev/no-such-serial-port");
			Assert.False(AppState.nexFile.IsConnected());
			Machine.Load(0x8000, 0x01, 0x3B, 0x13, 0x3E, 0x41, 0xED, 0x79, 0xED, 0x78, 0x32, 0x00, 0x90, 0x76);
			RunToHalt(cpu, 1000);
			Assert.True(cpu.halted);
			Assert.Equal(0, cpu.ReadByte(0x9000));
		}
	}
}
