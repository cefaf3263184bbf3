/*
 * Holds an image as packed 32-bit pixels in rows of Width, indexed as x + y * Width. One
 * constructor allocates a blank grid. The other loads a bitmap file, reading 24-bit images as
 * opaque and every other format as 32-bit ARGB, and leaves Pixels null when the file is missing.
 * SavePixels copies an array into a new grid and writes it through Save.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Decoding;

namespace App.Config
{
	public partial class PixelGrid
	{
		public string FilePath;
		public string Name;
		public int Index;
		public uint[] Pixels;
		public int Width;
		public int Height;

		public uint GetPixel(int x, int y)
		{
			return this.Pixels[x + y * this.Width];
		}

		public void SetPixel(int x, int y, uint value)
		{
			this.Pixels[x + y * this.Width] = value;
		}

		public PixelGrid(int width, int height)
		{
			this.Pixels = new uint[width * height];
			this.Width = width;
			this.Height = height;
		}

		public unsafe PixelGrid(string file)
		{
			this.FilePath = file;

			if (!File.Exists(file))
			{
				return;
			}

			Bitmap bitmap = new Bitmap(this.FilePath);
			this.Pixels = new uint[bitmap.Width * bitmap.Height];
			this.Width = bitmap.Width;
			this.Height = bitmap.Height;
			BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat == PixelFormat.Format24bppRgb ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb);
			byte* ptr = (byte*)(void*)bitmapData.Scan0;
			int index = 0;

			for (int i = 0; i < bitmap.Height; i++)
			{
				for (int j = 0; j < bitmap.Width; j++)
				{
					// Each row starts at a multiple of Stride rather than Width times the pixel
					// size, since locked rows may be padded.
					int offset = i * bitmapData.Stride;
					uint pixel;

					if (bitmap.PixelFormat == PixelFormat.Format24bppRgb)
					{
						offset += j * 3;
						// A 24-bit pixel's bytes are blue, green and red, so they fill the low
						// three bytes, and alpha is forced to 0xFF.
						pixel = (4278190080U | ((uint)ptr[offset] + ((uint)ptr[offset + 1] << 8) + ((uint)ptr[offset + 2] << 16)));
					}
					else
					{
						// Any format other than 24-bit is locked and read as 32-bit ARGB.
						offset += j * 4;
						pixel = ((uint)ptr[offset] + ((uint)ptr[offset + 1] << 8) + ((uint)ptr[offset + 2] << 16) + ((uint)ptr[offset + 3] << 24));
					}

					this.Pixels[index++] = pixel;
				}
			}

			bitmap.UnlockBits(bitmapData);
			bitmap.Dispose();
		}

		public override string ToString()
		{
			// Joins three returned strings, interleaved with Index, Width and Height in that
			// order.
			return StringDecryptor.Text141() + this.Index.ToString() + StringDecryptor.Text142() + this.Width.ToString() + StringDecryptor.Text143() + this.Height.ToString();
		}

		public static void SavePixels(string file, int width, int height, uint[] pixels)
		{
			PixelGrid grid = new PixelGrid(width, height);

			// pixels must hold at most width * height entries, or the copy runs past the grid.
			for (int i = 0; i < pixels.Length; i++)
			{
				grid.Pixels[i] = pixels[i];
			}

			grid.Save(file);
		}
	}
}
