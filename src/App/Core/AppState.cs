/*
 * Holds the emulator's process-wide settings and input state as static fields that any code may
 * read or write, with no locking beyond the volatile exit flag. Configure resets only some
 * settings: sound, speed limit, fade and mouse warp on; speed and rate divider at 1; scale 3;
 * VSync off; and exit cleared. It leaves every other field as it stands, and EnableLog only sets
 * logEnabled.
 */
using System;
using OpenTK;
using App.Config;
using Decoding;
using Devices;

namespace App.Core
{
	/// <summary>
	/// Settings and the state of the window, mouse, keys and joysticks.
	/// </summary>
	public static class AppState
	{
		public class ColourMask
		{
			/// <summary>
			/// Each channel and mask starts at 255, with all bits set.
			/// </summary>
			public int R = 255, G = 255, B = 255, A = 255;
			public int RGBA1Mask = 255, RGBA2Mask = 255, RGBA3Mask = 255, RGBA4Mask = 255;
		}

		// command line and settings
		public static string commandLineFile;
		public static string configFileSDCardFileName = StringDecryptor.Text69();
		public static bool configFileSDCardSpecified;
		public static string configCoreFileSDCardFileName;
		public static bool coreImageLoaded, configCoreFile, useCoreImage, RebootLog, logEnabled;
		public static string uart0DeviceName, uart1DeviceName;
		public static IInputDevice uart0Link, uart1Link;
		public static int nexCount;
		public static bool loadSnapshot, snapshotClearAfterLoad, writeSnapShotAfterLoad;
		public static bool soundEnabled, speedLimit, PSGCaptureMouseWarp, fadeEnabled;
		public static int speedMultiplier, rateDivider, machineMode, displayMode, numericOption1, numericOption2;
		public static bool fastMode, fasterMode, debugMode, traceEnabled, TimingTrace, autoContinue, autoReboot;
		public static bool bootSnapShotFile, emuNextBoot, efficientLCDUpdatesInZ80Mode, F1HelpOnly;
		public static bool useVSync, vSyncRefreshRate, rate0, fullscreen, fullscreenWindow, showFrameRate;
		public static int scale;
		public static bool exactCopyMode, UISteamProfile, UISteamProfileDisableImage;
		public static int overlayMode;
		public static bool reconfigureUI, reconfigureSdCardImageSize;
		public static ColourMask colourMask = new ColourMask();
		public static int romVersion;
		public static bool fastLoadTrap, loadOnStart, autoRun, started;
		public static int frameCounter;
		public static string startPath;
		public static bool recordingEnabled;
		public static string recordingFileName;
		public static byte[] SPIBytes;
		/// <summary>
		/// Ten command strings, each null until assigned.
		/// </summary>
		public static string[] portCommands = new string[10];

		// window, mouse, keys and joysticks
		public static RenderWindow mainWindow;
		public static InputDevice mouse;
		public static JoystickPoller joysticks;
		public static bool mouseCaptured, MouseCaptureDisabled, mouseWindowFocus, cursorVisible = true;
		public static int mouseDeltaX, mouseDeltaY;
		public static int MouseX, MouseY, MouseScreenX, MouseScreenY;
		public static int MouseLeft, MouseRight, MouseMiddle;
		/// <summary>
		/// One entry per key code, 0 to 255.
		/// </summary>
		public static int[] KeyStates = new int[256];
		/// <summary>
		/// Volatile, so that a write on one thread is seen by code polling it on another; Configure
		/// clears it.
		/// </summary>
		public static volatile bool exit;
		public static float refreshRate;
		public static VSyncMode vSyncMode, vSyncProposed;

		/// <summary>
		/// The settings every start begins with, before the command line changes them.
		/// </summary>
		public static void Configure(bool defaults)
		{
			// The file name and both UART device names take the result of the same call that
			// initialises configFileSDCardFileName.
			commandLineFile = StringDecryptor.Text69();
			uart0DeviceName = StringDecryptor.Text69();
			uart1DeviceName = StringDecryptor.Text69();
			soundEnabled = true;
			speedLimit = true;
			PSGCaptureMouseWarp = true;
			fadeEnabled = true;
			speedMultiplier = 1;
			rateDivider = 1;
			scale = 3;
			// The active and the proposed VSync mode both start Off.
			vSyncMode = vSyncProposed = VSyncMode.Off;
			exit = false;
		}

		public static void EnableLog(bool enabled)
		{
			logEnabled = enabled;
		}
	}
}
