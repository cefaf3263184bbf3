/*
 * Provides the application's OpenTK window: it caches the client size, turns window, mouse and
 * keyboard events into state on itself, on AppState and on InputDispatcher, and handles resize,
 * close and fullscreen changes. Key events record pressed state by key number in
 * AppState.KeyStates and pass a character from TranslateKey to InputDispatcher. Alt+Enter toggles
 * fullscreen, while Alt+F4 and the close button set AppState.exit instead of closing. Mouse events
 * update AppState button flags, a button bit mask and the last position and wheel value; a left
 * press also captures the mouse, and any focus change drops capture and releases all input.
 * Resizing resets the viewport and a perspective projection, and the title-bar tests compare
 * screen points against the window bounds.
 */
using System;
using System.Drawing;
using System.IO;
using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics.OpenGL;
using App.Config;
using App.Core;

namespace Devices
{
    public class MainWindow : GameWindow, IWindowSurface
    {
        /// <summary>
        /// Records the last mode set through SetWindowMode and is never read back from
        /// base.WindowState.
        /// </summary>
        private bool isFullscreen;

        /// <summary>
        /// Cached client size: 0 until SetClientSize, OnResize or OnRenderFrame first writes it,
        /// after which each of them refreshes it; Width and Height return these values.
        /// </summary>
        public int ClientWidth;

        public int ClientHeight;

        private int mouseX;

        private int mouseY;

        /// <summary>
        /// Holds bit 1 &lt;&lt; (int)MouseButton for each held button; HandleMouseDown sets the bit
        /// and HandleMouseUp clears it.
        /// </summary>
        private int mouseButtons;

        /// <summary>
        /// Last e.Value from a wheel event, kept until the next one arrives.
        /// </summary>
        private int wheel;

        /// <summary>
        /// Set by OnMove and by the Alt+Enter shortcut; HasMoved returns it and clears it.
        /// </summary>
        private bool hasMoved;

        public bool IsFullscreen()
        {
            return this.isFullscreen;
        }

        private void SetFullscreen(bool value)
        {
            this.isFullscreen = value;
        }

        public int GetMouseX()
        {
            return this.mouseX;
        }

        public void SetMouseX(int value)
        {
            this.mouseX = value;
        }

        public int GetMouseY()
        {
            return this.mouseY;
        }

        public void SetMouseY(int value)
        {
            this.mouseY = value;
        }

        public int GetMouseButtons()
        {
            return this.mouseButtons;
        }

        public void SetMouseButtons(int value)
        {
            this.mouseButtons = value;
        }

        public int GetWheel()
        {
            return this.wheel;
        }

        public void SetWheel(int value)
        {
            this.wheel = value;
        }

        /// <summary>
        /// Whether the window moved since the last call.
        /// </summary>
        public bool HasMoved()
        {
            // Reading and clearing together means each move is reported once, to the first caller
            // after it.
            bool moved = this.hasMoved;
            this.hasMoved = false;
            return moved;
        }

        public void SetHasMoved(bool value)
        {
            this.hasMoved = value;
        }

        /// <summary>
        /// X, Y, Title, CursorVisible and Focused hide the base members but only forward to them.
        /// </summary>
        public new int X { get { return base.X; } set { base.X = value; } }
        public new int Y { get { return base.Y; } set { base.Y = value; } }

        /// <summary>
        /// Hides the base Width to report the cached client width, which is 0 before the first
        /// resize, frame or SetClientSize.
        /// </summary>
        public new int Width
        {
            get
            {
                return ClientWidth;
            }
        }

        /// <summary>
        /// Reads the same cache as Width, for the height.
        /// </summary>
        public new int Height
        {
            get
            {
                return ClientHeight;
            }
        }

        public new string Title { get { return base.Title; } set { base.Title = value; } }

        public IntPtr GetWindowHandle()
        {
            // Returns the native window handle from OpenTK's WindowInfo.
            return base.WindowInfo.Handle;
        }

        public new bool CursorVisible { get { return base.CursorVisible; } set { base.CursorVisible = value; } }

        public new bool Focused { get { return base.Focused; } }

