using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using App.Config;

namespace App.Core
{
	/// <summary>
	/// The emulated machine: its CPU, devices, debugger state and the frame loop.
	/// </summary>
	public static partial class Emulator
	{
		public static Z80 cpu;
		public static MemoryViewer debugger;
		public static StreamDecoder tbblue;
		public static AudioDevice audio;
		public static Dma dma;

		public static bool uiHasChanged;
		public static bool uiCursorIsReset;
		public static ReaderWriterLockSlim mainWindowMutex = new ReaderWriterLockSlim();
		public static bool PagingAltered;
		public static bool DebugOn = true;
		public static bool DebugRequest;
		public static bool IsDebug;
		public static bool IsForce;

		public static byte[] breakpoints = new byte[65536];
		public static byte[] physicalBreakpoints = new byte[4194304];
		public static byte[] breakReads = new byte[65536];
		public static byte[] breakWrites = new byte[65536];

		public static RecordTable asmLabels;
		public static Slot[] asmLines = new Slot[0x200000];
		public static Dictionary<uint, int> asmLabelsLines = new Dictionary<uint, int>();
		public static string symbolFile;
		public static List<string> sourceFiles = new List<string>();
		public static List<string[]> sourceText = new List<string[]>();

		public static string exePath;
		public static bool storeUsingArchive;
		public static string uartTcpAddress;
		public static bool uartPaused;
		public static bool uartRawMode, uartRx, uartTx, udpLocalPortMode, udpRemotePortMode;
		public static bool useDxgi, sdCardReadOnly, sdCardConsole, verticalScaling, horizontalScaling, hostOs, clut8BitMode;
		public static int basePathMode, zColourMode;
		public static FileStream clutAyStream;
		public static string clutBrightPath;
		public static int[] clut = new int[256];
		public static int[] nxrgb = new int[512];
		public static int[] ay = new int[16];

		public static bool uartTcpConnected
		{
			get { return AppState.uart0Link is ProtocolSession && AppState.uart0Link.IsConnected(); }
		}

		// the debugger's view of the machine
		public static bool running = true;
		public static int breakAddress = -1;
		public static int tempBreakAddress = -1;
		public static bool singleStep, stepOver, stepOut, runToCursor;
		public static bool keyUp, keyDown, keyPageUp, keyPageDown, toggleBreakpoint, toggleLogicalBreakpoint;
		public static int cursorAddress = -1, viewTop = -1, viewBottom, listScroll;
		public static int dumpAddress;
		public static bool physicalDump;
		public static string command_line = "";
		public static int command_pos;
		public static CommandConsole console;
		public static string[] macros = new string[10];
		public static bool sourceMode, showLabels, smallFont;
		public static int cyclesPerLine = 224;
		public static int lineInterruptLine, lineInterruptControl;
		public static bool lineInterruptActive, nmiPending;
		public static int statusA, statusB, statusC, statusD;
		public static bool rasterShow;
		public static string stateLabel;
		public static bool stateLabelDirty;

		private static int lineCycles;
		public static byte[] beeperLevels = new byte[312];

		public static void Initialise(bool firstTime)
		{
			for (int i = 0; i < macros.Length; i++)
			{
				macros[i] = macros[i] ?? "";
			}
			if (asmLabels == null)
			{
				asmLabels = new RecordTable();
			}
			VideoMemory.ResetState();
			lineCycles = 0;
			SdCardPorts.Close();
			cpu = new Z80();
			dma = new Dma();
			tbblue = new StreamDecoder();
			debugger = new MemoryViewer();
			DebugRequest = AppState.debugMode;
			ApplyChanges();
			if (AppState.soundEnabled)
			{
				audio = new AudioDevice();
				AppState.soundEnabled = audio.Open();
			}
		}

		/// <summary>
		/// Runs one frame: LinesPerFrame lines of cyclesPerLine T-states at the CPU's speed, each line
		/// rendered as it begins, then the frame interrupt and the plug-ins' Tick; the frame goes to
		/// VideoMemory's blocks.
		/// </summary>
		public static unsafe void Update()
		{
			if (DebugRequest && !IsDebug)
			{
				debugger.StopExecution();
			}
			DebugRequest = false;
			if (!IsDebug && debuggerShown)
			{
				AppState.UISteamProfile = overlayOption;
				AppState.MouseCaptureDisabled = captureOption;
				DebugOn = debugOption;
				debuggerShown = false;
			}
			mainWindowMutex.EnterReadLock();
			IntPtr block = VideoMemory.AcquireBlock();
			VideoMemory.SetActivePlane((uint*)block.ToPointer());
			try
			{
				if (IsDebug)
				{
					DebugFrame();
				}
				else
				{
					RunFrame();
				}
			}
			finally
			{
				VideoMemory.WaitForPending();
				VideoMemory.SetActivePlane(null);
				VideoMemory.ReleaseBlock(block);
				mainWindowMutex.ExitReadLock();
			}
		}

