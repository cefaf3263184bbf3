/*
 * Holds one linked OpenGL program: its handle, the active attributes and uniforms reported to it,
 * and a six-slot table of uniform locations that later calls read. AddUniform fills a slot when a
 * reported name matches one of the names from StringDecryptor.Text0 to Text5, and slots that never
 * match stay at -1. Use binds the program, uploads matrices from RenderWindow through
 * ApplyUniforms and then publishes itself as RenderWindow.ActiveShader. Texture.Bind then reads
 * slot 3 from it, and SetUniform4 writes slot 5. All calls need a current OpenGL context on the
 * calling thread.
 */
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;
using Decoding;
using Devices;

namespace App.Config
{
    public class ShaderProgram
    {
        public int ProgramId;
        /// <summary>
        /// Indexed by fixed slot: 4 holds a five-matrix array, 0 the projection matrix, 3 the
        /// texture sampler and 5 a four-float value, while 1 and 2 are filled by AddUniform like
        /// the rest.
        /// </summary>
        public int[] UniformLocations;
        public List<ActiveAttribInfo> Attributes;

        public List<ActiveUniformInfo> Uniforms;

        /// <summary>
        /// attributeCount and uniformsCount only set the lists' initial capacity, so more entries
        /// can still be added.
        /// </summary>
        public ShaderProgram(int programHandle, int attributeCount, int uniformsCount)
        {
            this.ProgramId = programHandle;
            this.UniformLocations = new int[6];
            // -1 is also what GL.GetUniformLocation returns for a name that is not an active
            // uniform, so an unmatched slot and a missing uniform look the same to readers.
            for (int i = 0; i < 6; i++)
            {
                this.UniformLocations[i] = -1;
            }
            this.Attributes = new List<ActiveAttribInfo>(attributeCount);
            this.Uniforms = new List<ActiveUniformInfo>(uniformsCount);
        }

        /// <summary>
        /// Records the attribute as passed without querying GL; the error read afterwards only
        /// clears a pending GL error flag.
        /// </summary>
        public void AddAttribute(string name, int size, int location, ActiveAttribType type)
        {
            ActiveAttribInfo attribute = new ActiveAttribInfo();
            attribute.Name = name;
            attribute.Size = size;
            attribute.Location = location;
            attribute.Type = type;
            this.Attributes.Add(attribute);
            ErrorCode errorCode = GlErrorChecker.GetLastError();
        }

        /// <summary>
        /// The location argument goes into the list only; the slot table gets a fresh
        /// GL.GetUniformLocation lookup by name on ProgramId. A name matching none of the six is
        /// only listed, and a repeated name looks up and stores the same slot again.
        /// </summary>
        public void AddUniform(string name, int size, int location, ActiveUniformType type)
        {
            ActiveUniformInfo uniform = new ActiveUniformInfo();
            uniform.Name = name;
            uniform.Size = size;
            uniform.Location = location;
            uniform.Type = type;
            this.Uniforms.Add(uniform);
            // The first matching name wins: Text0 fills slot 4, Text1 slot 0, Text2 slot 1, Text3
            // slot 2, Text4 slot 3 and Text5 slot 5.
            if (name == StringDecryptor.Text0())
            {
                this.UniformLocations[4] = GL.GetUniformLocation(this.ProgramId, StringDecryptor.Text0());
            }
            else if (name == StringDecryptor.Text1())
            {
                this.UniformLocations[0] = GL.GetUniformLocation(this.ProgramId, StringDecryptor.Text1());
            }
            else if (name == StringDecryptor.Text2())
            {
                this.UniformLocations[1] = GL.GetUniformLocation(this.ProgramId, StringDecryptor.Text2());
            }
            else if (name == StringDecryptor.Text3())
            {
                this.UniformLocations[2] = GL.GetUniformLocation(this.ProgramId, StringDecryptor.Text3());
            }
            else if (name == StringDecryptor.Text4())
            {
                this.UniformLocations[3] = GL.GetUniformLocation(this.ProgramId, StringDecryptor.Text4());
            }
            else if (name == StringDecryptor.Text5())
            {
                this.UniformLocations[5] = GL.GetUniformLocation(this.ProgramId, StringDecryptor.Text5());
            }
        }

        internal void ApplyUniforms()
        {
            // A negative slot means the uniform was not found, so that upload is skipped.
            if (this.UniformLocations[4] >= 0)
            {
                // Uploads five 4x4 matrices, 80 floats, from RenderWindow.matrixData as one
                // untransposed uniform array.
                GL.UniformMatrix4(this.UniformLocations[4], 5, false, RenderWindow.matrixData);
            }
            if (this.UniformLocations[0] >= 0)
            {
                GL.UniformMatrix4(this.UniformLocations[0], false, ref RenderWindow.ProjectionMatrix);
            }
        }

        public void Use()
        {
            // Reading the error first clears one pending flag, so the check after UseProgram
            // reflects that call rather than an earlier one.
            ErrorCode errorCode = GlErrorChecker.GetLastError();
            GL.UseProgram(this.ProgramId);
            errorCode = GlErrorChecker.GetLastError();
            // On failure ApplyUniforms is skipped and ActiveShader keeps its previous value.
            if (errorCode != ErrorCode.NoError)
            {
                return;
            }
            this.ApplyUniforms();
            // Texture.Bind reads its sampler location from ActiveShader, so it must be set only
            // after the program is really bound.
            RenderWindow.ActiveShader = this;
        }

        internal void SetUniform4(float r, float g, float b, float a)
        {
            ErrorCode errorCode = GlErrorChecker.GetLastError();
            // GL.Uniform4 writes to whichever program is in use, so this belongs after Use of this
            // program.
            if (this.UniformLocations[5] == -1)
            {
                return;
            }
            GL.Uniform4(this.UniformLocations[5], r, g, b, a);
            errorCode = GlErrorChecker.GetLastError();
        }

        public void Unuse()
        {
            // Unbinds any program, but RenderWindow.ActiveShader still refers to this object.
            GL.UseProgram(0);
        }
    }

    /// <summary>
    /// Plain record of one attribute exactly as passed to AddAttribute; nothing here is checked
    /// against GL.
    /// </summary>
    public class ActiveAttribInfo
    {
        public ActiveAttribType Type;
        public int Size;
        public int Location;
        public string Name;
    }

    public class ActiveUniformInfo
    {
        public ActiveUniformType Type;
        public int Size;
        public int Location;
        public string Name;
    }
}
