/*
 * Mixes the three channels of a SoundChip into 8-bit stereo samples written into a buffer the
 * caller supplies. SetOutput or Bytes must set that buffer before RenderSample runs. Each call to
 * RenderSample advances the chip by the clock steps that fit one sample, then writes one left byte
 * and one right byte. Register reads and writes go straight to the chip.
 */
using App.Config;

namespace Devices
{
	public class SoundMixer : IBufferSink
	{
		public ChannelId Channel;
		public int ClockRate = 1773400;
		public int SampleRate = 31200;
		private float[][] panTables = new float[3][];
		private float[] scalars;
		private SoundChip generator = new SoundChip();
		private byte[] buffer;
		private int clockCarry;

		public SoundMixer()
		{
			// Gains pair as left and right for A, B and C: this table puts A left, B in both and C
			// right, and the next puts A left, B right and C in both.
			this.panTables[0] = new float[]
			{
				0.499f,
				0f,
				0.499f,
				0.499f,
				0f,
				0.499f
			};
			this.panTables[1] = new float[]
			{
				0.499f,
				0f,
				0f,
				0.499f,
				0.499f,
				0.499f
			};
			this.panTables[2] = new float[]
			{
				0.332f,
				0.332f,
				0.332f,
				0.332f,
				0.332f,
				0.332f
			};
		}

		public void Flush()
		{
		}

		public void SetOutput(byte[] buffer, int sampleRate)
		{
			// The sample rate given replaces SampleRate, so the step count in RenderSample
			// becomes ClockRate / sampleRate / 8.
			this.SampleRate = sampleRate;
			this.Bytes(buffer);
		}

		public void Reset()
		{
			this.GetGenerator().Reset();
		}

		public void RenderSample(int position)
		{
			// With 1773400 and 31200 a sample is 7.1 steps: the remainder carries to the next sample.
			this.clockCarry += this.ClockRate;
			int steps = this.clockCarry / (this.SampleRate * 8);
			// On the first call, 1773400 / 249600 gives 7 steps, and 1773400 - 1747200 = 26200
			// carries to the next sample.
			this.clockCarry -= steps * this.SampleRate * 8;
			this.GetGenerator().Advance(steps);

			float leftA = this.GetGenerator().OutputLevel(0) * this.scalars[0];
			float rightA = this.GetGenerator().OutputLevel(0) * this.scalars[1];
			float leftB = this.GetGenerator().OutputLevel(1) * this.scalars[2];
			float rightB = this.GetGenerator().OutputLevel(1) * this.scalars[3];
			float leftC = this.GetGenerator().OutputLevel(2) * this.scalars[4];
			float rightC = this.GetGenerator().OutputLevel(2) * this.scalars[5];

			// SetStereoMode must run first or scalars is null and this throws.
			int left = (int)(leftA + leftB + leftC);
			int right = (int)(rightA + rightB + rightC);

			// Each sum keeps only bits 8 to 15 as its byte, and the pair fills position and
			// position + 1.
			this.Bytes()[position++] = (byte)(left >> 8); // left
			this.Bytes()[position] = (byte)(right >> 8); // right
		}

		public void WriteRegister(int register, byte value)
		{
			this.GetGenerator().WriteRegister((Register)register, value);
		}

		public byte ReadRegister(int register)
		{
			return (byte)this.GetGenerator().ReadRegister((Register)register);
		}

		public void SetStereoMode(ChannelId mode)
		{
			this.Channel = mode;
			// The mode's integer value indexes panTables, so it must be 0, 1 or 2.
			this.scalars = this.panTables[(int)mode];
		}

		public void SetSampleRate(int sampleRate)
		{
			this.SampleRate = sampleRate;
		}

		public SoundChip GetGenerator()
		{
			return this.generator;
		}

		public void SetGenerator(SoundChip value)
		{
			this.generator = value;
		}

		public byte[] Bytes()
		{
			return this.buffer;
		}

		public void Bytes(byte[] value)
		{
			this.buffer = value;
		}
	}
}