		private static void RunFrame()
		{
			if (VideoMemory.RasterLine == 0)
			{
				Emulation.RenderScanline(0, false);
			}
			while (!IsDebug)
			{
				int pending;
				do
				{
					pending = dma.Step(4);
				} while (pending != 0);
				CheckLineInterrupt();
				if (BreakpointHit())
				{
					BreakAt();
					return;
				}
				if (global::Globals.ExecuteHooks[cpu.PC] != null)
				{
					PluginManager.Write(global::Globals.ExecuteHooks[cpu.PC], cpu.PC, cpu.Fetch(cpu.PC));
				}
				int before = cpu.cycles;
				cpu.ExecuteInstruction();
				int elapsed = cpu.cycles - before;
				if (cpu.channels.AnyTriggered)
				{
					cpu.channels.Tick(elapsed * cpu.cpuSpeedMultiplier + pending);
				}
				tbblue.Advance(elapsed, 0);
				lineCycles += elapsed;
				while (lineCycles >= cyclesPerLine * cpu.cpuSpeedMultiplier)
				{
					lineCycles -= cyclesPerLine * cpu.cpuSpeedMultiplier;
					Sound(VideoMemory.RasterLine);
					VideoMemory.RasterLine++;
					if (VideoMemory.RasterLine < VideoMemory.LinesPerFrame)
					{
						Emulation.RenderScanline(VideoMemory.RasterLine, false);
					}
					else
					{
						VideoMemory.RasterLine = 0;
						cpu.cycles = 0;
						if ((lineInterruptControl & 4) == 0)
						{
							cpu.cycles += cpu.RaiseInterrupt(Z80.InterruptSource.FrameInterrupt);
						}
						VideoMemory.FrameCounter++;
						PluginManager.TickPlugins();
						return;
					}
				}
			}
		}

		/// <summary>
		/// The line interrupt fires once when the current line is the programmed one and bit 1 of
		/// the control is set; bit 7 of the control records the match until the line moves on.
		/// </summary>
		public static void CheckLineInterrupt()
		{
			if (lineInterruptLine == VideoMemory.RasterLine && (lineInterruptControl & 2) != 0)
			{
				lineInterruptControl |= 128;
				if (!lineInterruptActive)
				{
					cpu.cycles += cpu.RaiseInterrupt(Z80.InterruptSource.LineInterrupt);
				}
				lineInterruptActive = true;
			}
			else
			{
				lineInterruptActive = false;
				lineInterruptControl &= 127;
			}
		}

		/// <summary>
		/// Two samples of each AY into its frame buffer as a line ends, and the beeper's level.
		/// </summary>
		private static void Sound(int line)
		{
			foreach (IBufferSink chip in cpu.ay)
			{
				chip.RenderSample(line * 4);
				chip.RenderSample(line * 4 + 2);
			}
			beeperLevels[line] = (byte)(cpu.beeper ? 64 : 0);
		}

		/// <summary>
		/// An execute breakpoint at PC, by logical or physical address; the address the machine
		/// last stopped at is let go once.
		/// </summary>
		private static bool BreakpointHit()
		{
			int pc = cpu.PC;
			int physical = cpu.Physical(pc);
			bool hit = breakpoints[pc] != 0 || (physical >= 0 && physicalBreakpoints[physical] != 0);
			if (!hit || pc == breakAddress)
			{
				if (pc != breakAddress)
				{
					breakAddress = -1;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Stops the machine in the debugger, with the PC it stopped at let go once on resuming.
		/// </summary>
		public static void BreakAt()
		{
			breakAddress = cpu.PC;
			debugger.StopExecution();
		}

		/// <summary>
		/// Settings the machine takes from AppState: the CPU speed (1, 2, 4 or 8 times).
		/// </summary>
		public static void ApplyChanges()
		{
			cpu.SetNextReg(0x07, Math.Max(0, Array.IndexOf(new[] { 1, 2, 4, 8 }, AppState.speedMultiplier)), false, false);
		}

		/// <summary>
		/// After a reset (LoadFile(null) resets the CPU and reloads): the DMA and copper start afresh.
		/// </summary>
		public static void Rebuild()
		{
			dma = new Dma();
			tbblue.Reset();
			PluginManager.ResetPlugins();
		}

		public static void Shutdown()
		{
			SdCardPorts.Close();
			if (AppState.mainWindow != null)
			{
				AppState.mainWindow.SaveLayout();
				// OpenTK's input thread holds the process open until its toolkit is released
				OpenTK.Toolkit.Init().Dispose();
			}
		}

		public static byte[] HexBytes(string file)
		{
			return File.ReadAllBytes(file);
		}

		public static bool GetTurboMode()
		{
			return cpu.speedMode != 0;
		}

		public static void SetTurboMode(bool turbo)
		{
			cpu.SetNextReg(0x07, turbo ? 3 : 0, false, false);
		}
	}
}
