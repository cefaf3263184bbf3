/*
 * Hosts the emulator process. Main sets the platform flag and reads the display mode, then
 * prepares the user data folder and calls AppState.Configure. It parses command-line switches into
 * AppState, VideoMemory and Emulator settings and sorts any file given on the command line. After
 * that it sets up sound, serial links, the window, textures, input, plugins and recording, and
 * runs a frame loop until the window exits or AppState.exit is set. With sound on, a second thread
 * (RunAudioLoop) waits on OpenAL processed buffers, polls input and adds to FrameCounter. Without
 * sound, the main loop polls input and calls Emulator.Update itself. Both paths composite the
 * layer textures through DrawScaled, which records the last drawn rectangle in the Layer fields.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Audio.OpenAL;
using OpenTK.Input;
using SDCardAccess;
using App.Core;
using Decoding;
using Devices;

namespace App.Config
{
	/// <summary>
	/// Every member is static, so these fields are shared by the whole process, including the main
	/// loop and the audio thread.
	/// </summary>
	public static class EmulatorHost
	{
        public const string ImageArchiveUrl = "http://www.images.example/cspect/cspect-sd-2gb.zip";
        public const string SdCardImageName = "cspect-next-16gb.img";
        public const string AnalyticsUrl = "https://www.google-analytics.com/collect";

        /// <summary>
        /// User data folder
        /// </summary>
        public static string DataDirectory;
        public static string ExtraPath;
        public static string LastPath;

        /// <summary>
        /// Command line arguments
        /// </summary>
        public static string[] CommandLineArgs;
        public static Guid SessionId;

        /// <summary>
        /// Created in Main as 640x256 textures. MainLayer gets the newest frame block. SecondLayer
        /// gets an extra block when two released blocks are waiting. ThirdLayer holds a copy of
        /// that extra frame, which is drawn on the following pass.
        /// </summary>
        public static IFrameSource MainLayer;
        public static IFrameSource SecondLayer;
        public static IFrameSource ThirdLayer;

        /// <summary>
        /// Filled once by InitDisplay from the default display. SetDisplayMode uses Display later
        /// to change the refresh rate and to restore the desktop mode.
        /// </summary>
        public static DisplayDevice Display;
        public static int DisplayWidth;
        public static int DisplayHeight;
        public static int DisplayBitsPerPixel;
        public static float DisplayRefreshRate;

        /// <summary>
        /// Created and started only when sound is enabled. Main joins it during shutdown before
        /// releasing the audio object.
        /// </summary>
        public static Thread AudioThread;
        public static IntPtr NativeHandle;
        /// <summary>
        /// Used here as a platform marker: Main sets Up on macOS, Down on other Unix systems and
        /// None elsewhere. Later code branches on it to choose the mouse implementation and to
        /// decide whether a missing command-line file triggers the download prompt.
        /// </summary>
        public static ScrollDirection Platform;
        /// <summary>
        /// Created only when recording is enabled. It lives in the same per-user folder as
        /// DataDirectory and is handed to plugins through PluginManager.InvokeFunction.
        /// </summary>
        public static FileStore Recording;

        /// <summary>
        /// Registered in Main as the joystick disconnect handler; writes the pad index through a
        /// format string.
        /// </summary>
        private static void DisplayJoystickRemoved(int index)
        {
            Console.WriteLine(StringDecryptor.Text16(), index);
        }
        /// <summary>
        /// Registered as the joystick connect handler: writes the index line, then the capabilities
        /// text on its own line.
        /// </summary>
        private static void DisplayJoyStickCaps(int index, JoystickCapabilities capabilities)
        {
            Console.WriteLine(StringDecryptor.Text17(), index);
            Console.WriteLine(capabilities.ToString());
        }

        /// <summary>
        /// Returns up to _Length characters from _Start and clips at the end of the string. For
        /// example, "abcdef" with start 4 and length 5 gives "ef". A start beyond the string length
        /// still makes Substring throw.
        /// </summary>
        private static string SafeSubstring(string _String, int _Start, int _Length)
        {
            if ((_Start + _Length) > _String.Length)
            {
                return _String.Substring(_Start);
            }
            else
            {
                return _String.Substring(_Start, _Length);
            }
        }

        /// <summary>
        /// Applies each argument, in order, to AppState, VideoMemory or Emulator settings. Exact
        /// switches are matched with == and prefixed switches with StartsWith; for prefixed
        /// switches the rest of the argument is the value. Matching is case-sensitive, and a later
        /// switch for the same setting overwrites an earlier one. An argument that matches nothing,
        /// and doesn't start with either of two reserved prefixes, is appended to commandLineFile.
        /// </summary>
        public static void ParseArguments(string[] _Args)
        {
            for (var I = 0; I < _Args.Length; I++)
            {
                var Arg = _Args[I];

                if (Arg == StringDecryptor.Text18())
                {
                    // Rotation in degrees. Main swaps the window width and height for 90 and 270,
                    // and DrawScaled swaps the texture extent for the same angles.
                    VideoMemory.ScreenRotation = 90;
                }
                else if (Arg == StringDecryptor.Text19())
                {
                    VideoMemory.ScreenRotation = 180;
                }
                else if (Arg == StringDecryptor.Text20())
                {
                    VideoMemory.ScreenRotation = 270;
                }
                else if (Arg == StringDecryptor.Text21())
                {
                    AppState.reconfigureSdCardImageSize = true;
                }
                else if (Arg == StringDecryptor.Text22())
                {
                    AppState.rate0 = true;
                }
                else if (Arg == StringDecryptor.Text23())
                {
                    AppState.showFrameRate = true;
                }
                else if (Arg.StartsWith(StringDecryptor.Text24()))
                {
                    // The text after the prefix is the recording file name, with backslashes
                    // turned into forward slashes. Main later combines it with the per-user data
                    // folder.
                    AppState.recordingEnabled = true;
                    AppState.recordingFileName = Arg.Substring(StringDecryptor.Text24().Length);
                    AppState.recordingFileName = AppState.recordingFileName.Replace('\\', '/');
                }
                else if (Arg == StringDecryptor.Text25())
                {
                    // This switch and the next both set RebootLog but pass opposite values to
                    // EnableLog. Only the next one also selects the core image.
                    AppState.RebootLog = true;
                    AppState.EnableLog(true);
                }
                else if (Arg == StringDecryptor.Text26())
                {
                    AppState.useCoreImage = true;
                    AppState.RebootLog = true;
                    AppState.EnableLog(false);
                    Logger.WriteLine(StringDecryptor.Text27(), new object[0]);
                }
                else if (Arg.StartsWith(StringDecryptor.Text28()))
                {
                    // The text after the prefix is the device name. Quotes are stripped only when
                    // both the first and the last character are a double quote, so "\"COM3\""
                    // becomes COM3. An empty remainder makes the [0] index throw. Main creates a
                    // SerialBridge for uart0 only when this name differs from the Text69 value.
                    AppState.uart0DeviceName = Arg.Substring(StringDecryptor.Text28().Length);
                    if ((AppState.uart0DeviceName[0]=='"') &&
                        (AppState.uart0DeviceName[AppState.uart0DeviceName.Length-1] =='"'))
                    {
                        AppState.uart0DeviceName = AppState.uart0DeviceName.Substring(1, AppState.uart0DeviceName.Length - 2);
                    }
                }
                else if (Arg.StartsWith(StringDecryptor.Text29()))
                {
                    // Same quote handling for the second UART. Main creates a link for it only
                    // when a name was given; otherwise uart1Link stays null.
                    AppState.uart1DeviceName = Arg.Substring(StringDecryptor.Text29().Length);
                    if ((AppState.uart1DeviceName[0] == '"') &&
                        (AppState.uart1DeviceName[AppState.uart1DeviceName.Length-1] == '"'))
                    {
                        AppState.uart1DeviceName = AppState.uart1DeviceName.Substring(1, AppState.uart1DeviceName.Length - 2);
                    }
                }
                else if (Arg == StringDecryptor.Text30())
                {
                    AppState.F1HelpOnly = true;
                }
                else if (Arg == StringDecryptor.Text31())
                {
                    AppState.machineMode = 1;
                }
                else if (Arg == StringDecryptor.Text32())
                {
                    AppState.started = true;
                }
                else if (Arg == StringDecryptor.Text33())
                {
                    AppState.efficientLCDUpdatesInZ80Mode = true;
                }
                else if (Arg == StringDecryptor.Text34())
                {
                    AppState.TimingTrace = true;
                }
                else if (Arg == StringDecryptor.Text35())
                {
                    AppState.emuNextBoot = true;
                }
                else if (Arg == StringDecryptor.Text36())
                {
                    AppState.PSGCaptureMouseWarp = false;
                }
                else if (Arg == StringDecryptor.Text37())
                {
                    AppState.vSyncRefreshRate = true;
                }
                else if (Arg == StringDecryptor.Text38())
                {
                    AppState.useVSync = true;
                }
                else if (Arg == StringDecryptor.Text39())
                {
                    AppState.fullscreen = true;
                }
                else if (Arg == StringDecryptor.Text40())
                {
                    AppState.speedLimit = false;
                }
                else if (Arg == StringDecryptor.Text41())
                {
                    AppState.fastMode = true;
                }
                else if (Arg == StringDecryptor.Text42())
                {
                    AppState.fasterMode = true;
                }
                else if (Arg == StringDecryptor.Text43())
                {
                    AppState.UISteamProfileDisableImage = true;
                }
                else if (Arg == StringDecryptor.Text44())
                {
                    // Besides turning on the UI profile, this also requests the SD image size
                    // reconfiguration, which another switch can request on its own.
                    AppState.UISteamProfile = true;
                    AppState.reconfigureSdCardImageSize = true;
                }
                else if (Arg == StringDecryptor.Text45())
                {
                    AppState.debugMode = true;
                }
                else if (Arg == StringDecryptor.Text46())
                {
                    // The three speed switches share one field, so the last one given wins.
                    AppState.speedMultiplier = 2;
                }
                else if (Arg == StringDecryptor.Text47())
                {
                    AppState.speedMultiplier = 4;
                }
                else if (Arg == StringDecryptor.Text48())
                {
                    AppState.speedMultiplier = 8;
                }
                else if (Arg == StringDecryptor.Text49())
                {
                    // Scale switches 1 to 10. Main multiplies the 320x256 base window by this
                    // value, so scale 3 gives a 960x768 client area.
                    AppState.scale = 1;
                }
                else if (Arg == StringDecryptor.Text50())
                {
                    AppState.scale = 2;
                }
                else if (Arg == StringDecryptor.Text51())
                {
                    AppState.scale = 3;
                }
                else if (Arg == StringDecryptor.Text52())
                {
                    AppState.scale = 4;
                }
                else if (Arg == StringDecryptor.Text53())
                {
                    AppState.scale = 5;
                }
                else if (Arg == StringDecryptor.Text54())
                {
                    AppState.scale = 6;
                }
                else if (Arg == StringDecryptor.Text55())
                {
                    AppState.scale = 7;
                }
                else if (Arg == StringDecryptor.Text56())
                {
                    AppState.scale = 8;
                }
                else if (Arg == StringDecryptor.Text57())
                {
                    AppState.scale = 9;
                }
                else if (Arg == StringDecryptor.Text58())
                {
                    AppState.scale = 10;
                }
                else if (Arg == StringDecryptor.Text59())
                {
                    AppState.soundEnabled = false;
                }
                else if (Arg == StringDecryptor.Text60())
                {
                    AppState.traceEnabled = true;
                }
                else if (Arg == StringDecryptor.Text61())
                {
                    AppState.autoContinue = true;
                }
                else if (Arg == StringDecryptor.Text62())
                {
                    AppState.fadeEnabled = false;
                }
                else if (Arg == StringDecryptor.Text63())
                {
                    AppState.fullscreenWindow = true;
                }
                else if (Arg == StringDecryptor.Text64())
                {
                    AppState.rateDivider = 10;
                }
                else if (Arg.StartsWith(StringDecryptor.Text65()))
                {
                    // The suffix is parsed with int.TryParse. Text that doesn't parse leaves the
                    // existing value of numericOption1 unchanged. The next switch does the same
                    // for numericOption2.
                    var Text = Arg.Substring(StringDecryptor.Text65().Length);
                    int Value;
                    if (int.TryParse(Text, out Value))
                    {
                        AppState.numericOption1 = Value;
                    }
                }
                else if (Arg.StartsWith(StringDecryptor.Text66()))
                {
                    var Text = Arg.Substring(StringDecryptor.Text66().Length);
                    int Value;
                    if (int.TryParse(Text, out Value))
                    {
                        AppState.numericOption2 = Value;
                    }
                }
                else if (Arg == StringDecryptor.Text67())
                {
                    AppState.displayMode = 1;
                }
                else if (Arg.StartsWith(StringDecryptor.Text68()))
                {
                    // Names the SD card image. The flags start in the file-missing state (no core
                    // image, logging on) and switch to core-image mode only when the file exists.
                    // configFileSDCardSpecified stops Main's handling of the command-line file
                    // from replacing this name.
                    AppState.useCoreImage = false;
                    AppState.RebootLog = true;
                    AppState.EnableLog(true);
                    AppState.configFileSDCardFileName = StringDecryptor.Text69();
                    AppState.configFileSDCardSpecified = true;
                    AppState.configFileSDCardFileName = Arg.Substring(StringDecryptor.Text68().Length);
                    AppState.configFileSDCardFileName = AppState.configFileSDCardFileName.Replace('\\', '/');

                    if (File.Exists(AppState.configFileSDCardFileName))
                    {
                        AppState.useCoreImage = true;
                        AppState.configCoreFile = true;
                        AppState.EnableLog(false);
                    }
                }
                else if (Arg.StartsWith(StringDecryptor.Text70()))
                {
                    // Core file path with backslashes normalised. coreImageLoaded and the logging
                    // change happen only if the file exists.
                    AppState.EnableLog(true);

                    AppState.configCoreFileSDCardFileName = StringDecryptor.Text69();
                    AppState.configCoreFileSDCardFileName = Arg.Substring(StringDecryptor.Text70().Length);
                    AppState.configCoreFileSDCardFileName = AppState.configCoreFileSDCardFileName.Replace('\\', '/');

                    if (File.Exists(AppState.configCoreFileSDCardFileName))
                    {
                        AppState.coreImageLoaded = true;
                        AppState.EnableLog(false);
                    }
                }
                else if (Arg == StringDecryptor.Text71())
                {
                    AppState.autoReboot = true;
                }
                else if (Arg.StartsWith(StringDecryptor.Text72()))
                {
                    // Only the prefix is tested. Any text after it is not read.
                    AppState.bootSnapShotFile = true;
                }
                else if (Arg.StartsWith(StringDecryptor.Text73()))
                {
                    // Both snapshot switches store the remainder in Emulator.symbolFile and
                    // request loading. They differ only in snapshotClearAfterLoad, which Main
                    // passes to RecordTable.LoadData.
                    AppState.loadSnapshot = true;
                    AppState.snapshotClearAfterLoad = false;
                    AppState.writeSnapShotAfterLoad = true;
                    Emulator.symbolFile = Arg.Substring(StringDecryptor.Text73().Length);
                }
                else if (Arg.StartsWith(StringDecryptor.Text74()))
                {
                    AppState.loadSnapshot = true;
                    AppState.snapshotClearAfterLoad = true;
                    AppState.writeSnapShotAfterLoad = true;
                    Emulator.symbolFile = Arg.Substring(StringDecryptor.Text74().Length);
                }
                else if (Arg.StartsWith(StringDecryptor.Text75()))
                {
                    // Turns a hex string, optionally starting with '$', into SPIBytes. Each byte
                    // takes two characters: the index of the first in HexSet shifted left by 4,
                    // OR'd with the index of the second. For example, '$' followed by five
                    // characters starts I2 at 1 with Len 5, so two bytes are built from characters
                    // 1 to 4.
                    var Hex = Arg.Substring(StringDecryptor.Text75().Length);

                    string HexSet = StringDecryptor.Text76();
                    var I2 = 0;
                    var Len = Hex.Length;

                    // Upper-casing first means lower-case digits find the same index in HexSet as
                    // upper-case ones.
                    Hex = Hex.ToUpper();
                    if (Hex[0] == '$')
                    {
                        ++I2;
                        --Len;
                    }

                    // Len / 2 rounds down, so with an odd digit count the last character is never
                    // read.
                    byte[] b = new byte[Len / 2];
                    for (int i = 0; i < Len / 2; i++)
                    {
                        char c = Hex[I2++];
                        int j = HexSet.IndexOf(c) << 4;
                        c = Hex[I2++];
                        j |= HexSet.IndexOf(c);
                        b[i] = (byte)j;
                    }
                    AppState.SPIBytes = b;
                }
                else if (Arg == StringDecryptor.Text77())
                {
                    VideoMemory.ThreadEnabled = true;
                }
                else if (Arg.StartsWith(StringDecryptor.Text78()))
                {
                    // The port digit is read from character position 4. The command is whatever
                    // follows the length of a second prefix (Text79). If that character is not a
                    // digit, a message box shows the argument and nothing is stored.
                    var chr = Arg[4];
                    if ((chr >= '0') && (chr <= '9'))
                    {
                        var port = chr - '0';
                        var command = Arg.Substring(StringDecryptor.Text79().Length);
                        AppState.portCommands[port] = command;
                    }
                    else
                    {
                        MessageBox.Show(string.Concat(StringDecryptor.Text80(), Environment.NewLine, Environment.NewLine, Arg), StringDecryptor.Text81());
                    }
                }
                else if ((!Arg.StartsWith(StringDecryptor.Text82())) && (!Arg.StartsWith(StringDecryptor.Text83())))
                {
                    // Main treats the Text69 value as "no file". A space is inserted only once
                    // commandLineFile already holds something, so leftover arguments join into one
                    // space-separated string.
                    if (AppState.commandLineFile != StringDecryptor.Text69())
                    {
                        AppState.commandLineFile += " ";
                    }
                    AppState.commandLineFile += Arg;
                }
            }
        }
        /// <summary>
        /// Draws a texture as large as the window allows while keeping its aspect ratio, centring
        /// it on one axis, then records the rectangle it used. tw and th are the texture size times
        /// the per-axis scale, swapped for 90 and 270 degrees. Example: a 640x256 texture with
        /// scaleY 2 is 640x512 (ratio 1.25). In a 1000x1000 window, w = 1000/1.25 = 800, which is
        /// less than 1000, so the image spans the full width with top 100 and bottom 900.
        /// </summary>
        public static void DrawScaled(IFrameSource texture, float scaleX, float scaleY, uint rgbmask, int angle=0)
        {
            var fillScreen = true;

            var tw = texture.GetWidth() * scaleX;
            var th = texture.GetHeight() * scaleY;

            var windowWidth = (float)AppState.mainWindow.ClientWidth();
            var windowHeight = (float)AppState.mainWindow.ClientHeight();

            float temp;

            // A quarter turn swaps the image's on-screen width and height.
            if (angle == 90 || angle == 270)
            {
                temp = tw; tw = th; th = temp;
            }

            float Scale, w, h, bottom, top, left, right;
            if (fillScreen)
            {
                Scale = tw / th;
                w = windowWidth / Scale;
                // The window is relatively taller than the image, so the image spans the full
                // width and is centred vertically.
                if (w < windowHeight)
                {
                    Scale = th / tw;
                    w = windowWidth * Scale;

                    top = (windowHeight - w) / 2;
                    bottom = top + w;
                    left = 0;
                    right = windowWidth;
                }
                else if (w > windowHeight)
                {
                    Scale = tw / th;
                    h = windowHeight * Scale;

                    left = (windowWidth - h) / 2;
                    right = left + h;
                    top = 0;
                    bottom = windowHeight;
                }
                else
                {
                    Scale = 1;
                    left = 0;
                    right = windowWidth;
                    top = 0;
                    bottom = windowHeight;
                }
            }
            else
            {
                Scale = 1;
                left = 0;
                right = windowWidth;
                top = 0;
                bottom = windowHeight;
            }


            // In exact-copy mode the active shader, if there is one, is bound only around this
            // draw and released after DrawTexture. The other mode calls DrawTextureCentered and
            // never touches the shader.
            if (AppState.exactCopyMode && RenderWindow.ActiveShader != null)
            {
                RenderWindow.ActiveShader.Use();
            }
            texture.Bind(0);

            if (AppState.exactCopyMode)
            {
                AppState.mainWindow.DrawTexture(left, top, right - left - 1, bottom - top - 1, rgbmask, angle);
                if (RenderWindow.ActiveShader != null)
                {
                    RenderWindow.ActiveShader.Unuse();
                }
            }
            else
            {
                AppState.mainWindow.DrawTextureCentered(left, top, right - left - 1, bottom - top - 1, rgbmask, angle);
            }
            // Each call overwrites these fields, so after a frame they hold the rectangle of the
            // last layer drawn.
            LayerX = left;
            LayerY = top;
            LayerWidth = right - left;
            LayerHeight = bottom - top;
        }
        public static bool Paused = false;

        /// <summary>
        /// The starting values match the 960x768 debugger buffer Main creates. The first DrawScaled
        /// call replaces them.
        /// </summary>
        public static float LayerX = 0.0f;
        public static float LayerY = 0.0f;
        public static float LayerWidth = 960.0f;
        public static float LayerHeight = 768.0f;

        public static bool ScaleEnabled = true;
        /// <summary>
        /// Counts frames since the last FPS sample. The main loop increments it without sound; with
        /// sound, the audio thread adds the number of processed buffers. Main halves it after each
        /// sample of more than two seconds to show a per-second rate, then resets it.
        /// </summary>
        public static int FrameCounter = 0;
        public static DateTime LastFpsSample = DateTime.Now;

        /// <summary>
        /// Acts only when Emulator.uiHasChanged is set, and clears the flag first so one change is
        /// handled once. While holding the window write lock, it applies changes twice, first with
        /// reconfigureUI true and then false, around LoadFile(null), restoring the cursor after
        /// each. It then rebuilds and sets every channel and mask of colourMask to 255.
        /// </summary>
        public static void ResetMachine()
        {
            if (Emulator.uiHasChanged)
            {
                Emulator.uiHasChanged = false;
                Emulator.mainWindowMutex.EnterWriteLock();

                AppState.reconfigureUI = true;
                // Mouse capture is dropped before reconfiguring. UpdateMouseLook captures again
                // only on a new button press.
                AppState.mouseCaptured = false;
                Emulator.ApplyChanges();
                RestoreCursor();
                Emulator.LoadFile(null);
                AppState.reconfigureUI = false;
                Emulator.ApplyChanges();
                RestoreCursor();
                Emulator.Rebuild();

                AppState.colourMask.R = 255;
                AppState.colourMask.G = 255;
                AppState.colourMask.B = 255;
                AppState.colourMask.A = 255;
                AppState.colourMask.RGBA1Mask = 255;
                AppState.colourMask.RGBA2Mask = 255;
                AppState.colourMask.RGBA3Mask = 255;
                AppState.colourMask.RGBA4Mask = 255;

                Emulator.mainWindowMutex.ExitWriteLock();
            }
        }
        /// <summary>
        /// Sets the native window cursor and stores the choice in AppState, so RestoreCursor can
        /// reapply it later.
        /// </summary>
        public static void SetCursorVisible(bool visible)
        {
            AppState.mainWindow.nativeHandle().CursorVisible = visible;
            AppState.cursorVisible = visible;
        }
        /// <summary>
        /// Reapplies the stored cursor visibility only when the emulator flags that the cursor was
        /// reset. The flag is cleared first, so this happens once per reset.
        /// </summary>
        public static void RestoreCursor()
        {
            if (Emulator.uiCursorIsReset)
            {
                Emulator.uiCursorIsReset = false;
                SetCursorVisible(AppState.cursorVisible);
            }
        }
        /// <summary>
        /// Screen coordinates of the window centre, recomputed on every UpdateMouseLook call.
        /// </summary>
        private static int mouseCenterX = 0;
        private static int mouseCenterY = 0;

        /// <summary>
        /// The last masked button state seen. Capture starts on a change to Wait, and this is reset
        /// to None whenever the window loses focus.
        /// </summary>
        private static SyncOptions mouseButtonsHeld = SyncOptions.None;

        /// <summary>
        /// Number of running audio loops, changed with Interlocked on entry to and exit from
        /// RunAudioLoop.
        /// </summary>
        public static long ActiveThreads = 0L;

        /// <summary>
        /// Update the mouse position- and buttons
        /// now capturing mouse deltas
        /// </summary>
        public static void UpdateMouseLook()
        {
            // ToScreenPoint writes its output into W and H, so after that call they hold the
            // window centre in screen coordinates, not the window size.
            var ws = AppState.mainWindow.nativeHandle();
            var X = ws.X;
            var W = ws.Width;
            var Y = ws.Y;
            var H = ws.Height;

            ws.ToScreenPoint(W / 2, H / 2, out W, out H);

            mouseCenterX = W;
            mouseCenterY = H;

            int mouseX;
            int mouseY;

            AppState.mouse.GetCursorPosition(out mouseX,out mouseY);

            AppState.mouseWindowFocus = ws.Focused;
            // Without focus, capture is released, the remembered buttons are cleared and no delta
            // is added.
            if (!AppState.mouseWindowFocus)
            {
                AppState.mouseCaptured = false;
                mouseButtonsHeld = SyncOptions.None;
                return;
            }

            // Only the Wait bit of the button state is kept. Capture begins when the masked state
            // changes to exactly Wait, unless the UI profile is on or the cursor is in the title
            // bar. Nothing here ends capture when the button is released.
            SyncOptions CurrentMouseButtons=  AppState.mouse.GetButtons() & SyncOptions.Wait;
            if (CurrentMouseButtons!= mouseButtonsHeld)
            {
                mouseButtonsHeld = CurrentMouseButtons;
                if (CurrentMouseButtons == SyncOptions.Wait && !AppState.UISteamProfile && !AppState.mouse.IsCursorInTitleBar())
                {
                    AppState.mouseCaptured = true;
                }
            }

            if (!AppState.mouseCaptured)
            {
                return;
            }

            // Each delta is a third of the cursor's offset from the centre, clamped to ±32, with Y
            // inverted so upward motion is positive. For example, 150 pixels right gives 50, which
            // is clamped to 32. Integer division truncates toward zero, so offsets from -2 to 2
            // give 0.
            var clamp = 32;
            var dx = (mouseX - mouseCenterX)/3;
            var dy = (mouseCenterY - mouseY)/3;

            if (dx > clamp)
                dx = clamp;
            if (dx < -clamp)
                dx = -clamp;
            if (dy > clamp)
                dy = clamp;
            if (dy < -clamp)
                dy = -clamp;

            // The deltas are added to running totals in AppState, so several calls between reads
            // add up.
            AppState.mouseDeltaX += dx;
            AppState.mouseDeltaY += dy;

            // Warping the cursor back to the centre means the next call measures only new
            // movement. With warping turned off by its switch, each call measures the full offset
            // from the centre again.
            if (AppState.PSGCaptureMouseWarp)
            {
                AppState.mouse.SetCursorPosition(mouseCenterX, mouseCenterY);
            }
        }

        /// <summary>
        /// Decodes the bytes with the platform default encoding. It then takes the text that starts
        /// just after the first marker and ends at the second marker.
        /// </summary>
        public static void ReadHeaderValue(String _User, byte[] _Rgb128)
        {
            var Search = StringDecryptor.Text84();
            var Finish = StringDecryptor.Text85();

            var RGB128 = Encoding.Default.GetString(_Rgb128);
            var I = RGB128.IndexOf(Search) + Search.Length;
            var II = RGB128.IndexOf(Finish);

            var Value = RGB128.Substring(I, II - I);
        }
        /// <summary>
        /// Records the default display's size, depth and refresh rate, then builds DataDirectory
        /// under the per-user local application data folder and creates it. Any exception while
        /// building the folder is caught and ignored, so DataDirectory keeps whatever value it had
        /// reached.
        /// </summary>
        public static void InitDisplay()
        {
            Display = DisplayDevice.GetDisplay(DisplayIndex.Default);
            DisplayWidth = Display.Width;
            DisplayHeight = Display.Height;
            DisplayBitsPerPixel = Display.BitsPerPixel;
            DisplayRefreshRate = Display.RefreshRate;

            try
            {
                DataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                DataDirectory = Path.Combine(DataDirectory, StringDecryptor.Text86());
                Directory.CreateDirectory(DataDirectory);
            }
            catch
            {
            }
        }

        /// <summary>
        ///  runs the audio in a thread
        /// </summary>
        public static void RunAudioLoop()
        {
            // Runs on AudioThread. The inner loop spins until OpenAL reports at least one
            // processed buffer on the audio source, or until the window or the app is exiting.
            // Each processed batch polls joysticks, updates mouse capture and unqueues buffers,
            // then adds the processed count to FrameCounter. ActiveThreads counts this thread for
            // as long as it runs.
            Interlocked.Increment(ref ActiveThreads);
            while (true)
            {
                var als = Emulator.audio;
                var position = 0;

                do
                {
                    if (AppState.mainWindow.IsExiting() || AppState.exit)
                    {
                        break;
                    }
                    AL.GetSource(als.Source, ALGetSourcei.BuffersProcessed, out position);
                }while (position==0);

                // The exit checks repeat here because the inner break can leave position at 0. The
                // outer loop must end rather than start another wait.
                if (AppState.mainWindow.IsExiting())
                {
                    break;
                }

                if (AppState.exit)
                {
                    break;
                }

                if (position > 0)
                {
                    AppState.joysticks.Poll();
                    UpdateMouseLook();
                    als.UnqueueBuffers();
                }

                // Interlocked is needed because the main thread reads FrameCounter and resets it
                // with Interlocked.Exchange.
                Interlocked.Add(ref FrameCounter, position);
            }
            Interlocked.Decrement(ref ActiveThreads);
        }
        /// <summary>
        /// Accepts a file as an SD card image when it is non-empty, exists, lacks all three
        /// excluded extensions and can be opened by SDCard.Open. On success the card is closed and
        /// the path stored in configFileSDCardFileName. If opening fails and the first two bytes
        /// are 'P','K' (a zip signature), a message is shown. Every failure returns false.
        /// </summary>
        public static bool IsSdCardImage(string _File)
        {
            if (string.IsNullOrEmpty(_File))
            {
                return false;
            }

            if (!File.Exists(_File))
            {
                return false;
            }
            // These are the same three extensions that IsNextImage requires and that Main uses to
            // split command-line files.
            string ext = Path.GetExtension(_File).ToLower();

            if ((ext.EndsWith(StringDecryptor.Text87())) ||
                (ext.EndsWith(StringDecryptor.Text88())) ||
                (ext.EndsWith(StringDecryptor.Text89())))
            {
                return false;
            }

            var card = SDCard.Open(_File);
            if (card==null)
            {
                // ReadByte returns -1 at end of file, so a file shorter than two bytes never
                // matches the letters.
                FileStream fs = File.Open(_File, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                int b1 = fs.ReadByte();
                int b2 = fs.ReadByte();
                fs.Close();

                if ((b1=='P') && (b2=='K')) // PKZip zip thing..
                {
                    MessageBox.Show(StringDecryptor.Text90(), StringDecryptor.Text91());
                }
                return false;
            }
            card.Close();

            AppState.configFileSDCardFileName = _File;

            return true;
        }
        /// <summary>
        /// The opposite test: only the three extensions are considered. A file starting with the
        /// ASCII bytes "Next" is accepted. So is a file of exactly 49179 or 131103 bytes, but only
        /// under two of the extensions. Errors opening or reading return false.
        /// </summary>
        public static bool IsNextImage(string _File)
        {
            if (string.IsNullOrEmpty(_File))
            {
                return false;
            }

            if (!File.Exists(_File))
            {
                return false;
            }
            string ext = Path.GetExtension(_File).ToLower();

            if ((!ext.EndsWith(StringDecryptor.Text87())) &&
                (!ext.EndsWith(StringDecryptor.Text88())) &&
                (!ext.EndsWith(StringDecryptor.Text89())))
            {
                return false;
            }

            try
            {
                FileStream fs = File.Open(_File, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                var l = fs.Length;
                var bs = new byte[4];
                // Read can fill fewer than 4 bytes. Unfilled entries stay 0 and fail the signature
                // comparison.
                fs.Read(bs, 0, 4);
                fs.Close();

                if (bs[0] == 'N' && bs[1] == 'e' && bs[2] == 'x' && bs[3] == 't')
                {
                    return true;
                }
                else if (l == 49179 || l == 131103) // length og initial snapshot is 49179 or 131103
                {
                    if (ext.EndsWith(StringDecryptor.Text88()) || ext.EndsWith(StringDecryptor.Text89()))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Pushes vSyncProposed to the window only when it differs from the applied mode. Calling
        /// this every frame therefore doesn't reset VSync each time.
        /// </summary>
        private static void UpdateVSyncMode()
        {
            if (AppState.vSyncProposed != AppState.vSyncMode)
            {
                AppState.vSyncMode = AppState.vSyncProposed;
                AppState.mainWindow.VSync(AppState.vSyncProposed);
            }
        }
        /// <summary>
        /// Starts the program with the Text69 argument value and blocks the calling thread until it
        /// exits. Main uses it for the sound setup program.
        /// </summary>
        public static void RunProcess(string _process)
        {
            Process.Start(_process, StringDecryptor.Text69()).WaitForExit();
        }
        /// <summary>
        /// false restores the desktop mode. true does nothing if the current rate is already within
        /// 1 Hz of AppState.refreshRate. Otherwise it picks the first mode with the current size
        /// and depth and a rate within 1 Hz, switches to it and turns VSync on. Example: a 60 Hz
        /// desktop with refreshRate 50 accepts a 49 to 51 Hz mode. If none matches, the list is
        /// scanned five times and nothing changes.
        /// </summary>
        public static void SetDisplayMode(bool enable)
        {
            if (enable==false)
            {
                Display.RestoreResolution();
            }
            else
            {
                if (Math.Abs(Display.RefreshRate- AppState.refreshRate)<=1)
                {
                    // nothing to do
                }
                else
                {
                    for (int i = 0;i<5;i++)
                    {
                        foreach (var dr in Display.AvailableResolutions)
                        {
                            if (dr.Width == Display.Width &&
                                dr.Height == Display.Height &&
                                dr.BitsPerPixel == Display.BitsPerPixel &&
                                (Math.Abs(dr.RefreshRate - AppState.refreshRate) <= 1))
                            {
                                Display.ChangeResolution(dr.Width, dr.Height, dr.BitsPerPixel, dr.RefreshRate);
                                AppState.mainWindow.VSync(AppState.vSyncProposed = VSyncMode.On);
                                return;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Joins the arguments with the Text92 separator between them, but not after the last, so
        /// a, b, c becomes a, sep, b, sep, c. It then runs the Text93 program hidden, without shell
        /// execute, and waits for it to exit.
        /// </summary>
        public static void RunExternal(params string[] _args)
        {
            var args = StringDecryptor.Text69();
            int i;
            for (i=0;i<_args.Length;i++)
            {
                args += _args[i];
                if (i != (_args.Length-1))
                {
                    args += StringDecryptor.Text92();
                }
            }

            Process process = new Process();
            process.StartInfo.FileName = StringDecryptor.Text93();
            process.StartInfo.Arguments = args;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.UseShellExecute = false;
            process.Start();
            process.WaitForExit();
        }

        /// <summary>
        /// Turns WebClient.DownloadFileAsync into a blocking call. Progress events update
        /// downloadProgress. The completion handler records failure on error or cancellation and
        /// forces the value to 100. The caller sleeps in 100 ms steps until it reaches 100, then
        /// returns true unless the download failed. downloadProgress is one static field, so
        /// concurrent downloads would share it.
        /// </summary>
        public static bool DownloadFile(string _url, string _tempfile)
        {
            downloadProgress = 0;

            var client = new WebClient();
            // This setting is process-wide and is made before the request starts.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            if (! _url.EndsWith(StringDecryptor.Text94()))
            {
                client.Headers.Add(StringDecryptor.Text95(), StringDecryptor.Text96());
            }
            client.DownloadProgressChanged += Client_DownloadProgressChanged;
            var failed = false;
            client.DownloadFileCompleted += (sender, e) => { failed = e.Error != null || e.Cancelled; downloadProgress = 100; };
            client.DownloadFileAsync(new Uri(_url), _tempfile);

            // Block whilst the download is in progress
            while (downloadProgress < 100)
            {
                Thread.Sleep(100);
            }
            client.Dispose();

            return !failed;
        }
        /// <summary>
        /// volatile so the sleeping loop sees writes made from the WebClient event callbacks.
        /// </summary>
        private static volatile float downloadProgress = 0;
        private static void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            downloadProgress = e.ProgressPercentage;
        }

        /// <summary>
        /// Downloads a page into a temp file and reads it as text to find a download link. If the
        /// first marker is found, the link is the text between a second marker and a terminator.
        /// Otherwise it runs from a fallback marker up to the terminator. Because both checks use I
        /// &gt; 0, a marker at index 0 counts as absent and the Text98 default is kept. The link is
        /// downloaded into _tempfile only if it starts with the required prefix, and that
        /// download's result is returned.
        /// </summary>
        public static bool CheckLatestVersion(string _tempfile)
        {
            Logger.WriteLine(StringDecryptor.Text97(), new object[0]);
            var downloadFrom = StringDecryptor.Text98();
            var tempArchiveLocation = Path.GetTempFileName();
            DownloadFile(StringDecryptor.Text99(), tempArchiveLocation);
            var content = File.ReadAllText(tempArchiveLocation);
            var I = content.IndexOf(StringDecryptor.Text100());
            if (I > 0)
            {
                I = content.IndexOf(StringDecryptor.Text101(), I);
                var II = I + StringDecryptor.Text101().Length;
                I = content.IndexOf(StringDecryptor.Text102(), II);
                downloadFrom = content.Substring(II, I - II);
            }
            else
            {
                I = content.IndexOf(StringDecryptor.Text103());
                if (I > 0)
                {
                    var II = content.IndexOf(StringDecryptor.Text102(), I);
                    downloadFrom = content.Substring(I, II - I);
                }
            }
            if (!string.IsNullOrEmpty(downloadFrom) && downloadFrom.StartsWith(StringDecryptor.Text104()))
            {
                Logger.WriteLine(StringDecryptor.Text105() + downloadFrom, new object[0]);
                return DownloadFile(downloadFrom, _tempfile);
            }

            return false;
        }

        /// <summary>
        /// Downloads the archive into a new temp file. Only if that succeeds does it run the
        /// external program with arguments naming the archive and _runnerArchivedFile, waiting for
        /// it to finish. Any exception is caught and ignored, so Main continues starting up either
        /// way.
        /// </summary>
        public static void DownloadAndRunUpdate(string _runnerArchivedFile)
        {
            try
            {
                var tempArchiveLocation = Path.GetTempFileName();
                if (CheckLatestVersion(tempArchiveLocation))
                {
                    Logger.WriteLine(StringDecryptor.Text106() + _runnerArchivedFile, new object[0]);
                    RunExternal(StringDecryptor.Text107() + tempArchiveLocation + StringDecryptor.Text102(), StringDecryptor.Text108() + _runnerArchivedFile + StringDecryptor.Text102(), StringDecryptor.Text109(), StringDecryptor.Text110());
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Compares the bytes returned by Emulator.HexBytes(_file) with a file resolved under the
        /// Text111 prefix. It returns false on any length or byte difference. When the bytes match
        /// and _reflect is set, the compared file is loaded as an assembly before returning true.
        /// Any exception returns false.
        /// </summary>
        internal static bool VerifyFileMatches(string _file, string _otherFile, bool _reflect)
        {
            try
            {
                var originalFile = Emulator.HexBytes(_file);
                var trustedFileToCompareAgainst = Path.GetFullPath(StringDecryptor.Text111() + _otherFile);

                var x = File.ReadAllBytes(trustedFileToCompareAgainst);
                if (originalFile.Length != x.Length)
                {
                    return false;
                }

                for (var i=0;i< originalFile.Length;i++)
                {
                    if (originalFile[i] != x[i])
                    {
                        return false;
                    }
                }

                if (_reflect)
                {
                    System.Reflection.Assembly.LoadFile(trustedFileToCompareAgainst);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// The STA attribute is needed for the Windows Forms message boxes shown during startup.
        /// The steps run in a fixed order: AppState.Configure runs before ParseArguments, so switch
        /// values are applied after it. The window exists before the textures and mouse are
        /// created. Emulator.Initialise runs after input setup, and plugins load before the
        /// recording store is handed to them.
        /// </summary>
        [STAThread]
        private static void Main(string[] _args)
        {
            // The flag set here later chooses the mouse implementation and gates the prompt for a
            // missing command-line file.
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                Platform = ScrollDirection.Up;
            }
            else if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Platform = ScrollDirection.Down;
            }
            else
            {
                Platform = ScrollDirection.None;
            }

            Logger.WriteLine(StringDecryptor.Text112(), new object[0]);

            AppState.startPath = Environment.CurrentDirectory;

            InitDisplay();
            Emulator.exePath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

            Logger.WriteLine(StringDecryptor.Text113(), new object[0]);

            AppState.Configure(true);

            CommandLineArgs = _args;
            ParseArguments(_args);

            Logger.WriteLine(StringDecryptor.Text114(), new object[0]);


            // Decide if an img or nex file has been provided on the command line


            if (AppState.commandLineFile != StringDecryptor.Text69())
            {
                // A file without the three extensions becomes the SD card name (unless one was
                // already specified), and commandLineFile is cleared so Emulator.LoadFile never
                // sees it. A file with one of those extensions stays in commandLineFile to be
                // loaded later. If IsNextImage accepts it, non-core mode is chosen and the SD name
                // defaults to the file's folder.
                var ext = Path.GetExtension(AppState.commandLineFile).ToLower();

                if (!ext.EndsWith(StringDecryptor.Text87()) &&
                    !ext.EndsWith(StringDecryptor.Text88()) &&
                    !ext.EndsWith(StringDecryptor.Text89()))
                {
                    // Only when Platform is None does a missing file bring up the Yes/No prompt.
                    // Yes downloads and runs the update with the missing path as its target.
                    if ((!File.Exists(AppState.commandLineFile)) && 
                        ( Platform == ScrollDirection.None))
                    {
                        var result = MessageBox.Show(StringDecryptor.Text115(),
                                   StringDecryptor.Text116(),
                                   MessageBoxButtons.YesNo);

                        if (result == DialogResult.Yes)
                        {
                            DownloadAndRunUpdate(AppState.commandLineFile);
                        }
                    }
                    // On success IsSdCardImage has already stored the path in
                    // configFileSDCardFileName. The block below additionally normalises
                    // backslashes when no SD name was specified.
                    if (IsSdCardImage(AppState.commandLineFile))
                    {
                        AppState.RebootLog = true;
                        AppState.useCoreImage = true;
                        AppState.configCoreFile = true;
                        AppState.EnableLog(false);

                        if (!AppState.configFileSDCardSpecified)
                        {
                            AppState.configFileSDCardFileName = AppState.commandLineFile;
                            AppState.configFileSDCardFileName = AppState.configFileSDCardFileName.Replace('\\', '/');
                        }
                        AppState.commandLineFile = StringDecryptor.Text69();
                    }
                    else
                    {
                        AppState.RebootLog = false;
                        AppState.useCoreImage = false;
                        AppState.configCoreFile = false;
                        AppState.EnableLog(true);

                        if (!AppState.configFileSDCardSpecified)
                        {
                            AppState.configFileSDCardFileName = AppState.commandLineFile;
                            AppState.configFileSDCardFileName = AppState.configFileSDCardFileName.Replace('\\', '/');
                        }
                        AppState.commandLineFile = StringDecryptor.Text69();
                    }
                }
                else if (ext.EndsWith(StringDecryptor.Text87()) ||
                    ext.EndsWith(StringDecryptor.Text88()) ||
                    ext.EndsWith(StringDecryptor.Text89()))
                {
                    if (IsNextImage(AppState.commandLineFile))
                    {
                        AppState.RebootLog = false;
                        AppState.useCoreImage = false;
                        AppState.configCoreFile = false;
                        AppState.EnableLog(true);

                        if (!AppState.configFileSDCardSpecified)
                        {
                            AppState.configFileSDCardFileName = Path.GetDirectoryName(AppState.commandLineFile);
                        }
                    }
                }

                // Falls back to the Text111 value when nothing set a name, for example a
                // snapshot-style file that IsNextImage rejected.
                if (String.IsNullOrEmpty(AppState.configFileSDCardFileName))
                {
                    AppState.configFileSDCardFileName = StringDecryptor.Text111();
                }
            }

            // On Windows platform IDs only, checks for the sound library and offers to run a setup
            // program from the executable's folder. No turns sound off for this session. Yes runs
            // the program and waits, without checking again afterwards.
            if (AppState.soundEnabled)
            {
                var PlatformId = Environment.OSVersion.Platform;
                if ( PlatformId == PlatformID.Win32NT || 
                     PlatformId == PlatformID.Win32Windows ||
                     PlatformId == PlatformID.WinCE)
                {
                    Logger.WriteLine(StringDecryptor.Text117(), new object[0]);

                    var nativeMethods = new NativeMethods();

                    if (!nativeMethods.HasSoundLibrary())
                    {
                        var result = MessageBox.Show(StringDecryptor.Text118(), StringDecryptor.Text119(), MessageBoxButtons.YesNo);
                        if (result == DialogResult.No) {
                            AppState.soundEnabled = false;
                        }
                        else
                        {
                            Logger.WriteLine(StringDecryptor.Text120(), new object[0]);
                                        
                            var exePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                            var soundSetupProgram = Path.Combine(exePath, StringDecryptor.Text121());
                            RunProcess(soundSetupProgram);
                        }
                    }
                }
            }
            // Started here and stopped by StopRenderThread during teardown, after the frame loop
            // ends.
            VideoMemory.StartRenderThread();

            Logger.WriteLine(StringDecryptor.Text122(), new object[0]);

            AppState.nexCount = 0;
            // uart0 always gets a link: a SerialBridge when a device name was given, otherwise a
            // ProtocolSession. uart1 is reset to null and gets a SerialBridge only when it has a
            // name.
            if (AppState.uart0DeviceName != StringDecryptor.Text69())
            {
                AppState.uart0Link = new SerialBridge();
            }
            else
            {
                AppState.uart0Link = new ProtocolSession();
            }
            AppState.uart0Link.SetPortName(AppState.uart0DeviceName);
            AppState.uart0Link.IsConnected();

            AppState.uart1Link = null;
            if (AppState.uart1DeviceName != StringDecryptor.Text69())
            {
                AppState.uart1Link = new SerialBridge();
                AppState.uart1Link.SetPortName(AppState.uart1DeviceName);
                AppState.uart1Link.IsConnected();
            }


            // A new label table is created in every case. RecordTable.LoadData runs only when a
            // snapshot switch was given, using that switch's clear flag.
            Emulator.asmLabels = new RecordTable();
            if (AppState.loadSnapshot)
            {
                Logger.WriteLine(StringDecryptor.Text123(), new object[0]);

                RecordTable.LoadData(AppState.snapshotClearAfterLoad);
            }

            Logger.WriteLine(StringDecryptor.Text124(), new object[0]);
            AppState.mainWindow = RenderWindowFactory.Create();

            // The base size is 320x256 times the scale, swapped for quarter-turn rotations. For
            // example, scale 2 with rotation 90 gives 512x640.
            var height = 256 * AppState.scale;
            var width = 320 * AppState.scale;

            if ((VideoMemory.ScreenRotation == 90) || (VideoMemory.ScreenRotation == 270))
            {
                var temp = width;
                width = height;
                height = temp;
            }
            Logger.WriteLine(StringDecryptor.Text125(), new object[0]);
            AppState.mainWindow.Initialise(width,height);

            Logger.WriteLine(StringDecryptor.Text126(), new object[0]);

            // The layers are 640x256 and are always drawn with a vertical scale of 2, giving them
            // a 640x512 aspect. The debugger texture starts at 960x768 to match BufferWidth and
            // BufferHeight, which the no-sound loop later resizes to the window.
            MainLayer = AppState.mainWindow.newTexture(640,256, null);
            SecondLayer = AppState.mainWindow.newTexture(640,256, null);
            ThirdLayer = AppState.mainWindow.newTexture(640,256, null);

            VideoMemory.DebuggerTexture = AppState.mainWindow.newTexture(960,768, null);
            VideoMemory.BufferWidth = 960;
            VideoMemory.BufferHeight = 768;

            // macOS uses NativeMouseSystem and other platforms use MouseTracker. A nonzero result
            // from Initialize sets AppState.mouse to null.
            if (Platform == ScrollDirection.Up)
            {
                AppState.mouse = new NativeMouseSystem(AppState.mainWindow.nativeHandle());
            }
            else
            {
                AppState.mouse = new MouseTracker(AppState.mainWindow.nativeHandle());
            }
            if (AppState.mouse.Initialize() != 0)
            {
                AppState.mouse = null;
            }
            AppState.joysticks = new JoystickPoller();
            AppState.joysticks.AddConnectedHandler(new JoystickChangedHandler(DisplayJoyStickCaps));
            AppState.joysticks.AddDisconnectedHandler(new StatusHandler(DisplayJoystickRemoved));

            Logger.WriteLine(StringDecryptor.Text127(), new object[0]);

            Emulator.Initialise(true);

            // ROM versions up to and including 518 turn fastLoadTrap off.
            if (AppState.romVersion <= 518)
            {
                AppState.fastLoadTrap = false;
            }

            Logger.WriteLine(StringDecryptor.Text128(), new object[0]);

            PluginManager.LoadDirectory(Emulator.exePath);

            // The recording file goes in the same per-user folder as DataDirectory. The folder is
            // created if needed, then the store is passed to plugins through a named function.
            if (AppState.recordingEnabled)
            {
                var recordingPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                Logger.WriteLine(StringDecryptor.Text129(), new object[0]);
                recordingPath = Path.Combine(recordingPath, StringDecryptor.Text86());
                Directory.CreateDirectory(recordingPath);
                recordingPath = Path.Combine(recordingPath, AppState.recordingFileName);
                Recording = new FileStore(recordingPath);
                Logger.WriteLine(StringDecryptor.Text130(), new object[0]);
                PluginManager.InvokeFunction(StringDecryptor.Text131(), new object[] { Recording });
            }

            AppState.mouseCaptured = false;

            if (AppState.fullscreenWindow)
            {
                AppState.mainWindow.EnterFullScreen();
            }

            // Only snapshot-style files are still in commandLineFile at this point. They are
            // loaded once the emulator and plugins are ready.
            if (AppState.commandLineFile != StringDecryptor.Text69())
            {
                Logger.WriteLine(StringDecryptor.Text132() + AppState.commandLineFile, new object[0]);
                Emulator.LoadFile(AppState.commandLineFile);
            }

            if (AppState.loadOnStart)
            {
                AppState.autoRun = true;
            }

            // Runs one emulator update and reclaims a frame block and a row buffer before the
            // window is shown.
            Emulator.Update();
            VideoMemory.ReclaimBlock();
            VideoMemory.ReclaimRowBuffer();

            if (AppState.soundEnabled)
            {
                Emulator.audio.Pause(false);
            }

            AppState.mainWindow.SetVisible(true);

            // The rate is 50 by default, 60 with the VSync-rate switch, and 0 with the rate
            // switch, which overrides both. useVSync turns VSync on at once. Otherwise only the
            // proposal is set to Off, and UpdateVSyncMode applies it in the loop.
            AppState.refreshRate = 50.0f;
            if (AppState.vSyncRefreshRate)
            {
                AppState.refreshRate = 60.0f;
            }

            if (AppState.useVSync)
            {
                AppState.mainWindow.VSync(AppState.vSyncProposed = VSyncMode.On);
            }
            else
            {
                AppState.vSyncProposed = VSyncMode.Off;
            }

            if (AppState.rate0)
            {
                AppState.refreshRate = 0.0f;
            }

            // The full-screen switch asks SetDisplayMode for a display mode at the chosen refresh
            // rate and then forces VSync on.
            if (AppState.fullscreen)
            {
                Logger.WriteLine(StringDecryptor.Text133(), new object[0]);

                SetDisplayMode(true);
                AppState.mainWindow.VSync(VSyncMode.On);
            }

            // Resets the FPS sample right before the loop, so the first reading covers only loop
            // time.
            AppState.started = true;
            FrameCounter = 0;
            LastFpsSample = DateTime.Now;

            if (AppState.soundEnabled)
            {
                Logger.WriteLine(StringDecryptor.Text134(), new object[0]);

                // OpenTK makes its input driver on first use without a lock; made here first, the
                // audio thread's polls cannot make a second one that outlives the shutdown
                AppState.joysticks.Poll();
                // The thread starts only after everything it touches (joysticks, mouse capture,
                // audio) exists.
                AudioThread = new Thread(RunAudioLoop);
                AudioThread.Start();
            }

            var splashScreenRenderered = false;

            IntPtr previousRendering = IntPtr.Zero, previousScreen = IntPtr.Zero, previousDebug = IntPtr.Zero, previousOverlay = IntPtr.Zero;

            // With sound, this loop checks for exit before processing events; joystick and mouse
            // polling happen on the audio thread, and this loop does not call Emulator.Update.
            // Without sound, events are processed first and exit is checked after. The debugger
            // buffer is then resized, input polled, Emulator.Update run and one frame counted.
            // Both paths then upload and composite the layers and update the FPS title.
            while (true)
            {
                AppState.frameCounter++;
                // While the splash flag is false, the frame pointers are cleared on each pass and
                // refilled from VideoMemory below.
                if (!splashScreenRenderered)
                {
                    previousRendering = IntPtr.Zero;
                    previousScreen = IntPtr.Zero;
                    previousOverlay = IntPtr.Zero;
                }

                RestoreCursor();
                ResetMachine();
                PluginManager.OsTickPlugins();

                if (AppState.soundEnabled)
                {
                    if (AppState.mainWindow.IsExiting() || AppState.exit)
                    {
                        break;
                    }
                    AppState.mainWindow.ProcessEvents();
                    UpdateVSyncMode();
                    AppState.mainWindow.UpdateVSync(AppState.refreshRate);
                }
                else
                {
                    AppState.mainWindow.ProcessEvents();
                    if (AppState.mainWindow.IsExiting() || AppState.exit)
                    {
                        break;
                    }
                    UpdateVSyncMode();

                    // The client size is clamped to at least 540x454, so a 500x800 window gives
                    // 540x800. When the result differs from the buffer, the debugger texture is
                    // disposed, the row buffers are rebuilt and a texture of the new size is
                    // created.
                    var W2 = AppState.mainWindow.ClientWidth();
                    if (W2 < 540)
                    {
                        W2 = 540;
                    }
                    var H2 = AppState.mainWindow.ClientHeight();
                    if (H2 < 454)
                    {
                        H2 = 454;
                    }
                    if ((W2 != VideoMemory.BufferWidth) || (H2 != VideoMemory.BufferHeight))
                    {
                        VideoMemory.BufferWidth = W2;
                        VideoMemory.BufferHeight = H2;
                        VideoMemory.ViewWidth = VideoMemory.BufferWidth;
                        VideoMemory.DebuggerTexture.Dispose();
                        VideoMemory.RebuildRowBuffers();
                        VideoMemory.DebuggerTexture = AppState.mainWindow.newTexture(VideoMemory.BufferWidth,VideoMemory.BufferHeight, null);
                    }
                    AppState.mainWindow.UpdateVSync(AppState.refreshRate);
                    AppState.joysticks.Poll();
                    UpdateMouseLook();
                    Emulator.Update();

                    FrameCounter++;
                }

                // After the window moves, the released blocks are recycled.
                if (AppState.mainWindow.nativeHandle().HasMoved())
                {
                    VideoMemory.RecycleBlocks();
                }

                if (!splashScreenRenderered)
                {
                    // A successfully reclaimed block also becomes LastFrameBlock, so later passes
                    // with no new block can redraw it.
                    previousRendering = VideoMemory.ReclaimBlock();
                    if (previousRendering != IntPtr.Zero)
                    {
                        VideoMemory.LastFrameBlock = previousRendering;
                    }
                    previousOverlay = VideoMemory.ReclaimRowBuffer();
                }

                AppState.mainWindow.Clear(0u);

                if (previousRendering == IntPtr.Zero)
                {
                    // our texture has gone, so re-use the previous one
                    previousRendering = VideoMemory.LastFrameBlock;
                }

                MainLayer.Upload(previousRendering);

                // More than two released blocks are recycled as a backlog. Exactly two lets one
                // more be reclaimed into SecondLayer for blending on this pass.
                if (splashScreenRenderered || (VideoMemory.ReleasedBlocks.Count > 2))
                {
                    VideoMemory.RecycleBlocks();
                }
                else if (VideoMemory.ReleasedBlocks.Count > 1)
                {
                    previousScreen = VideoMemory.ReclaimBlock();
                    SecondLayer.Upload(previousScreen);
                }

                // When an extra frame was available, MainLayer is drawn with full mask and
                // SecondLayer on top under the second mask value, and that frame is copied into
                // ThirdLayer. On the next pass ThirdLayer is drawn with full mask and MainLayer
                // masked on top, then previousDebug is cleared. Otherwise MainLayer is drawn
                // alone.
                if (previousDebug != IntPtr.Zero)
                {
                    DrawScaled(ThirdLayer, 1, 2, uint.MaxValue, VideoMemory.ScreenRotation);
                    DrawScaled(MainLayer, 1, 2, 2164260863, VideoMemory.ScreenRotation);
                    previousDebug = IntPtr.Zero;
                }
                else if (previousScreen != IntPtr.Zero)
                {
                    DrawScaled(MainLayer, 1, 2, uint.MaxValue, VideoMemory.ScreenRotation);
                    DrawScaled(SecondLayer, 1, 2, 2164260863, VideoMemory.ScreenRotation);

                    ThirdLayer.Upload(previousScreen);
                    previousDebug = previousScreen;
                }
                else
                {
                    DrawScaled(MainLayer, 1, 2, uint.MaxValue, VideoMemory.ScreenRotation);
                }

                // The debugger texture is drawn over the frame only in the UI profile, when its
                // image isn't disabled and overlayMode is 0. It uses a scale of 1,1 and keeps its
                // own aspect.
                if ((AppState.UISteamProfile) && (!AppState.UISteamProfileDisableImage) && (AppState.overlayMode == 0) )
                {
                    if (previousOverlay != IntPtr.Zero)
                    {
                        VideoMemory.DebuggerTexture.Upload(previousOverlay);
                    }

                    DrawScaled(VideoMemory.DebuggerTexture, 1, 1, uint.MaxValue, VideoMemory.ScreenRotation);
                }
                AppState.mainWindow.Refresh();
                AppState.mainWindow.flushTextures();

                // Once more than 2000 ms have passed since the last sample, FrameCounter is halved
                // to give a per-second figure for the title, if enabled, and then reset
                // atomically. For example, 100 counted frames show as 50.
                var T2 = DateTime.Now;
                if ((T2 - LastFpsSample).TotalMilliseconds > 2000)
                {
                    LastFpsSample = T2;
                    if (AppState.showFrameRate)
                    {
                        AppState.mainWindow.nativeHandle().Title = StringDecryptor.Text135() + (FrameCounter / 2).ToString();
                    }
                    Interlocked.Exchange(ref FrameCounter, 0);
                }
                AppState.mainWindow.nativeHandle().ProcessEvents(false);
            }
            // After the loop, four cleared frames 50 ms apart keep events flowing while the window
            // blanks, followed by one last event pass.
            for (var i = 0;i< 4;i++) {
                AppState.mainWindow.ProcessEvents();
                AppState.mainWindow.UpdateVSync(AppState.refreshRate);
                AppState.mainWindow.Clear(0u);
                AppState.mainWindow.Refresh();
                AppState.mainWindow.flushTextures();
                AppState.mainWindow.ProcessEvents();

                Thread.Sleep(50);
            }
            AppState.mainWindow.ProcessEvents();

            if (AppState.fullscreenWindow)
            {
                AppState.mainWindow.FullScreenReset();
            }

            // Teardown runs in order: render thread, plugins, emulator, log flush, then mouse.
            VideoMemory.StopRenderThread();
            PluginManager.QuitPlugins();
            Emulator.Shutdown();
            Logger.Flush();
            AppState.mouse.Shutdown();

            // The audio thread's loop ends by itself once the window is exiting or exit is set. It
            // is joined, and the audio released, only when audio exists, sound is on and it isn't
            // already released.
            if (Emulator.audio != null && AppState.soundEnabled && !Emulator.audio.IsReleased())
            {
                AudioThread.Join();
                Emulator.audio.Release();
            }
        }
    }
}
