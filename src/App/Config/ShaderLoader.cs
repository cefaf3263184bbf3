/*
 * Builds OpenGL shader programs through OpenTK, which needs a current GL context. LoadProgram
 * reads vertex and fragment sources from files beside the executable, named by the label plus a
 * suffix for each stage, and hands them to BuildProgram. BuildProgram compiles both stages, binds
 * fixed attribute locations, links, and records each active attribute and uniform in a
 * ShaderProgram before releasing the shader objects. Any compile or link failure logs, deletes
 * what was created so far and returns null.
 */
using System;
using System.IO;
using App.Core;
using Decoding;
using OpenTK.Graphics.OpenGL;

namespace App.Config
{
    internal class ShaderLoader
    {
        /// <summary>
        /// Aliases of GetProgramParameterName values for callers; this class itself passes the enum
        /// members directly.
        /// </summary>
        public const GetProgramParameterName InfoLogLength = GetProgramParameterName.InfoLogLength;
        public const GetProgramParameterName LinkStatus = GetProgramParameterName.LinkStatus;
        public const GetProgramParameterName ActiveAttributes = GetProgramParameterName.ActiveAttributes;
        public const GetProgramParameterName ActiveUniforms = GetProgramParameterName.ActiveUniforms;

        public static ErrorCode GetError()
        {
            return OpenTK.Graphics.OpenGL.GL.GetError();
        }

