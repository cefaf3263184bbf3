using System.Drawing;
using System.Drawing.Imaging;

namespace App.Config
{
	public partial class PixelGrid
	{
		/// <summary>
		/// Saves Pixels (0xAARRGGBB) as a 32-bit image, in the format the file's extension names
		/// (PNG when it names none the library knows).
		/// </summary>
		public unsafe void Save(string file)
		{
			Bitmap bitmap = new Bitmap(this.Width, this.Height, PixelFormat.Format32bppArgb);
			BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, this.Width, this.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			for (int i = 0; i < this.Height; i++)
			{
				uint* row = (uint*)((byte*)(void*)bitmapData.Scan0 + i * bitmapData.Stride);
				for (int j = 0; j < this.Width; j++)
				{
					row[j] = this.Pixels[j + i * this.Width];
				}
			}
			bitmap.UnlockBits(bitmapData);
			bitmap.Save(file, ImageFormat.Png);
			bitmap.Dispose();
		}
	}
}
