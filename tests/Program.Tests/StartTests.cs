using System;
using System.IO;
using System.Threading;
using App.Config;
using App.Core;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// Reads and steers the started program from inside its own application domain.
	/// </summary>
	public class StartProbe : MarshalByRefObject
	{
		public int Frames() { return AppState.frameCounter; }
		public int WindowWidth() { return AppState.mainWindow.ClientWidth(); }
		public int WindowHeight() { return AppState.mainWindow.ClientHeight(); }
		public int ProgramCounter() { return Emulator.cpu.PC; }
		public void Close() { ((Devices.MainWindow)AppState.mainWindow.nativeHandle()).Close(); }

		/// <summary>
		/// The window's mouse button mask after the window raises a left button press.
		/// </summary>
		public int LeftPress()
		{
			Devices.MainWindow window = (Devices.MainWindow)AppState.mainWindow.nativeHandle();
			typeof(OpenTK.NativeWindow).GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(window, new object[] { new OpenTK.Input.MouseButtonEventArgs(0, 0, OpenTK.Input.MouseButton.Left, true) });
			return window.GetMouseButtons();
		}
	}

	/// <summary>
	/// Main started with one argument as the entry point of its own domain, on a thread of its
	/// own, with a probe of type T inside that domain.
	/// </summary>
	public class StartedProgram<T> where T : StartProbe
	{
		private readonly Thread thread;
		public readonly T Probe;
		public int Result = -1;
		public Exception Failure;

		public StartedProgram(string argument, Action<T> beforeStart = null)
		{
			string exe = new Uri(typeof(EmulatorHost).Assembly.CodeBase).LocalPath;
			AppDomain domain = AppDomain.CreateDomain("started", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(exe) });
			Probe = (T)domain.CreateInstanceFromAndUnwrap(new Uri(typeof(T).Assembly.CodeBase).LocalPath, typeof(T).FullName);
			beforeStart?.Invoke(Probe);
			thread = new Thread(() =>
			{
				try
				{
					Result = domain.ExecuteAssembly(exe, new[] { argument });
				}
				catch (Exception e)
				{
					Failure = e;
				}
			});
			thread.Start();
		}

		/// <summary>
		/// Waits, a minute at most, until the main loop has run this many times.
		/// </summary>
		public void WaitForFrames(int frames)
		{
			DateTime limit = DateTime.Now.AddSeconds(60);
			while (thread.IsAlive && DateTime.Now < limit && Probe.Frames() < frames)
			{
				Thread.Sleep(20);
			}
			Assert.True(Probe.Frames() >= frames, "the main loop did not run: " + Failure);
		}

		/// <summary>
		/// Closes the window; true when Main has returned.
		/// </summary>
		public bool Close()
		{
			Probe.Close();
			return thread.Join(30000);
		}
	}

	[Collection("Machine")]
	public class StartTests
	{
		/// <summary>
		/// Main as the program runs it, as the entry point of its own domain: settings, window,
		/// textures, machine, the loop presenting frames until the window is closed, then
		/// the shutdown.
		/// </summary>
		[Fact]
		public void MainOpensTheWindowPresentsFramesAndExits()
		{
			File.Delete(Decoding.StringDecryptor.SettingsFileName());
			StartedProgram<StartProbe> started = new StartedProgram<StartProbe>("no-such-file.nex");
			started.WaitForFrames(5);
			StartProbe probe = started.Probe;
			Assert.Equal(960, probe.WindowWidth());
			Assert.Equal(768, probe.WindowHeight());
			int pc = probe.ProgramCounter();
			Thread.Sleep(200);
			Assert.NotEqual(pc, probe.ProgramCounter());
			Assert.Equal(1, probe.LeftPress());
			Assert.True(started.Close(), "Main did not return");
			Assert.Null(started.Failure);
			Assert.Equal(0, started.Result);
			int[] layout = new int[6];
			Buffer.BlockCopy(File.ReadAllBytes(Decoding.StringDecryptor.SettingsFileName()), 0, layout, 0, 24);
			Assert.Equal(new[] { 2, 960, 768 }, new[] { layout[0], layout[4], layout[5] });
		}

		[Fact]
		public void APortCommandArgumentReachesItsPort()
		{
			Machine.Fresh();
			EmulatorHost.ParseArguments(new[] { Decoding.StringDecryptor.Text78() + "3cmd" });
			Assert.Equal("cmd", AppState.portCommands[3]);
		}

		[Fact]
		public void AFailedDownloadAndALongerTrustedFileAreNoMatch()
		{
			string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Assert.False(EmulatorHost.DownloadFile(new Uri(missing).AbsoluteUri, missing + "_"));

			string trusted = Path.GetFullPath(Decoding.StringDecryptor.Text111() + "trusted.bin");
			File.WriteAllBytes(missing, new byte[] { 1, 2 });
			File.WriteAllBytes(trusted, new byte[] { 1, 2, 3 });
			try
			{
				Assert.False(EmulatorHost.VerifyFileMatches(missing, "trusted.bin", false));
			}
			finally
			{
				File.Delete(missing);
				File.Delete(trusted);
			}
		}
	}
}