        public MainWindow()
        {
            // Zeroes the input state and subscribes the handlers that feed AppState,
            // InputDispatcher and the fields above.
            this.SetFullscreen(false);
            this.SetMouseButtons(0);
            this.SetWheel(0);
            this.SetMouseX(0);
            this.SetMouseY(0);
            base.KeyDown += new EventHandler<OpenTK.Input.KeyboardKeyEventArgs>(this.OnKeyDown);
            base.KeyUp += new EventHandler<OpenTK.Input.KeyboardKeyEventArgs>(this.OnKeyUp);
            base.KeyPress += new EventHandler<KeyPressEventArgs>(this.OnKeyPress);
            base.FocusedChanged += new EventHandler<EventArgs>(this.HandleFocusChanged);
            base.MouseDown += new EventHandler<MouseButtonEventArgs>(this.HandleMouseDown);
            base.MouseUp += new EventHandler<MouseButtonEventArgs>(this.HandleMouseUp);
            base.MouseMove += new EventHandler<MouseMoveEventArgs>(this.HandleMouseMove);
            base.MouseWheel += new EventHandler<MouseWheelEventArgs>(this.HandleMouseWheel);
            // The icon comes from IconData.IconBytes only when EmulatorHost.Platform is 0; for any
            // other value the default icon stays.
            if (EmulatorHost.Platform == 0)
            {
                base.Icon = new Icon(new MemoryStream(IconData.IconBytes));
            }
        }

        public new void ProcessEvents(bool retainEvents)
        {
            // Forwards to the base ProcessEvents overload with the caller's retainEvents flag.
            base.ProcessEvents(retainEvents);
        }

        public void ToScreenPoint(int clientX, int clientY, out int screenX, out int screenY)
        {
            // Maps a client-area point to the screen; client (0, 0) gives the screen position of
            // the client area's top-left corner, the same mapping the title-bar methods use.
            Point point = base.PointToScreen(new Point(clientX, clientY));
            screenX = point.X;
            screenY = point.Y;
        }

        private void HandleMouseWheel(object sender, MouseWheelEventArgs e)
        {
            this.SetWheel(e.Value);
        }

        private void HandleFocusChanged(object sender, EventArgs e)
        {
            // This runs on gaining as well as losing focus. Dropping capture and releasing all
            // input keeps keys or buttons that were held when focus moved from staying pressed,
            // since their release events can go to another window.
            AppState.mouseCaptured = false;
            InputDispatcher.ReleaseAll();
        }

        private void HandleMouseMove(object sender, MouseMoveEventArgs e)
        {
            // Stores the window-relative position from the event, so the getters return the last
            // move seen.
            this.SetMouseX(e.X);
            this.SetMouseY(e.Y);
        }

        private void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release sets that button's AppState flag to 0 and clears its mask bit, but leaves
            // the capture taken on a left press in place.
            if (e.Button == OpenTK.Input.MouseButton.Left)
            {
                AppState.MouseLeft = 0;
            }
            if (e.Button == OpenTK.Input.MouseButton.Right)
            {
                AppState.MouseRight = 0;
            }
            if (e.Button == OpenTK.Input.MouseButton.Middle)
            {
                AppState.MouseMiddle = 0;
            }
            // Example: a button whose enum value is 2 gives the mask ~4, which clears only that
            // button's bit.
            int mask = ~(1 << (int)e.Button);
            this.SetMouseButtons(this.GetMouseButtons() & mask);
        }