        /// <summary>
        /// On failure the shader object is left alive in shader, so the caller can read its info
        /// log and then delete it.
        /// </summary>
        private static bool CompileShader(ShaderType type, string source, out int shader)
        {
            shader = OpenTK.Graphics.OpenGL.GL.CreateShader(type);
            // The vertex and fragment suffixes read the same, so one file serves both stages: each
            // is compiled with its stage's name defined, and the file has no #version line.
            OpenTK.Graphics.OpenGL.GL.ShaderSource(shader, "#define " + type + "\n" + source);
            OpenTK.Graphics.OpenGL.GL.CompileShader(shader);
            int status = 0;
            OpenTK.Graphics.OpenGL.GL.GetShader(shader, ShaderParameter.CompileStatus, out status);
            if (status == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Success means GL's LinkStatus is nonzero.
        /// </summary>
        private static bool LinkProgram(int program)
        {
            OpenTK.Graphics.OpenGL.GL.LinkProgram(program);
            int status = 0;
            OpenTK.Graphics.OpenGL.GL.GetProgram(program, GetProgramParameterName.LinkStatus, out status);
            return status != 0;
        }

        public static ShaderProgram LoadProgram(string label)
        {
            // The paths are anchored at the application base directory, not the working directory,
            // and read errors are not caught here.
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string vertexSource = FileHelper.ReadAllText(Path.Combine(baseDirectory, label + StringDecryptor.Text6()));
            string fragmentSource = FileHelper.ReadAllText(Path.Combine(baseDirectory, label + StringDecryptor.Text7()));
            return ShaderLoader.BuildProgram(label, vertexSource, fragmentSource);
        }

        public static ShaderProgram BuildProgram(string label, string vertSource, string fragSource)
        {
            int vertexShader = -1;
            int fragmentShader = -1;
            ErrorCode errorCode = GlErrorChecker.GetLastError();
            int program = OpenTK.Graphics.OpenGL.GL.CreateProgram();
            errorCode = GlErrorChecker.GetLastError();
            // The vertex stage goes first: if it fails, only it and the program exist, so only
            // those two are deleted.
            if (!ShaderLoader.CompileShader(ShaderType.VertexShader, vertSource, out vertexShader))
            {
                // The log is read before DeleteShader, while the object still exists.
                string vertexLog = OpenTK.Graphics.OpenGL.GL.GetShaderInfoLog(vertexShader);
                OpenTK.Graphics.OpenGL.GL.DeleteShader(vertexShader);
                Logger.WriteLine(label + StringDecryptor.Text8() + vertexLog, new object[0]);
                OpenTK.Graphics.OpenGL.GL.DeleteProgram(program);
                Logger.WriteLine(label + StringDecryptor.Text9(), new object[0]);
                return null;
            }
            // A fragment failure also deletes the vertex shader compiled just before it.
            if (!ShaderLoader.CompileShader(ShaderType.FragmentShader, fragSource, out fragmentShader))
            {
                string fragmentLog = OpenTK.Graphics.OpenGL.GL.GetShaderInfoLog(fragmentShader);
                OpenTK.Graphics.OpenGL.GL.DeleteShader(fragmentShader);
                Logger.WriteLine(label + StringDecryptor.Text10() + fragmentLog, new object[0]);
                OpenTK.Graphics.OpenGL.GL.DeleteShader(vertexShader);
                OpenTK.Graphics.OpenGL.GL.DeleteProgram(program);
                Logger.WriteLine(label + StringDecryptor.Text9(), new object[0]);
                return null;
            }
            // Both stages are attached before the attribute bindings and the link that follow.
            OpenTK.Graphics.OpenGL.GL.AttachShader(program, vertexShader);
            OpenTK.Graphics.OpenGL.GL.AttachShader(program, fragmentShader);
            errorCode = GlErrorChecker.GetLastError();
            // Attribute locations 0, 2 and 3 must be bound before linking to take effect; they
            // match the layout DrawTexture sets up.
            OpenTK.Graphics.OpenGL.GL.BindAttribLocation(program, 0, StringDecryptor.Text11());
            OpenTK.Graphics.OpenGL.GL.BindAttribLocation(program, 2, StringDecryptor.Text12());
            OpenTK.Graphics.OpenGL.GL.BindAttribLocation(program, 3, StringDecryptor.Text13());
            errorCode = GlErrorChecker.GetLastError();
            // On link failure both shaders and the program are deleted; a zero id is skipped
            // because it names no object.
            if (!ShaderLoader.LinkProgram(program))
            {
                Logger.WriteLine(StringDecryptor.Text14(), new object[]
                {
                    program
                });
                if (vertexShader != 0)
                {
                    OpenTK.Graphics.OpenGL.GL.DeleteShader(vertexShader);
                }
                if (fragmentShader != 0)
                {
                    OpenTK.Graphics.OpenGL.GL.DeleteShader(fragmentShader);
                }
                if (program != 0)
                {
                    OpenTK.Graphics.OpenGL.GL.DeleteProgram(program);
                    program = 0;
                }
                return null;
            }
            // The counts are read after a successful link, when the active lists are final.
            int attributeCount = 0;
            OpenTK.Graphics.OpenGL.GL.GetProgram(program, GetProgramParameterName.ActiveAttributes, out attributeCount);
            int uniformCount = 0;
            OpenTK.Graphics.OpenGL.GL.GetProgram(program, GetProgramParameterName.ActiveUniforms, out uniformCount);
            ShaderProgram shaderProgram = new ShaderProgram(program, attributeCount, uniformCount);
            shaderProgram.ProgramId = program;
            // i is the active-resource enumeration index, which need not equal the bound location;
            // with locations 0, 2 and 3 bound, the attribute at index 1 can sit at location 2.
            for (int i = 0; i < attributeCount; i++)
            {
                ActiveAttribType activeAttribType;
                int size;
                string attributeName = OpenTK.Graphics.OpenGL.GL.GetActiveAttrib(program, i, out size, out activeAttribType);
                shaderProgram.AddAttribute(attributeName, size, i, activeAttribType);
            }
            // Likewise j is an enumeration index, which is not necessarily what GetUniformLocation
            // returns.
            for (int j = 0; j < uniformCount; j++)
            {
                ActiveUniformType activeUniformType;
                int size;
                string uniformName = OpenTK.Graphics.OpenGL.GL.GetActiveUniform(program, j, out size, out activeUniformType);
                shaderProgram.AddUniform(uniformName, size, j, activeUniformType);
            }
            // Detaching and deleting after the link frees the shader objects; the linked program
            // keeps working without them.
            if (vertexShader != 0)
            {
                OpenTK.Graphics.OpenGL.GL.DetachShader(program, vertexShader);
                OpenTK.Graphics.OpenGL.GL.DeleteShader(vertexShader);
            }
            if (fragmentShader != 0)
            {
                OpenTK.Graphics.OpenGL.GL.DetachShader(program, fragmentShader);
                OpenTK.Graphics.OpenGL.GL.DeleteShader(fragmentShader);
            }
            return shaderProgram;
        }
    }
}
