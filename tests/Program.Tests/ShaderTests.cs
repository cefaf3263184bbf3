using System;
using System.Drawing;
using System.IO;
using System.Threading;
using App.Config;
using App.Core;
using Decoding;
using Devices;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// The start probe with the exact-copy switch, the loaded program and the window's place.
	/// </summary>
	public class ShaderProbe : StartProbe
	{
		public void ExactCopy() { AppState.exactCopyMode = true; }
		public int ProjectionLocation() { return RenderWindow.ActiveShader == null ? -2 : RenderWindow.ActiveShader.UniformLocations[0]; }
		public Point WindowOrigin() { return new Point(AppState.mainWindow.window.X, AppState.mainWindow.window.Y); }
	}

	[Collection("Machine")]
	public class ShaderTests : IDisposable
	{
		const int Red = unchecked((int)0xFFB60000), Green = unchecked((int)0xFF00B600), Black = unchecked((int)0xFF000000);

		readonly string Snapshot = Path.Combine(Path.GetTempPath(), "shader-" + Guid.NewGuid().ToString("N") + "." + StringDecryptor.Text88());

		/// <summary>
		/// A 48K snapshot: border 2, ink 4 on paper 0, ink in the left half of the screen's top
		/// third only, JR $ at 0x8000 with interrupts off.
		/// </summary>
		public ShaderTests()
		{
			byte[] d = new byte[49179];
			d[24] = 0xFF; d[25] = 1; d[26] = 2;
			for (int i = 0; i < 6912; i++)
			{
				d[27 + i] = (byte)(i >= 6144 ? 4 : i < 2048 && (i & 31) < 16 ? 0xFF : 0);
			}
			d[27 + 0x4000] = 0x18; d[27 + 0x4001] = 0xFE;
			d[27 + 0xBF01] = 0x80;
			File.WriteAllBytes(Snapshot, d);
		}

		public void Dispose()
		{
			File.Delete(Snapshot);
		}

		/// <summary>
		/// Starts Main on the snapshot in its own domain, lets it present frames, and returns the
		/// projection uniform's location and the screen's colours at the border, the top-left and
		/// top-right of the paper and its bottom-left, in window pixels (the 256x192 screen sits
		/// at 96,96 scaled by 3).
		/// </summary>
		int[] Present(bool exactCopy)
		{
			StartedProgram<ShaderProbe> started = new StartedProgram<ShaderProbe>(Snapshot, probe =>
			{
				if (exactCopy)
				{
					probe.ExactCopy();
				}
			});
			started.WaitForFrames(10);
			ShaderProbe probe = started.Probe;
			Point origin = probe.WindowOrigin();
			int[] seen = { probe.ProjectionLocation(), 0, 0, 0, 0 };
			Point[] at = { new Point(48, 48), new Point(288, 192), new Point(672, 192), new Point(288, 480) };
			using (Bitmap pixel = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(pixel))
			{
				for (int i = 0; i < at.Length; i++)
				{
					g.CopyFromScreen(origin.X + at[i].X, origin.Y + at[i].Y, 0, 0, new Size(1, 1));
					seen[i + 1] = pixel.GetPixel(0, 0).ToArgb();
				}
			}
			Assert.True(started.Close(), "Main did not return");
			Assert.Null(started.Failure);
			return seen;
		}

		/// <summary>
		/// With exact copy on, frames go through DrawTexture and the program loaded with the
		/// window: the picture is the emulated screen, upright, not one flat colour.
		/// </summary>
		[Fact]
		public void ExactCopyPresentsFramesThroughTheLoadedShader()
		{
			int[] seen = Present(true);
			Assert.True(seen[0] >= 0, "no linked program with the projection uniform");
			Assert.Equal(new[] { Red, Green, Black, Black }, new[] { seen[1], seen[2], seen[3], seen[4] });
		}

		/// <summary>
		/// Without the shader file the start goes on with no program and the default path still
		/// shows the screen.
		/// </summary>
		[Fact]
		public void AMissingShaderFileLeavesTheDefaultPath()
		{
			string file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(EmulatorHost).Assembly.CodeBase).LocalPath), RenderWindow.ShaderLabel + StringDecryptor.Text6());
			File.Move(file, file + ".away");
			try
			{
				Assert.Equal(new[] { -2, Red, Green, Black, Black }, Present(false));
			}
			finally
			{
				File.Move(file + ".away", file);
			}
		}
	}
}
