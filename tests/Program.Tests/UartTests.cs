/*
 * Tests the emulated UART by loading small Z80 programs at 0x8000 and stepping the CPU until it
 * halts, while `AppState.uart0Link` carries the bytes. In the first test a loopback TCP listener
 * plays the peer: it reads what the program sends and answers it, and later it is stopped and
 * replaced on the same port. The second test gives the UART a serial bridge with no device behind
 * it. Both depend on the shared machine that `Machine.Fresh` resets.
 */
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
		/// <summary>
		/// Stops at HALT or after `limit` instructions, so a program that never halts cannot hang
		/// the test; callers that need the halt assert `cpu.halted` themselves.
		/// </summary>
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
			// Port 0 lets the system pick a free port, which is read back from `LocalEndpoint`
			// afterwards.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Task<string> peer = Task.Run(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					byte[] got = new byte[2];
					int count = 0;
					// Read may return fewer bytes than asked for, so it loops until both have
					// arrived.
					while (count < 2)
					{
						count += stream.Read(got, count, 2 - count);
					}
					stream.Write(new byte[] { (byte)'O', (byte)'K' }, 0, 2);
					stream.Flush();
					// Keeps the connection open for half a second after answering, before the
					// client is disposed.
					System.Threading.Thread.Sleep(500);
					return System.Text.Encoding.ASCII.GetString(got);
				}
			});
			Z80 cpu = Machine.Fresh();
			Emulator.uartTcpAddress = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
			AppState.uart0Link = new ProtocolSession();
			AppState.uart0Link.SetPortName(AppState.uart0DeviceName);
			Assert.True(AppState.uart0Link.IsConnected());
			// `D` counts the two bytes: `JR Z` -6 goes back to the status `IN`, and `JR NZ` -18
			// goes back to `LD BC,0x133B` for the next byte.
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

			// The peer has gone: sending goes on with no link, then reaches a new listener on the port
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			// `E` starts at 0 and wraps on the first `DEC E`, giving 256 sends; the inner `D` loop
			// likewise runs 256 times between them. `JR NZ` -12 lands back on `LD A,0x58`.
			Machine.Load(0x8000, 0x01, 0x3B, 0x13, 0x1E, 0x00, 0x3E, 0x58, 0xED, 0x79,  // send 'X' 256 times,
				0x16, 0x00, 0x15, 0x20, 0xFD, 0x1D, 0x20, 0xF4, 0xED, 0x78, 0x76);      // a while apart; status
			// The previous HALT left the flag set, and `RunToHalt` would otherwise not run at all.
			cpu.halted = false;
			RunToHalt(cpu, 20000000);
			Assert.True(cpu.halted);
			Assert.False(AppState.uart0Link.IsConnected());
			listener = new TcpListener(IPAddress.Loopback, port);
			// Lets the new listener bind the port that was just released.
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
			Task<int> second = Task.Run(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					return client.GetStream().ReadByte();
				}
			});
			System.Threading.Thread.Sleep(1100);
			Machine.Load(0x8000, 0x01, 0x3B, 0x13, 0x3E, 0x5A, 0xED, 0x79, 0x76);
			cpu.halted = false;
			// Four instructions, so 100 steps are plenty.
			RunToHalt(cpu, 100);
			Assert.Equal('Z', second.Result);
			listener.Stop();
			// The address is static, so it is cleared to keep later tests in the collection off
			// this port.
			Emulator.uartTcpAddress = null;
		}

		[Fact]
		public void AMissingSerialPortStaysUnconnectedAndTheUartStillRuns()
		{
			Z80 cpu = Machine.Fresh();
			AppState.uart0Link = new SerialBridge();
			AppState.uart0Link.SetPortName("/dev/no-such-serial-port");
			Assert.False(AppState.uart0Link.IsConnected());
			// Sends 'A' to 0x133B, reads 0x133B back into 0x9000, then halts; with no link the
			// stored status is 0.
			Machine.Load(0x8000, 0x01, 0x3B, 0x13, 0x3E, 0x41, 0xED, 0x79, 0xED, 0x78, 0x32, 0x00, 0x90, 0x76);
			RunToHalt(cpu, 1000);
			Assert.True(cpu.halted);
			Assert.Equal(0, cpu.ReadByte(0x9000));
		}
	}
}