        private void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Button == OpenTK.Input.MouseButton.Left)
            {
                // A left press captures the mouse unless AppState.MouseCaptureDisabled is set, and
                // the press is recorded either way.
                if (!AppState.MouseCaptureDisabled)
                {
                    AppState.mouseCaptured = true;
                }
                AppState.MouseLeft = 1;
            }
            if (e.Button == OpenTK.Input.MouseButton.Right)
            {
                AppState.MouseRight = 1;
            }
            if (e.Button == OpenTK.Input.MouseButton.Middle)
            {
                AppState.MouseMiddle = 1;
            }
            // The mask bit is 1 << the button's enum value, the same as the mask in HandleMouseUp.
            this.SetMouseButtons(this.GetMouseButtons() | 1 << (int)e.Button);
        }

        protected override void OnRenderFrame(FrameEventArgs e)
        {
            base.OnRenderFrame(e);
            // Refreshes the cached size after the base handler on every frame.
            this.ClientWidth = base.ClientRectangle.Width;
            this.ClientHeight = base.ClientRectangle.Height;
        }

        /// <summary>
        /// The close button ends the main loop as Alt+F4 does; the window itself stays until the
        /// shutdown after the loop has used it.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            AppState.exit = true;
        }

        protected override void OnMove(EventArgs e)
        {
            // Flags the move for the next HasMoved call.
            this.SetHasMoved(true);
        }

        public void SetClientSize(int width, int height)
        {
            // The cache is written first, so Width and Height report the requested size as soon as
            // this returns, before any resize event refreshes it.
            this.ClientWidth = width;
            this.ClientHeight = height;
            base.ClientRectangle = new Rectangle(0, 0, width, height);
        }

        // this gets executed whenever window is resized, whether it's fullscreen or not.
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The viewport covers the whole client area.
            GL.Viewport(base.ClientRectangle.X, base.ClientRectangle.Y, base.ClientRectangle.Width, base.ClientRectangle.Height);
            // This uses the new client size; a zero height, such as a minimised window, makes the
            // aspect ratio infinite or NaN.
            Matrix4 perspectiveMatrix = Matrix4.CreatePerspectiveFieldOfView(MathHelper.PiOver4, (float)base.ClientRectangle.Width / base.ClientRectangle.Height, 1f, 64f);
            // The projection has a 45-degree vertical field of view, a near plane at 1 and a far
            // plane at 64, and is loaded into the fixed-function projection matrix. For an 800 by
            // 600 client, the aspect ratio is 800 / 600 = 1.333.
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadMatrix(ref perspectiveMatrix);
            this.ClientWidth = base.ClientRectangle.Width;
            this.ClientHeight = base.ClientRectangle.Height;
        }

        /// <summary>
        /// Returns a key's unshifted or shifted character as laid out on a UK keyboard: Number3
        /// gives '3', or '£' with shift, and Quote gives an apostrophe, or '@' with shift. control
        /// and alt do not change the result. Keypad keys ignore shift, Enter and KeypadEnter both
        /// give '\r', and any key not listed returns 'ÿ' (U+00FF).
        /// </summary>
        public static char TranslateKey(Key key, bool shift, bool control, bool alt)
        {
            // Every branch, including default, overwrites this, so the initial space is never
            // returned.
            char c = ' ';
            switch (key)
            {
                case Key.Number0:
                    {
                        c = ((!shift) ? '0' : ')');
                        break;
                    }
                case Key.Number1:
                    {
                        c = ((!shift) ? '1' : '!');
                        break;
                    }
                case Key.Number2:
                    {
                        c = ((!shift) ? '2' : '"');
                        break;
                    }
                case Key.Number3:
                    {
                        c = ((!shift) ? '3' : '£');
                        break;
                    }
                case Key.Number4:
                    {
                        c = ((!shift) ? '4' : '$');
                        break;
                    }
                case Key.Number5:
                    {
                        c = ((!shift) ? '5' : '%');
                        break;
                    }
                case Key.Number6:
                    {
                        c = ((!shift) ? '6' : '^');
                        break;
                    }
                case Key.Number7:
                    {
                        c = ((!shift) ? '7' : '&');
                        break;
                    }
                case Key.Number8:
                    {
                        c = ((!shift) ? '8' : '*');
                        break;
                    }
                case Key.Number9:
                    {
                        c = ((!shift) ? '9' : '(');
                        break;
                    }
                case Key.A:
                    {
                        c = ((!shift) ? 'a' : 'A');
                        break;
                    }
                case Key.B:
                    {
                        c = ((!shift) ? 'b' : 'B');
                        break;
                    }
                case Key.C:
                    {
                        c = ((!shift) ? 'c' : 'C');
                        break;
                    }
                case Key.D:
                    {
                        c = ((!shift) ? 'd' : 'D');
                        break;
                    }
                case Key.E:
                    {
                        c = ((!shift) ? 'e' : 'E');
                        break;
                    }
                case Key.F:
                    {
                        c = ((!shift) ? 'f' : 'F');
                        break;
                    }
                case Key.G:
                    {
                        c = ((!shift) ? 'g' : 'G');
                        break;
                    }
                case Key.H:
                    {
                        c = ((!shift) ? 'h' : 'H');
                        break;
                    }
                case Key.I:
                    {
                        c = ((!shift) ? 'i' : 'I');
                        break;
                    }
                case Key.J:
                    {
                        c = ((!shift) ? 'j' : 'J');
                        break;
                    }
                case Key.K:
                    {
                        c = ((!shift) ? 'k' : 'K');
                        break;
                    }
                case Key.L:
                    {
                        c = ((!shift) ? 'l' : 'L');
                        break;
                    }
                case Key.M:
                    {
                        c = ((!shift) ? 'm' : 'M');
                        break;
                    }
                case Key.N:
                    {
                        c = ((!shift) ? 'n' : 'N');
                        break;
                    }
                case Key.O:
                    {
                        c = ((!shift) ? 'o' : 'O');
                        break;
                    }
                case Key.P:
                    {
                        c = ((!shift) ? 'p' : 'P');
                        break;
                    }
                case Key.Q:
                    {
                        c = ((!shift) ? 'q' : 'Q');
                        break;
                    }
                case Key.R:
                    {
                        c = ((!shift) ? 'r' : 'R');
                        break;
                    }
                case Key.S:
                    {
                        c = ((!shift) ? 's' : 'S');
                        break;
                    }
                case Key.T:
                    {
                        c = ((!shift) ? 't' : 'T');
                        break;
                    }
                case Key.U:
                    {
                        c = ((!shift) ? 'u' : 'U');
                        break;
                    }
                case Key.V:
                    {
                        c = ((!shift) ? 'v' : 'V');
                        break;
                    }
                case Key.W:
                    {
                        c = ((!shift) ? 'w' : 'W');
                        break;
                    }
                case Key.X:
                    {
                        c = ((!shift) ? 'x' : 'X');
                        break;
                    }
                case Key.Y:
                    {
                        c = ((!shift) ? 'y' : 'Y');
                        break;
                    }
                case Key.Z:
                    {
                        c = ((!shift) ? 'z' : 'Z');
                        break;
                    }
                case Key.Comma:
                    {
                        c = ((!shift) ? ',' : '<');
                        break;
                    }
                case Key.BracketRight:
                    {
                        c = ((!shift) ? ']' : '}');
                        break;
                    }
                case Key.BracketLeft:
                    {
                        c = ((!shift) ? '[' : '{');
                        break;
                    }
                // NonUSBackSlash is the extra key next to left shift on ISO keyboards; here it
                // yields backslash, or bar with shift.
                case Key.NonUSBackSlash:
                    {
                        c = ((!shift) ? '\\' : '|');
                        break;
                    }
                case Key.Space:
                    {
                        c = ' ';
                        break;
                    }
                case Key.Slash:
                    {
                        c = ((!shift) ? '/' : '?');
                        break;
                    }
                case Key.Tab:
                    {
                        c = '\t';
                        break;
                    }
                case Key.BackSlash:
                    {
                        // Key.BackSlash is given the UK key's '#' and '~' rather than backslash.
                        c = ((!shift) ? '#' : '~');
                        break;
                    }
                case Key.Tilde:
                    {
                        c = ((!shift) ? '`' : '¬');
                        break;
                    }
                case Key.Semicolon:
                    {
                        c = ((!shift) ? ';' : ':');
                        break;
                    }
                case Key.Quote:
                    {
                        c = ((!shift) ? '\'' : '@');
                        break;
                    }
                case Key.Period:
                    {
                        c = ((!shift) ? '.' : '>');
                        break;
                    }
                case Key.Minus:
                    {
                        c = ((!shift) ? '-' : '_');
                        break;
                    }
                case Key.Plus:
                    {
                        // Despite the name, this key yields '=' unshifted, as on the main-row key
                        // it stands for.
                        c = ((!shift) ? '=' : '+');
                        break;
                    }
                case Key.KeypadSubtract:
                    {
                        c = '-';
                        break;
                    }
                case Key.KeypadPlus:
                    {
                        c = '+';
                        break;
                    }
                case Key.KeypadPeriod:
                    {
                        c = '.';
                        break;
                    }
                case Key.KeypadMultiply:
                    {
                        c = '*';
                        break;
                    }
                case Key.KeypadDivide:
                    {
                        c = '/';
                        break;
                    }
                case Key.Keypad9:
                    {
                        c = '9';
                        break;
                    }
                case Key.Keypad8:
                    {
                        c = '8';
                        break;
                    }
                case Key.Keypad7:
                    {
                        c = '7';
                        break;
                    }
                case Key.Keypad6:
                    {
                        c = '6';
                        break;
                    }
                case Key.Keypad5:
                    {
                        c = '5';
                        break;
                    }
                case Key.Keypad4:
                    {
                        c = '4';
                        break;
                    }
                case Key.Keypad3:
                    {
                        c = '3';
                        break;
                    }
                case Key.Keypad2:
                    {
                        c = '2';
                        break;
                    }
                case Key.Keypad1:
                    {
                        c = '1';
                        break;
                    }
                case Key.Keypad0:
                    {
                        c = '0';
                        break;
                    }
                case Key.Delete:
                    {
                        // Delete yields '.', like KeypadPeriod, whatever the shift state.
                        c = '.';
                        break;
                    }
                case Key.BackSpace:
                    {
                        c = '\b';
                        break;
                    }
                case Key.Enter:
                    {
                        c = '\r';
                        break;
                    }
                case Key.KeypadEnter:
                    {
                        c = '\r';
                        break;
                    }
                default:
                    {
                        // Keys not listed, such as the function and arrow keys, all return 'ÿ'.
                        c = 'ÿ';
                        break;
                    }
            }
            return c;
        }

        public void OnKeyDown(object sender, OpenTK.Input.KeyboardKeyEventArgs e)
        {
            // KeyStates is indexed by the Key enum value, so it needs an entry for every Key value
            // up to the largest.
            AppState.KeyStates[(int)e.Key] = 1;
            InputDispatcher.KeyDown(e.Key, MainWindow.TranslateKey(e.Key, e.Shift, e.Control, e.Alt), e.Shift, e.Control, e.Alt, InputDispatcher.KeySource.Window);
            // The shortcuts are checked after the dispatch, so InputDispatcher also receives
            // Alt+Enter and Alt+F4.
            if (e.Key == Key.Enter && e.Alt)
            {
                // The mode change is reported through HasMoved in the same way as a window move.
                this.SetHasMoved(true);
                this.SetWindowMode(0);
            }
            if (e.Key == Key.F4 && e.Alt)
            {
                AppState.exit = true;
            }
        }

        public void SetWindowMode(int mode = 0)
        {
            // Mode 0 toggles based on isFullscreen, 1 forces fullscreen, 2 forces a normal window
            // and any other value does nothing; each case updates isFullscreen before WindowState.
            if (mode == 0)
            {
                if (!this.IsFullscreen())
                {
                    this.SetFullscreen(true);
                    base.WindowState = OpenTK.WindowState.Fullscreen;
                    return;
                }
                this.SetFullscreen(false);
                base.WindowState = OpenTK.WindowState.Normal;
                return;
            }
            else if (mode == 1)
            {
                this.SetFullscreen(true);
                base.WindowState = OpenTK.WindowState.Fullscreen;
                return;
            }
            else
            {
                if (mode != 2)
                {
                    return;
                }
                this.SetFullscreen(false);
                base.WindowState = OpenTK.WindowState.Normal;
                return;
            }
        }

        public void OnKeyUp(object sender, OpenTK.Input.KeyboardKeyEventArgs e)
        {
            AppState.KeyStates[(int)e.Key] = 0;
            // The character is recomputed from the modifiers held at release. Pressing Number2
            // with shift and releasing shift first gives '"' on the press and '2' on the release.
            InputDispatcher.KeyUp(e.Key, MainWindow.TranslateKey(e.Key, e.Shift, e.Control, e.Alt), e.Shift, e.Control, e.Alt, InputDispatcher.KeySource.Window);
        }

        /// <summary>
        /// Subscribed but empty; characters reach InputDispatcher from TranslateKey in the key-down
        /// and key-up handlers instead.
        /// </summary>
        public void OnKeyPress(object sender, KeyPressEventArgs e)
        {
        }

        public int GetTitleBarHeight()
        {
            // The result is the distance from the window's outer top edge to the client area's
            // screen top, meaning everything above the client area. For example, bounds Y 100 and
            // client origin Y 130 give 30. Any exception from the conversion gives 0.
            Rectangle bounds = base.Bounds;
            try
            {
                Point origin = base.PointToScreen(new Point(0, 0));
                return origin.Y - bounds.Y;
            }
            catch
            {
                return 0;
            }
        }

        public bool IsPointInTitleBar(int x, int y)
        {
            // x and y must be screen coordinates. The hit area spans the window's full outer width
            // and runs from its outer top edge down to, but not including, the client area's first
            // row. With bounds (100, 100, 800, 630) and client origin Y 130, the point (150, 110)
            // is inside and (150, 130) is not. Any exception gives false.
            try
            {
                Rectangle bounds = base.Bounds;
                Point origin = base.PointToScreen(new Point(0, 0));
                if (x >= bounds.X && x < bounds.X + bounds.Width && y >= bounds.Y && y < origin.Y)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
