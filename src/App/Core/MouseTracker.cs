/*
 * Implements InputDevice over OpenTK's managed mouse API for a MainWindow. The constructor
 * subscribes to the window's mouse events, which keep button, wheel and position fields current.
 * GetButtons, GetCursorPosition and IsCursorInTitleBar read the live cursor state instead, so of
 * the public getters only GetWheel returns event-fed state. Buttons map to SyncOptions flags: left
 * to Wait, right to Flush and middle to Discard. Initialize and Shutdown do nothing, so the device
 * is live from construction.
 */
using OpenTK.Input;
using App.Config;
using Devices;

namespace App.Core
{
    public class MouseTracker : InputDevice
    {
        private MainWindow window;
        private SyncOptions buttons;
        private int wheel;
        private int mouseX;
        private int mouseY;

        /// <summary>
        /// The surface must be a MainWindow; any other IWindowSurface makes this cast throw
        /// InvalidCastException.
        /// </summary>
        public MouseTracker(IWindowSurface surface)
        {
            this.window = (MainWindow)surface;
            this.window.MouseDown += this.HandleMouseDown;
            this.window.MouseUp += this.HandleMouseUp;
            this.window.MouseMove += this.HandleMouseMove;
            this.window.MouseWheel += this.HandleMouseWheel;
        }

        private void HandleMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Stores e.Value as reported and nothing clears it, so GetWheel keeps returning the
            // last value between events.
            this.wheel = e.Value;
        }

        private void HandleMouseMove(object sender, MouseMoveEventArgs e)
        {
            // GetCursorPosition queries OpenTK rather than these two fields.
            this.mouseX = e.X;
            this.mouseY = e.Y;
        }

        /// <summary>
        /// The buttons field is kept up to date here, but GetButtons reads the live cursor
        /// state and not this field.
        /// </summary>
        private void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Button == MouseButton.Left)
            {
                this.buttons |= SyncOptions.Wait;
            }
            if (e.Button == MouseButton.Right)
            {
                this.buttons |= SyncOptions.Flush;
            }
            if (e.Button == MouseButton.Middle)
            {
                this.buttons |= SyncOptions.Discard;
            }
        }

        private void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clears only the released button's flag, so other held buttons stay set.
            if (e.Button == MouseButton.Left)
            {
                this.buttons &= ~SyncOptions.Wait;
            }
            if (e.Button == MouseButton.Right)
            {
                this.buttons &= ~SyncOptions.Flush;
            }
            if (e.Button == MouseButton.Middle)
            {
                this.buttons &= ~SyncOptions.Discard;
            }
        }

        public int Initialize()
        {
            // Returns 0 with no setup, because the event subscriptions were already made in the
            // constructor.
            return 0;
        }

        public void Shutdown()
        {
        }

        public SyncOptions GetButtons()
        {
            // The state is sampled at call time, so a press and release that both fall between two
            // calls are never seen.
            MouseState state = Mouse.GetCursorState();
            SyncOptions result = SyncOptions.None;
            if (state.LeftButton == ButtonState.Pressed)
            {
                result |= SyncOptions.Wait;
            }
            if (state.MiddleButton == ButtonState.Pressed)
            {
                result |= SyncOptions.Discard;
            }
            if (state.RightButton == ButtonState.Pressed)
            {
                result |= SyncOptions.Flush;
            }
            return result;
        }

        public void GetCursorPosition(out int x, out int y)
        {
            // Mouse.GetCursorState gives desktop coordinates, the same space as the window bounds
            // that IsPointInTitleBar tests.
            MouseState state = Mouse.GetCursorState();
            x = state.X;
            y = state.Y;
        }

        public int GetWheel()
        {
            return this.wheel;
        }

        public void SetCursorPosition(int x, int y)
        {
            // x and y go to Mouse.SetPosition unchanged, so they must already be screen
            // coordinates; NativeMouseSystem converts from client space instead.
            Mouse.SetPosition(x, y);
        }

        public bool IsCursorInTitleBar()
        {
            int x, y;
            this.GetCursorPosition(out x, out y);
            return this.window.IsPointInTitleBar(x, y);
        }
    }
}
