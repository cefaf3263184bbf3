/*
 * Wraps an OpenGL 2D texture name together with its size. Upload and Load send Width by Height
 * BGRA byte pixels to it, Bind makes it current and points the active shader's sampler at unit 0,
 * and Dispose deletes it. TextureId, Width and Height must be set before uploading, and every call
 * needs a current GL context.
 */
using System;
using OpenTK.Graphics.OpenGL;
using App.Config;

namespace Devices
{
    public class Texture : IFrameSource, IDisposable
    {
        public uint TextureId;
        public int Width;
        public int Height;

        public int GetWidth()
        {
            return this.Width;
        }

        public int GetHeight()
        {
            return this.Height;
        }

        public void Upload(IntPtr pixels)
        {
            GL.BindTexture(TextureTarget.Texture2D, this.TextureId);
            // A zero pointer only binds the texture and leaves its storage as it was; after an
            // upload, the error read clears one pending GL error flag.
            if (pixels != IntPtr.Zero)
            {
                // Each pixel takes four bytes in B, G, R, A order, so with Width 256 and Height
                // 192 the pointer must cover 256 * 192 * 4 = 196608 bytes.
                GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, this.Width, this.Height, 0, PixelFormat.Bgra, PixelType.UnsignedByte, pixels);
                GL.GetError();
            }
        }

        /// <summary>
        /// Binds this texture and uploads a whole Width x Height image of 0xAARRGGBB pixels, or
        /// only allocates it when pixels is null.
        /// </summary>
        public void Load(uint[] pixels)
        {
            GL.BindTexture(TextureTarget.Texture2D, this.TextureId);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, this.Width, this.Height, 0, PixelFormat.Bgra, PixelType.UnsignedByte, pixels);
        }

        public void Bind(int unit = 0)
        {
            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D, this.TextureId);
            if (RenderWindow.ActiveShader != null)
            {
                // Slot 3 stays -1 when the active shader has no matching sampler, and GL ignores a
                // uniform call at location -1. The value goes to the program in use, which is
                // ActiveShader after a successful ShaderProgram.Use.
                int location = RenderWindow.ActiveShader.UniformLocations[3];
                GL.Uniform1(location, 0);
            }
        }

        public void Dispose()
        {
            // Deletes only the GL texture; TextureId, Width and Height keep their old values.
            GL.DeleteTexture(this.TextureId);
        }
    }
}
