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
			string exe = new Uri(typeof(EmulatorHost).Assembly.CodeBase).LocalPath;
			AppDomainSetup setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(exe) };
			AppDomain domain = AppDomain.CreateDomain("started", null, setup);
			StartProbe probe = (StartProbe)domain.CreateInstanceFromAndUnwrap(new Uri(typeof(StartProbe).Assembly.CodeBase).LocalPath, typeof(StartProbe).FullName);
			int result = -1;
			Exception failure = null;
			Thread thread = new Thread(() =>
			{
				try
				{
					result = domain.ExecuteAssembly(exe, new[] { "no-such-file.nex" });
				}
				catch (Exception e)
				{
					failure = e;
				}
			});
			thread.Start();
			DateTime limit = DateTime.Now.AddSeconds(60);
			while (thread.IsAlive && DateTime.Now < limit && probe.Frames() < 5)
			{
				Thread.Sleep(20);
			}
			Assert.True(probe.Frames() >= 5, "the main loop did not run: " + failure);
			Assert.Equal(960, probe.WindowWidth());
			Assert.Equal(768, probe.WindowHeight());
			int pc = probe.ProgramCounter();
			Thread.Sleep(200);
			Assert.NotEqual(pc, probe.ProgramCounter());
			probe.Close();
			Assert.True(thread.Join(30000), "Main did not return");
			Assert.Null(failure);
			Assert.Equal(0, result);
			int[] layout = new int[6];
			Buffer.BlockCopy(File.ReadAllBytes(Decoding.StringDecryptor.SettingsFileName()), 0, layout, 0, 24);
			Assert.Equal(new[] { 2, 960, 768 }, new[] { layout[0], layout[4], layout[5] });
		}
	}
}
