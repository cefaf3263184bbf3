using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using App.Core;
using Decoding;
using Microsoft.CSharp;
using Plugin;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// The probe runs inside the started program and reads the plug-in's log through its "log"
	/// function.
	/// </summary>
	public class PluginProbe : StartProbe
	{
		public string Log() { return (string)PluginManager.InvokeFunction("log"); }
		public int EmulatedFrames() { return (int)VideoMemory.FrameCounter; }
	}

	[Collection("Machine")]
	public class PluginTests : IDisposable
	{
		/// <summary>
		/// Read is valid only for id 1, so port ABCE falls back to the machine's value. Write
		/// returns true only for id 4, which keeps the write to 9001 out of memory. REC is replaced
		/// before compiling.
		/// </summary>
		const string Source = @"
using System; using System.Collections.Generic; using System.IO; using Plugin;
public class Hooks : iPlugin
{
	public static string Log = """";
	iCSpect host;
	public List<sIO> Init(iCSpect h)
	{
		host = h;
		Log += ""I"";
		return new List<sIO> { new sIO(0xABCD, eAccess.Port_Read, 1), new sIO(0xABCE, eAccess.Port_Read, 2),
			new sIO(0x9000, eAccess.Memory_Write, 3), new sIO(0x9001, eAccess.Memory_Write, 4),
			new sIO(0x8000, eAccess.Memory_EXE, 5), new sIO(""x"", eAccess.KeyPress, 6) };
	}
	public void Tick() { Log += ""T""; }
	public void OSTick() { Log += ""O""; }
	public void Quit() { Log += ""Q""; }
	public void Reset() { Log += ""R""; }
	public byte Read(eAccess type, int address, int id, out bool isvalid) { isvalid = id == 1; return 0x5A; }
	public bool Write(eAccess type, int address, int id, byte value) { Log += type + "":"" + address.ToString(""X"") + ""="" + value.ToString(""X"") + "";""; return id == 4; }
	public bool KeyPressed(int id) { Log += ""K"" + id; return true; }
	[Function(""log"", """", """")] public string GetLog() { return Log; }
	[Function(""go"", """", """")] public string Go(int addr)
	{
		string seen = host.Peek((ushort)addr).ToString(""X2"") + host.GetRegs()._HL.ToString(""X4"") + host.GetNextRegister(0x56).ToString(""X2"");
		host.Poke((ushort)addr, 0x42);
		Z80Regs r = host.GetRegs();
		r.DE = 0xBEEF;
		r._HL = 0x1234;
		host.SetRegs(r);
		host.OutPort(0x243B, 0x56);
		host.OutPort(0x253B, 3);
		return seen + "":"" + System.Text.Encoding.ASCII.GetString(host.LoadFile(""f.txt""));
	}
	[Function(""REC"", """", """")] public void Record(IFileIO io)
	{
		int h = io.Open(""rec"", FileMode.CreateNew, FileAccess.Write, FileShare.None);
		io.Write(h, new byte[] { 1, 2, 3 }, 0, 3);
		io.Close(h);
	}
}";

		/// <summary>
		/// A new folder for each instance keeps the loaded plug-in files of different runs apart.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "plugins" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Both values are static and are put back in Dispose.
		/// </summary>
		readonly string exePath = Emulator.exePath, sdPath = AppState.configFileSDCardFileName;

		public PluginTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Emulator.exePath = exePath;
			AppState.configFileSDCardFileName = sdPath;
			// The hook tables are static arrays shared by every test in the collection.
			foreach (var table in new[] { global::Globals.PortWriteHooks, global::Globals.PortReadHooks, global::Globals.MemoryWriteHooks, global::Globals.MemoryReadHooks, global::Globals.NextRegWriteHooks, global::Globals.NextRegReadHooks, global::Globals.ExecuteHooks })
			{
				Array.Clear(table, 0, table.Length);
			}
			global::Globals.KeyHooks.Clear();
			// The plug-in file is removed and the folder loaded again before the folder is
			// deleted.
			File.Delete(Path.Combine(dir, StringDecryptor.PluginFilePattern()));
			PluginManager.LoadDirectory(dir);
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Compiles the source against the plug-in API into the folder under the file name the loader looks for.
		/// </summary>
		string Compile(string source, string folder = null)
		{
			CompilerParameters options = new CompilerParameters(new[] { "System.dll", typeof(iPlugin).Assembly.Location });
			// The file is built under a unique name and then moved, because File.Move throws when
			// the target already exists.
			options.OutputAssembly = Path.Combine(dir, "p" + Guid.NewGuid().ToString("N") + ".dll");
			CompilerResults result = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
			Assert.False(result.Errors.HasErrors, result.Errors.Count > 0 ? result.Errors[0].ToString() : "");
			string plugin = Path.Combine(folder ?? dir, StringDecryptor.PluginFilePattern());
			File.Move(options.OutputAssembly, plugin);
			return plugin;
		}

		[Fact]
		public unsafe void PluginLoadsFromItsFolderHooksTheMachineAndActsOnIt()
		{
			Z80 cpu = Machine.Fresh();
			Compile(Source.Replace("REC", StringDecryptor.Text131()));
			PluginManager.LoadDirectory(dir);
			PluginHost host = new PluginHost();
			// Init ran once at load, writing "I".
			Assert.Equal("I", host.Execute("log"));

			PluginManager.OsTickPlugins();
			// DI; LD BC,0xABCD; IN A,(C); INC C; IN D,(C); LD (0x9000),A; LD (0x9001),A; HALT
			Machine.Load(0x8000, 0xF3, 0x01, 0xCD, 0xAB, 0xED, 0x78, 0x0C, 0xED, 0x50, 0x32, 0x00, 0x90, 0x32, 0x01, 0x90, 0x76);
			Emulator.Update();
			// Port ABCD answers 5A from the hook. For ABCE the hook says invalid, and the port
			// reads FF.
			Assert.Equal(0x5A, cpu.A);
			Assert.Equal(0xFF, cpu.D);
			Assert.Equal(0x5A, host.Peek(0x9000));
			// The id 4 hook returned true, so 9001 was not written.
			Assert.Equal(0x00, host.Peek(0x9001));
			// "X" finds the hook registered for "x".
			Assert.True(PluginManager.KeyPressed("X"));
			Assert.False(PluginManager.KeyPressed("y"));
			Emulator.Rebuild();
			PluginManager.QuitPlugins();
			Assert.Equal("IOMemory_EXE:8000=F3;Memory_Write:9000=5A;Memory_Write:9001=5A;TK6RQ", host.Execute("log"));

			// The alternate HL is set to 2222 so GetRegs()._HL can be told from HL.
			cpu.SetHL(0x1111);
			cpu.Exx();
			cpu.SetHL(0x2222);
			cpu.Exx();
			Emulator.exePath = dir;
			AppState.configFileSDCardFileName = "sd";
			Directory.CreateDirectory(Path.Combine(dir, "sd"));
			File.WriteAllText(Path.Combine(dir, "sd", "f.txt"), "file");
			// "00222200" is the byte at C010, then alternate HL, then next register 56. f.txt is
			// found under exePath plus the card folder name.
			Assert.Equal("00222200:file", host.Execute("go", 0xC010));
			// Slot 6 still maps page 0 when Poke runs, so C010 is memory[0x10]. The register write
			// after it changes mmu[6] to 3.
			Assert.Equal(0x42, cpu.memory[0x10]);
			Assert.Equal(0xBEEF, cpu.GetDE());
			Assert.Equal(0x1111, cpu.GetHL());
			cpu.Exx();
			Assert.Equal(0x1234, cpu.GetHL());
			Assert.Equal(3, cpu.mmu[6]);

			FileStore store = new FileStore(Path.Combine(dir, "store"));
			PluginManager.InvokeFunction(StringDecryptor.Text131(), new object[] { store });
			Assert.Equal(new byte[] { 1, 2, 3 }, store.FindEntry("rec").Data);
		}

		/// <summary>
		/// The program started with only the recording option: its plug-in ticks once per emulated
		/// frame and writes the archive through the FileStore it is handed.
		/// </summary>
		[Fact]
		public void StartedProgramTicksItsPluginAndRecordsThroughIt()
		{
			// The plug-in goes beside the program's assembly, which is where the started program
			// loads from.
			string plugin = Compile(Source.Replace("REC", StringDecryptor.Text131()), Path.GetDirectoryName(new Uri(typeof(PluginHost).Assembly.CodeBase).LocalPath));
			string name = "rec" + Guid.NewGuid().ToString("N");
			string archive = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringDecryptor.Text86(), name);
			try
			{
				StartedProgram<PluginProbe> started = new StartedProgram<PluginProbe>(StringDecryptor.Text24() + name);
				started.WaitForFrames(20);
				int before = started.Probe.EmulatedFrames();
				int ticks = started.Probe.Log().Count(c => c == 'T');
				// One tick per emulated frame: at least the frames counted before, and at least
				// 10, but no more than the frames counted now.
				Assert.InRange(ticks, Math.Max(before, 10), started.Probe.EmulatedFrames());
				Assert.True(started.Close(), "Main did not return");
				Assert.Null(started.Failure);
				Assert.Equal(new byte[] { 1, 2, 3 }, new FileStore(archive).FindEntry("rec").Data);
			}
			finally
			{
				File.Delete(plugin);
				File.Delete(archive);
			}
		}

		/// <summary>
		/// New files a plug-in makes with Create or Append under a card root with no closing
		/// separator are listed in the root and in a folder that exists only in the archive; a file
		/// opened from disk has its length and seeks in it.
		/// </summary>
		[Fact]
		public void PluginFilesAreCreatedAndListedInTheirFolders()
		{
			// Path.Combine leaves the root with no closing separator, which is the case under
			// test.
			string root = AppState.configFileSDCardFileName = Path.Combine(dir, "sd");
			Directory.CreateDirectory(root);
			FileStore store = new FileStore(Path.Combine(dir, "store"));
			string a = Path.Combine(root, "a"), b = Path.Combine(root, "sub", "b");
			Assert.True(store.Close(store.Open(a, FileMode.Create, FileAccess.Write, FileShare.None)));
			// Creating a file twice still lists it once.
			Assert.True(store.Close(store.Open(a, FileMode.Create, FileAccess.Write, FileShare.None)));
			// Append makes the file, and its folder "sub" exists only in the archive.
			Assert.True(store.Close(store.Open(b, FileMode.Append, FileAccess.Write, FileShare.None)));
			Assert.Equal(new[] { a }, store.GetFiles(root));
			Assert.Equal(new[] { b }, store.GetFiles(Path.GetDirectoryName(b)));
			string disk = Path.Combine(dir, "disk.bin");
			File.WriteAllBytes(disk, new byte[] { 1, 2, 3 });
			int h = store.Open(disk, FileMode.Open, FileAccess.Read, FileShare.Read);
			Assert.Equal(3, store.GetLength(h));
			// Seek returns the new position.
			Assert.Equal(2, store.Seek(h, 2, SeekOrigin.Begin));
			Assert.True(store.Close(h));
		}

		[Fact]
		public void FilesThatAreNotPluginsAreSkipped()
		{
			Machine.Fresh();
			// The class carries a Function attribute but is no plug-in, so "skipped" must never be
			// callable.
			Compile("public class NotAPlugin { [Plugin.Function(\"skipped\", \"\", \"\")] public int F() { return 1; } }");
			PluginManager.LoadDirectory(dir);
			// Eight zero bytes are not an assembly, and LoadAssembly answers false with no
			// exception.
			File.WriteAllBytes(Path.Combine(dir, StringDecryptor.PluginFilePattern()), new byte[8]);
			Assert.False(new PluginLoader().LoadAssembly(Path.Combine(dir, StringDecryptor.PluginFilePattern())));
			PluginManager.LoadDirectory(dir);
			Assert.Null(new PluginHost().Execute("skipped"));
		}

		/// <summary>
		/// A plug-in file buffer reads from its start with no Seek, and a string read from a
		/// stream ends where the stream does.
		/// </summary>
		[Fact]
		public void FileBufferReadsFromItsStartAndStopsAtTheStreamEnd()
		{
			// ReadByte with no Seek starts at the first byte, which is 7.
			Assert.Equal(7, new SeekableBuffer { Data = new byte[] { 7, 8 }, Length = 2 }.ReadByte());
			// Length is 2 and the stream ends after "AB", so the read stops there.
			Assert.Equal("AB", new SeekableBuffer { BaseStream = new MemoryStream(new byte[] { 65, 66 }), Length = 2 }.ReadString());
		}
	}
}
