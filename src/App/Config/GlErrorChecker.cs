/*
 * Wraps GL.GetError, which returns and clears one pending OpenGL error flag.
 */
using OpenTK.Graphics.OpenGL;

namespace App.Config
{
    internal class GlErrorChecker
    {
        public static ErrorCode GetLastError()
        {
            return GL.GetError();
        }
    }
}
