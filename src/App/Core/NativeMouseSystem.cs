/*
 * Implements InputDevice on a native mouse library that writes the cursor position, button bits
 * and wheel value into a four-int block the managed side allocates. Initialize allocates the block
 * and passes its address to InitMouseSys, and the getters then read its fields directly. Shutdown
 * stops the native side before freeing the memory. Initialize must run before any getter, and no
 * getter may run after Shutdown, because state still holds the freed address.
 */
using System;
using System.Runtime.InteropServices;
using App.Config;
using Devices;

namespace App.Core
{
    public class NativeMouseSystem : InputDevice
    {
        /// <summary>
        /// Owns the unmanaged block from Initialize until Shutdown; state points into it.
        /// </summary>
        private IntPtr stateHandle;
        private unsafe IntQuad* state;
        private MainWindow window;

        [DllImport("libCSpectExt.dylib", EntryPoint = "InitMouseSys", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe int InitMouseSys(int* mouseState);

        [DllImport("libCSpectExt.dylib", EntryPoint = "SetMouseSys", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetMouseSys(int x, int y);

        [DllImport("libCSpectExt.dylib", EntryPoint = "ShutdownSys", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern void ShutdownSys();

        public NativeMouseSystem(IWindowSurface surface)
        {
            this.window = (MainWindow)surface;
        }

        public unsafe int Initialize()
        {
            // Marshal.AllocHGlobal does not zero the block, so its fields hold whatever the
            // allocation contained until the native side writes them.
            this.stateHandle = Marshal.AllocHGlobal(sizeof(IntQuad));
            this.state = (IntQuad*)this.stateHandle.ToPointer();
            // The return value of InitMouseSys is not checked, and Initialize always returns 0.
            InitMouseSys((int*)this.state);
            return 0;
        }

        public void Shutdown()
        {
            // ShutdownSys runs first so the native side stops using the block before it is freed.
            ShutdownSys();
            Marshal.FreeHGlobal(this.stateHandle);
        }

        public void SetCursorPosition(int x, int y)
        {
            int screenX = 0;
            int screenY = 0;
            // Converts the client coordinates through this.window before the native call moves the
            // cursor.
            this.window.ToScreenPoint(x, y, out screenX, out screenY);
            SetMouseSys(screenX, screenY);
        }

        public unsafe void GetCursorPosition(out int x, out int y)
        {
            x = this.state->First;
            y = this.state->Second;
            int screenX = 0;
            int screenY = 0;
            // This converts through AppState.mainWindow's surface rather than this.window, and
            // treats the stored values as client coordinates.
            AppState.mainWindow.nativeHandle().ToScreenPoint(x, y, out screenX, out screenY);
            x = screenX;
            y = screenY;
        }

        public unsafe SyncOptions GetButtons()
        {
            // Third holds the button bits and is cast straight to SyncOptions, so the native side
            // must use the same bit values.
            return (SyncOptions)this.state->Third;
        }

        public unsafe int GetWheel()
        {
            return this.state->Fourth;
        }

        public unsafe bool IsCursorInTitleBar()
        {
            int x = this.state->First;
            int y = this.state->Second;
            // Uses the raw stored position with no conversion, which IsPointInTitleBar compares
            // against screen bounds.
            return this.window.IsPointInTitleBar(x, y);
        }
    }
}
