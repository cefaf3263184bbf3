/*
 * Drives an OpenTK window and draws textured quads into it. Initialise creates the MainWindow,
 * centres it, records the first display's size and refresh rate, seeds the shared matrices, loads
 * the shader program and restores the layout saved by SaveLayout. Each frame, UpdateVSync may
 * throttle to a frame rate, copies the cursor into AppState and resets the viewport and matrices
 * to the client size. DrawTexture then draws through a vertex buffer, DrawTextureCentered and
 * DrawQuad draw in immediate mode, and Refresh swaps buffers. The matrices, matrixData,
 * ActiveShader and display values are static and shared by every instance.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using App.Config;
using App.Core;
using Decoding;
using OpenTK;


namespace Devices
{
    public class RenderWindow : IWindow
    {
        /// <summary>
        /// Written first in the layout file; RestoreLayout ignores any file with another value, so
        /// a change to the saved fields needs a new number.
        /// </summary>
        public const int SaveFormatVersion = 2;
        /// <summary>
        /// The label handed to ShaderLoader.LoadProgram; the shader file names start with it.
        /// </summary>
        public const string ShaderLabel = "Screen";
        /// <summary>
        /// Null until Initialise creates it, so members that use it must be called after
        /// Initialise.
        /// </summary>
        public MainWindow window;
        /// <summary>
        /// Every texture that newTexture makes is added here; nothing in this class takes them out.
        /// </summary>
        private List<Texture> textures;
        /// <summary>
        /// Per-frame values that UpdateVSync stores and then passes to SetMatrix.
        /// </summary>
        public static Matrix4 ProjectionMatrix;
        public static Matrix4 ViewMatrix;
        public static Matrix4 WorldMatrix;
        public static ShaderProgram ActiveShader;
        public static float RefreshRate;
        public static int DisplayWidth;
        public static int DisplayHeight;

        /// <summary>
        /// Created by the first call to ThrottleFrame; ticksPerFrame is fixed at that call.
        /// </summary>
        private Stopwatch frameTimer;
        private long ticksPerFrame;
        /// <summary>
        /// DrawTexture's lazily made vertex array, buffer and 80-byte unmanaged vertex block;
        /// quadBufferReady turns true once all three exist.
        /// </summary>
        private bool quadBufferReady;
        private int vertexBuffer;
        private System.IntPtr vertexData;
        private int vertexDataSize;
        public IWindowSurface nativeHandle()
        {
            return this.window;
        }

        public void VSync(VSyncMode value)
        {
            this.window.VSync = value;
        }

        /// <summary>
        /// The executing assembly's version, which replaces the version token in the window title.
        /// </summary>
        public string Title
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public int ClientWidth()
        {
            return this.window.ClientSize.Width;
        }

        public int ClientHeight()
        {
            return this.window.ClientSize.Height;
        }

        public void SetVisible(bool value)
        {
            this.window.Visible = value;
        }

        public bool IsExiting()
        {
            return this.window.IsExiting;
        }

        public void ProcessEvents()
        {
            this.window.ProcessEvents();
        }

        /// <summary>
        /// Writes the window's place and size to the settings file, overwriting it on each call;
        /// window must exist.
        /// </summary>
        public void SaveLayout()
        {
            // Saved layout is six 32-bit ints: format version, the VideoMemory.ScreenRotation value,
            // window X, window Y, client width, client height; RestoreLayout reads them back in this same
            // order.
            int[] state = new int[]
            {
                RenderWindow.SaveFormatVersion,
                VideoMemory.ScreenRotation,
                this.window.X,
                this.window.Y,
                this.window.ClientWidth,
                this.window.ClientHeight
            };
            // Four bytes per int, so the file is always 24 bytes, which is the minimum length
            // RestoreLayout accepts.
            byte[] bytes = new byte[4 * state.Length];
            // BlockCopy copies the ints' raw bytes in machine byte order, so the file reads back
            // as written on a machine of the same endianness.
            System.Buffer.BlockCopy(state, 0, bytes, 0, state.Length * 4);
            System.IO.File.WriteAllBytes(StringDecryptor.SettingsFileName(), bytes);
        }

        /// <summary>
        /// Applies a saved layout only when the file exists, holds at least 24 bytes and has
        /// matching version and ScreenRotation fields; otherwise the window keeps its place and
        /// size.
        /// </summary>
        public void RestoreLayout()
        {
            if (System.IO.File.Exists(StringDecryptor.SettingsFileName()))
            {
                byte[] bytes = System.IO.File.ReadAllBytes(StringDecryptor.SettingsFileName());
                if (bytes.Length < 24)
                {
                    return;
                }
                int[] state = new int[6];
                // Only the first 24 bytes are used; any longer tail is ignored.
                System.Buffer.BlockCopy(bytes, 0, state, 0, state.Length * 4);
                int version = state[0];
                if (version != RenderWindow.SaveFormatVersion)
                {
                    return;
                }
                int memoryVersion = state[1];
                // Layouts are also tied to the VideoMemory.ScreenRotation value they were saved with; a
                // mismatch discards the saved place and size.
                if (memoryVersion != VideoMemory.ScreenRotation)
                {
                    return;
                }
                // Position comes from slots 2 and 3 and size from slots 4 and 5, the order
                // SaveLayout writes; the size is set through the properties and again through
                // SetClientSize.
                int x = state[2];
                int y = state[3];
                this.window.ClientWidth = state[4];
                this.window.ClientHeight = state[5];
                this.window.X = x;
                this.window.Y = y;
                this.window.SetClientSize(this.window.ClientWidth, this.window.ClientHeight);
            }
        }

        /// <summary>
        /// mode goes straight to MainWindow.SetWindowMode; FullScreenReset passes 2.
        /// </summary>
        public void EnterFullScreen(int mode = 0)
        {
            this.window.SetWindowMode(mode);
        }

        public void FullScreenReset()
        {
            this.window.SetWindowMode(2);
        }

        /// <summary>
        /// A BGRA texture of the given size, with nearest filtering, filled from pixels when given.
        /// </summary>
        public IFrameSource newTexture(int width, int height, uint[] pixels = null)
        {
            Texture texture = new Texture();
            // The texture is bound before the parameter calls so that they apply to it.
            texture.TextureId = (uint)OpenTK.Graphics.OpenGL.GL.GenTexture();
            texture.Width = width;
            texture.Height = height;
            OpenTK.Graphics.OpenGL.GL.BindTexture(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, texture.TextureId);
            // Nearest filtering for both minify and magnify keeps texels as sharp blocks when the
            // quad is scaled.
            OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureMinFilter, (int)OpenTK.Graphics.OpenGL.TextureMinFilter.Nearest);
            OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureMagFilter, (int)OpenTK.Graphics.OpenGL.TextureMagFilter.Nearest);
            texture.Load(pixels);
            this.textures.Add(texture);
            return texture;
        }
        private  System.DateTime createdAt = System.DateTime.Now;
        /// <summary>
        /// -1 tells ThrottleFrame that its stopwatch has not started yet.
        /// </summary>
        private long lastFrameTicks = -1L;
        /// <summary>
        /// Stays -1 until the first call to DrawTexture generates the vertex array.
        /// </summary>
        private int vertexArray = -1;
        /// <summary>
        /// Only the texture list is made here; the window and GL objects wait for Initialise.
        /// </summary>
        public RenderWindow()
        {
            this.textures = new List<Texture>();
        }

        public void Initialise(int width, int height)
        {
            // The default display's size is used to centre the window; the first display's values
            // are stored later.
            int displayWidth = OpenTK.DisplayDevice.Default.Width;
            int displayHeight = OpenTK.DisplayDevice.Default.Height;
            Logger.WriteLine(StringDecryptor.CreateWindowLog(), new object[0]);
            this.window = new MainWindow();
            string title = StringDecryptor.WindowTitle();
            title = title.Replace(StringDecryptor.VersionToken(), this.Title);
            this.window.Title = title;
            Logger.WriteLine(StringDecryptor.WindowCreatedLog(), new object[0]);
            this.window.SetClientSize(width, height);
            // >> binds looser than -, so this is (display - size) / 2; for example, a display 1920
            // wide and a width of 800 give X = 560.
            this.window.X = displayWidth - width >> 1;
            this.window.Y = displayHeight - height >> 1;
            // A window bigger than the display would get a negative position; clamping to 0 keeps
            // its top-left corner on screen.
            if (this.window.X < 0)
            {
                this.window.X = 0;
            }
            if (this.window.Y < 0)
            {
                this.window.Y = 0;
            }
            // With a 1000 Hz update target and VSync off, pacing comes from the frame rate passed
            // to UpdateVSync.
            this.window.TargetUpdateFrequency = 1000.0;
            this.window.VSync = VSyncMode.Off;
            Logger.WriteLine(StringDecryptor.DisplayInfoLog(), new object[0]);
            DisplayDevice display = DisplayDevice.GetDisplay(DisplayIndex.First);
            RenderWindow.RefreshRate = display.RefreshRate;
            RenderWindow.DisplayWidth = display.Width;
            RenderWindow.DisplayHeight = display.Height;
            // Five 4x4 matrices of 16 floats each: three are set directly and two are products
            // that SetMatrix recomputes.
            RenderWindow.matrixData = new float[80];
            RenderWindow.matrices = new Matrix4[5];
            for (int i = 0; i < 5; i++)
            {
                RenderWindow.matrices[i] = Matrix4.Identity;
            }
            // CursorShape values serve only as slot indices; each call also recomputes the two
            // products.
            RenderWindow.SetMatrix(CursorShape.Arrow, RenderWindow.matrices[0]);
            RenderWindow.SetMatrix(CursorShape.Text, RenderWindow.matrices[1]);
            RenderWindow.SetMatrix(CursorShape.Crosshair, RenderWindow.matrices[2]);
            // The exact-copy program; without its file the window starts with no shader.
            try
            {
                // ActiveShader is null when LoadProgram returns null after a compile or link
                // failure; only IOException is caught, so any other exception leaves Initialise
                // early and skips RestoreLayout.
                RenderWindow.ActiveShader = ShaderLoader.LoadProgram(RenderWindow.ShaderLabel);
            }
            catch (IOException)
            {
            }
            // The place and size saved at the last exit (SaveLayout), if any.
            this.RestoreLayout();
        }

        /// <summary>
        /// Spins until ticksPerFrame Stopwatch ticks have passed since the previous call ended.
        /// ticksPerFrame comes from the first call's rate truncated to a whole number: a 10,000,000
        /// Hz Stopwatch at 60 gives 166,666 ticks, and 59.94 is taken as 59. Later calls with
        /// another rate keep that first value.
        /// </summary>
        private void ThrottleFrame(float frameRate)
        {
            if (this.lastFrameTicks == -1L)
            {
                this.frameTimer = new Stopwatch();
                this.frameTimer.Start();
                this.ticksPerFrame = Stopwatch.Frequency / (long)frameRate;
                this.lastFrameTicks = this.frameTimer.ElapsedTicks;
            }
            long elapsed = 0L;
            while (elapsed < this.ticksPerFrame)
            {
                if (this.lastFrameTicks > this.frameTimer.ElapsedTicks)
                {
                    break;
                }
                elapsed = this.frameTimer.ElapsedTicks - this.lastFrameTicks;
            }
            // The stamp is taken after the wait, so time lost in one frame does not shorten the
            // next.
            this.lastFrameTicks = this.frameTimer.ElapsedTicks;
        }

        /// <summary>
        /// colour is packed ARGB with alpha in the top byte; for example, 0xFF204080 clears to red
        /// 32/255, green 64/255, blue 128/255 and alpha 1. The depth buffer is cleared too.
        /// </summary>
        public void Clear(uint colour)
        {
            float red = (float)(colour >> 16 & 255u) / 255f;
            float green = (float)(colour >> 8 & 255u) / 255f;
            float blue = (float)(colour & 255u) / 255f;
            float alpha = (float)(colour >> 24 & 255u) / 255f;
            OpenTK.Graphics.OpenGL.GL.ClearColor(red, green, blue, alpha);
            OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);
        }

        /// <summary>
        /// Stores matrix in its slot and at slot*16 in matrixData. It then rebuilds slot 3 as slot
        /// 0 times slot 1 and slot 4 as slot 3 times slot 2, and copies both to offsets 48 and 64,
        /// so matrixData always holds current products.
        /// </summary>
        public static void SetMatrix(CursorShape index, Matrix4 matrix)
        {
            RenderWindow.matrices[(int)index] = matrix;
            RenderWindow.CopyMatrixTo(ref RenderWindow.matrices[(int)index], RenderWindow.matrixData, (int)index * 16);
            Matrix4.Mult(ref RenderWindow.matrices[0], ref RenderWindow.matrices[1], out RenderWindow.matrices[3]);
            Matrix4.Mult(ref RenderWindow.matrices[3], ref RenderWindow.matrices[2], out RenderWindow.matrices[4]);
            RenderWindow.CopyMatrixTo(ref RenderWindow.matrices[3], RenderWindow.matrixData, 48);
            RenderWindow.CopyMatrixTo(ref RenderWindow.matrices[4], RenderWindow.matrixData, 64);
        }

        /// <summary>
        /// Writes 16 floats row by row, M11 to M14 first; buffer needs room up to offset + 15.
        /// </summary>
        public static void CopyMatrixTo(ref Matrix4 matrix, float[] buffer, int offset)
        {
            buffer[offset] = matrix.M11;
            buffer[offset + 1] = matrix.M12;
            buffer[offset + 2] = matrix.M13;
            buffer[offset + 3] = matrix.M14;
            buffer[offset + 4] = matrix.M21;
            buffer[offset + 5] = matrix.M22;
            buffer[offset + 6] = matrix.M23;
            buffer[offset + 7] = matrix.M24;
            buffer[offset + 8] = matrix.M31;
            buffer[offset + 9] = matrix.M32;
            buffer[offset + 10] = matrix.M33;
            buffer[offset + 11] = matrix.M34;
            buffer[offset + 12] = matrix.M41;
            buffer[offset + 13] = matrix.M42;
            buffer[offset + 14] = matrix.M43;
            buffer[offset + 15] = matrix.M44;
        }

        /// <summary>
        /// Scale sits in M11 and M22 and offsets in M14 and M24, the fourth column; on a column
        /// vector x maps to x*2/width - 1, so 0 goes to -1 and width goes to 1.
        /// </summary>
        public static Matrix4 CreateOrthographic(float width, float height, float zNear, float zFar)
        {
            return new Matrix4
            {
                M11 = 2f / width,
                M12 = 0f,
                M13 = 0f,
                M14 = -1f,
                M21 = 0f,
                M22 = 2f / height,
                M23 = 0f,
                M24 = 1f,
                M31 = 0f,
                M32 = 0f,
                M33 = 0.1f,
                M34 = -0.1f,
                M41 = 0f,
                M42 = 0f,
                M43 = 0f,
                M44 = 1f
            };
        }

        /// <summary>
        /// Runs once per frame before drawing: throttles when frameRate is above 0, refreshes
        /// AppState's mouse fields, then resets the viewport, the legacy projection and the shader
        /// matrices to the current client size.
        /// </summary>
        public void UpdateVSync(float frameRate)
        {
            if (frameRate > 0f)
            {
                this.ThrottleFrame(frameRate);
            }
            // Scales the layer against 960 by 768; for example, LayerWidth 1920 gives scaleX 2, so
            // window x 500 with LayerX 20 becomes MouseX (500 - 20) / 2 = 240.
            float scaleX = (float)EmulatorHost.LayerWidth / 960f;
            float scaleY = (float)EmulatorHost.LayerHeight / 768f;
            int mouseX;
            int mouseY;
            AppState.mouse.GetCursorPosition(out mouseX, out mouseY);
            // The screen cursor is made window-relative: X minus the window's X, and Y minus the
            // window's Y and the title bar height.
            this.window.SetMouseX(mouseX - this.window.X);
            this.window.SetMouseY(mouseY - (this.window.Y + this.window.GetTitleBarHeight()));
            AppState.MouseScreenX = this.window.GetMouseX();
            AppState.MouseScreenY = this.window.GetMouseY();
            AppState.MouseX = (int)(((float)this.window.GetMouseX() - (float)EmulatorHost.LayerX) / scaleX);
            AppState.MouseY = (int)(((float)this.window.GetMouseY() - (float)EmulatorHost.LayerY) / scaleY);
            // Buttons reset every frame and are 1 only while held; the SyncOptions flags Wait,
            // Flush and Discard are tested as the left, right and middle bits of GetButtons.
            AppState.MouseLeft = 0;
            AppState.MouseRight = 0;
            AppState.MouseMiddle = 0;
            if ((AppState.mouse.GetButtons() & SyncOptions.Wait) != 0)
            {
                AppState.MouseLeft = 1;
            }
            if ((AppState.mouse.GetButtons() & SyncOptions.Flush) != 0)
            {
                AppState.MouseRight = 1;
            }
            if ((AppState.mouse.GetButtons() & SyncOptions.Discard) != 0)
            {
                AppState.MouseMiddle = 1;
            }
            OpenTK.Graphics.OpenGL.GL.Viewport(this.window.ClientRectangle.X, this.window.ClientRectangle.Y, this.window.ClientRectangle.Width, this.window.ClientRectangle.Height);
            // Fixed-function projection for the immediate-mode draws: bottom and top are swapped,
            // so y = 0 is the top row and y grows downward.
            OpenTK.Graphics.OpenGL.GL.MatrixMode(OpenTK.Graphics.OpenGL.MatrixMode.Projection);
            OpenTK.Graphics.OpenGL.GL.LoadIdentity();
            OpenTK.Graphics.OpenGL.GL.Ortho(0.0, (double)(this.window.ClientRectangle.Width - 1), (double)(this.window.ClientRectangle.Height - 1), 0.0, 0.0, 4.0);
            RenderWindow.ViewMatrix = Matrix4.Identity;
            RenderWindow.SetMatrix(CursorShape.Text, RenderWindow.ViewMatrix);
            RenderWindow.WorldMatrix = Matrix4.Identity;
            RenderWindow.SetMatrix(CursorShape.Arrow, RenderWindow.WorldMatrix);
            // The negative height flips y: with client height 601, height is -600, so y = 0 maps
            // to 1 at the top and y = 600 maps to -1.
            RenderWindow.ProjectionMatrix = RenderWindow.CreateOrthographic((float)(this.window.ClientRectangle.Width - 1), -(float)(this.window.ClientRectangle.Height - 1), 0f, 10f);
            RenderWindow.SetMatrix(CursorShape.Crosshair, RenderWindow.ProjectionMatrix);
        }

        public void flushTextures()
        {
        }

        /// <summary>
        /// Exceptions from SwapBuffers are swallowed, so a failed swap only drops that frame.
        /// </summary>
        public void Refresh()
        {
            try
            {
                this.window.SwapBuffers();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws one quad through a vertex buffer with whatever program and texture are current.
        /// Each vertex is five 4-byte values (20 bytes): x, y, colour bits, u and v, fed to
        /// locations 0, 2 and 3 as bound in ShaderLoader.
        /// </summary>
        public unsafe void DrawTexture(float x, float y, float width, float height, uint colour = uint.MaxValue, int angle = 0)
        {
            // The first call creates the vertex array, the buffer and an 80-byte unmanaged block
            // (4 vertices x 20 bytes) that every later call rewrites.
            if (!this.quadBufferReady)
            {
                OpenTK.Graphics.OpenGL.GL.GenVertexArrays(1, out this.vertexArray);
                OpenTK.Graphics.OpenGL.GL.BindVertexArray(this.vertexArray);
                OpenTK.Graphics.OpenGL.GL.GenBuffers(1, out this.vertexBuffer);
                OpenTK.Graphics.OpenGL.GL.BindBuffer(OpenTK.Graphics.OpenGL.BufferTarget.ArrayBuffer, this.vertexBuffer);
                OpenTK.Graphics.OpenGL.GL.BindVertexArray(0);
                this.vertexData = System.Runtime.InteropServices.Marshal.AllocHGlobal(80);
                this.quadBufferReady = true;
            }
            uint packedColour = colour;
            float* vertices = (float*)(void*)this.vertexData;
            *vertices = x;
            vertices[1] = y;
            // The uint's bits are reinterpreted as a float, not converted; attribute 2 reads those
            // same 4 bytes back as unnormalised unsigned bytes.
            vertices[2] = *(float*)(&packedColour);
            vertices[3] = 0f;
            vertices[4] = 0f;
            vertices[5] = x + width;
            vertices[6] = y;
            vertices[7] = *(float*)(&packedColour);
            vertices[8] = 1f;
            vertices[9] = 0f;
            vertices[10] = x + width;
            vertices[11] = y + height;
            vertices[12] = *(float*)(&packedColour);
            vertices[13] = 1f;
            vertices[14] = 1f;
            vertices[15] = x;
            vertices[16] = y + height;
            vertices[17] = *(float*)(&packedColour);
            vertices[18] = 0f;
            vertices[19] = 1f;
            this.vertexDataSize = 80;
            // angle is taken as a non-negative multiple of 90, and each step gives every corner
            // the next corner's UV; for example, 90 turns (0,0), (1,0), (1,1), (0,1) into (1,0),
            // (1,1), (0,1), (0,0).
            while (angle != 0)
            {
                float tempU = vertices[3];
                float tempV = vertices[4];
                vertices[3] = vertices[8];
                vertices[4] = vertices[9];
                vertices[8] = vertices[13];
                vertices[9] = vertices[14];
                vertices[13] = vertices[18];
                vertices[14] = vertices[19];
                vertices[18] = tempU;
                vertices[19] = tempV;
                angle -= 90;
            }
            OpenTK.Graphics.OpenGL.GL.BindVertexArray(this.vertexArray);
            OpenTK.Graphics.OpenGL.GL.BufferData(OpenTK.Graphics.OpenGL.BufferTarget.ArrayBuffer, (System.IntPtr)this.vertexDataSize, this.vertexData, OpenTK.Graphics.OpenGL.BufferUsageHint.DynamicDraw);
            // Stride 20 with position at offset 0, colour at 8 and UV at 12, matching the block
            // filled above.
            OpenTK.Graphics.OpenGL.GL.VertexAttribPointer(0, 2, OpenTK.Graphics.OpenGL.VertexAttribPointerType.Float, false, 20, (System.IntPtr)0);
            OpenTK.Graphics.OpenGL.GL.EnableVertexAttribArray(0);
            OpenTK.Graphics.OpenGL.GL.VertexAttribPointer(2, 4, OpenTK.Graphics.OpenGL.VertexAttribPointerType.UnsignedByte, false, 20, (System.IntPtr)8);
            OpenTK.Graphics.OpenGL.GL.EnableVertexAttribArray(2);
            OpenTK.Graphics.OpenGL.GL.VertexAttribPointer(3, 2, OpenTK.Graphics.OpenGL.VertexAttribPointerType.Float, false, 20, (System.IntPtr)12);
            OpenTK.Graphics.OpenGL.GL.EnableVertexAttribArray(3);
            // Location 1 has no data in this layout, so its array is switched off.
            OpenTK.Graphics.OpenGL.GL.DisableVertexAttribArray(1);
            // A four-vertex fan draws the quad as two triangles.
            OpenTK.Graphics.OpenGL.GL.DrawArrays(OpenTK.Graphics.OpenGL.PrimitiveType.TriangleFan, 0, 4);
            OpenTK.Graphics.OpenGL.GL.BindVertexArray(0);
            OpenTK.Graphics.OpenGL.GL.Flush();
        }

        /// <summary>
        /// Draws a quad in immediate mode with standard alpha blending under the legacy projection.
        /// x, y is the first corner and the quad spans width and height from it, with no centring.
        /// Blending is turned off again at the end.
        /// </summary>
        public void DrawTextureCentered(float x, float y, float width, float height, uint colour = uint.MaxValue, int angle = 0)
        {
            // The GetError results are dropped; these calls only clear pending error flags around
            // the blend setup and the draw.
            OpenTK.Graphics.OpenGL.GL.GetError();
            OpenTK.Graphics.OpenGL.GL.BlendFunc(OpenTK.Graphics.OpenGL.BlendingFactorSrc.SrcAlpha, OpenTK.Graphics.OpenGL.BlendingFactorDest.OneMinusSrcAlpha);
            OpenTK.Graphics.OpenGL.GL.BlendEquation(OpenTK.Graphics.OpenGL.BlendEquationMode.FuncAdd);
            OpenTK.Graphics.OpenGL.GL.Enable(OpenTK.Graphics.OpenGL.EnableCap.Blend);
            OpenTK.Graphics.OpenGL.GL.GetError();
            // No mask is needed: a uint shifted right by 24 leaves just the top byte.
            float alpha = (float)(colour >> 24) / 255f;
            float red = (float)(colour >> 16 & 255u) / 255f;
            float green = (float)(colour >> 8 & 255u) / 255f;
            float blue = (float)(colour & 255u) / 255f;
            float u1 = 0f;
            float v1 = 0f;
            float u2 = 1f;
            float v2 = 0f;
            float u3 = 1f;
            float v3 = 1f;
            float u4 = 0f;
            float v4 = 1f;
            // The same 90-step corner rotation as DrawTexture, applied here to locals.
            while (angle != 0)
            {
                float tempU = u1;
                float tempV = v1;
                u1 = u2;
                v1 = v2;
                u2 = u3;
                v2 = v3;
                u3 = u4;
                v3 = v4;
                u4 = tempU;
                v4 = tempV;
                angle -= 90;
            }
            OpenTK.Graphics.OpenGL.GL.Color4(red, green, blue, alpha);
            OpenTK.Graphics.OpenGL.GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Quads);
            OpenTK.Graphics.OpenGL.GL.TexCoord2(u1, v1);
            OpenTK.Graphics.OpenGL.GL.Vertex2(x, y);
            OpenTK.Graphics.OpenGL.GL.TexCoord2(u2, v2);
            OpenTK.Graphics.OpenGL.GL.Vertex2(x + width, y);
            OpenTK.Graphics.OpenGL.GL.TexCoord2(u3, v3);
            OpenTK.Graphics.OpenGL.GL.Vertex2(x + width, y + height);
            OpenTK.Graphics.OpenGL.GL.TexCoord2(u4, v4);
            OpenTK.Graphics.OpenGL.GL.Vertex2(x, y + height);
            OpenTK.Graphics.OpenGL.GL.End();
            OpenTK.Graphics.OpenGL.GL.GetError();
            OpenTK.Graphics.OpenGL.GL.Disable(OpenTK.Graphics.OpenGL.EnableCap.Blend);
        }

        /// <summary>
        /// Like DrawTextureCentered but with a caller-given texture sub-rectangle: left/right are U
        /// bounds and top/bottom V bounds, rotated by angle in 90 steps.
        /// </summary>
        public void DrawQuad(float x, float y, float width, float height, float left, float top, float right, float bottom, uint colour = uint.MaxValue, int angle = 0)
        {
            OpenTK.Graphics.OpenGL.GL.GetError();
            OpenTK.Graphics.OpenGL.GL.BlendFunc(OpenTK.Graphics.OpenGL.BlendingFactorSrc.SrcAlpha, OpenTK.Graphics.OpenGL.BlendingFactorDest.OneMinusSrcAlpha);
            OpenTK.Graphics.OpenGL.GL.BlendEquation(OpenTK.Graphics.OpenGL.BlendEquationMode.FuncAdd);
            OpenTK.Graphics.OpenGL.GL.Enable(OpenTK.Graphics.OpenGL.EnableCap.Blend);
            OpenTK.Graphics.OpenGL.GL.GetError();
            float alpha = (float)(colour >> 24) / 255f;
            float red = (float)(colour >> 16 & 255u) / 255f;
            float green = (float)(colour >> 8 & 255u) / 255f;
            float blue = (float)(colour & 255u) / 255f;
            // Corners start at (left, top), (right, top), (right, bottom), (left, bottom); for
            // example, left 0, top 0, right 0.5, bottom 0.5 with angle 90 gives (0.5, 0), (0.5,
            // 0.5), (0, 0.5), (0, 0).
            float u1 = left;
            float v1 = top;
            float u2 = right;
            float v2 = top;
            float u3 = right;
            float v3 = bottom;
            float u4 = left;
            float v4 = bottom;
            while (angle != 0)
            {
                float tempU = u1;
                float tempV = v1;
                u1 = u2;
                v1 = v2;
                u2 = u3;
                v2 = v3;
                u3 = u4;
                v3 = v4;
                u4 = tempU;
                v4 = tempV;
                angle -= 90;
            }
            OpenTK.Graphics.OpenGL.GL.Color4(red, green, blue, alpha);
            OpenTK.Graphics.OpenGL.GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Quads);
            OpenTK.Graphics.OpenGL.GL.TexCoord2(u1, v1);
            OpenTK.Graphics.OpenGL.GL.Vertex2(x, y);
            OpenTK.Graphics.OpenGL.GL.TexCoord2(u2, v2);
            OpenTK.Graphics.OpenGL.GL.Vertex2(x + width, y);
            OpenTK.Graphics.OpenGL.GL.TexCoord2(u3, v3);
            OpenTK.Graphics.OpenGL.GL.Vertex2(x + width, y + height);
            OpenTK.Graphics.OpenGL.GL.TexCoord2(u4, v4);
            OpenTK.Graphics.OpenGL.GL.Vertex2(x, y + height);
            OpenTK.Graphics.OpenGL.GL.End();
            OpenTK.Graphics.OpenGL.GL.GetError();
            // Blending is left off, so later draws that need it must enable it again.
            OpenTK.Graphics.OpenGL.GL.Disable(OpenTK.Graphics.OpenGL.EnableCap.Blend);
        }

        /// <summary>
        /// Five 16-float slots filled by SetMatrix; offsets 48 and 64 hold the products.
        /// </summary>
        public static float[] matrixData = new float[80];

        /// <summary>
        /// Initialise replaces both arrays and sets every matrix to identity.
        /// </summary>
        public static Matrix4[] matrices = new OpenTK.Matrix4[5];
    }
}
