namespace App.Config
{
	/// <summary>
	/// Stereo placement of the three sound chip outputs; the value indexes SoundMixer's pan tables.
	/// </summary>
	public enum ChannelId
	{
		ABC = 0,
		ACB = 1,
		Mono = 2
	}
}

namespace Devices
{
	public enum Register
	{
		ToneFineA = 0,
		ToneCoarseA,
		ToneFineB,
		ToneCoarseB,
		ToneFineC,
		ToneCoarseC,
		NoisePeriod,
		Mixer,
		AmplitudeA,
		AmplitudeB,
		AmplitudeC,
		EnvelopeFine,
		EnvelopeCoarse,
		EnvelopeShape,
		PortA,
		PortB
	}

	/// <summary>
	/// AY-3-8912 programmable sound generator. One step is 8 input clocks: a tone output toggles
	/// every TP steps, the noise shift register is clocked every 2 * NP steps and the envelope moves
	/// one of its 16 levels every 2 * EP steps.
	/// </summary>
	public class SoundChip
	{
		// Valid bits of each register; the rest read back as 0.
		private static readonly byte[] masks = new byte[]
		{
			0xFF, 0x0F, 0xFF, 0x0F, 0xFF, 0x0F, 0x1F, 0xFF,
			0x1F, 0x1F, 0x1F, 0xFF, 0xFF, 0x0F, 0xFF, 0xFF
		};

		// Logarithmic amplitude: each level is 3 dB (a factor of the square root of 2) above the
		// one below, level 15 is full scale and level 0 is silent.
		private static readonly int[] volumes = new int[]
		{
			0, 512, 724, 1024, 1448, 2048, 2896, 4096,
			5793, 8192, 11585, 16384, 23170, 32768, 46340, 65535
		};

		private const int Cont = 8;
		private const int Att = 4;
		private const int Alt = 2;
		private const int Hold = 1;

		private byte[] regs = new byte[16];
		private int[] toneCounts = new int[3];
		private int[] toneOuts = new int[3];
		private int noiseCount;
		private int noiseOut;
		private int lfsr;
		private int envCount;
		private int envStep;
		private int envInvert;
		private bool envHolding;

		public SoundChip()
		{
			this.Reset();
		}

		/// <summary>
		/// Clears every register, counter and output and seeds the noise register.
		/// </summary>
		public void Reset()
		{
			for (int i = 0; i < 16; i++)
			{
				this.regs[i] = 0;
			}
			for (int i = 0; i < 3; i++)
			{
				this.toneCounts[i] = 0;
				this.toneOuts[i] = 0;
			}
			this.noiseCount = 0;
			this.noiseOut = 0;
			this.lfsr = 1;
			this.envCount = 0;
			this.envStep = 0;
			this.envInvert = 0;
			this.envHolding = true;
		}

		/// <summary>
		/// Advances the chip by the given number of steps of 8 input clocks each.
		/// </summary>
		public void Advance(int steps)
		{
			int noisePeriod = this.regs[(int)Register.NoisePeriod] & 0x1F;
			noisePeriod = (noisePeriod == 0 ? 1 : noisePeriod) * 2;
			int envPeriod = this.regs[(int)Register.EnvelopeFine] | (this.regs[(int)Register.EnvelopeCoarse] << 8);
			envPeriod = (envPeriod == 0 ? 1 : envPeriod) * 2;
			for (int s = 0; s < steps; s++)
			{
				for (int c = 0; c < 3; c++)
				{
					int period = this.regs[c * 2] | ((this.regs[c * 2 + 1] & 0x0F) << 8);
					if (++this.toneCounts[c] >= (period == 0 ? 1 : period))
					{
						this.toneCounts[c] = 0;
						this.toneOuts[c] ^= 1;
					}
				}
				if (++this.noiseCount >= noisePeriod)
				{
					this.noiseCount = 0;
					// 17-bit shift register, feedback from bits 0 and 3 into bit 16.
					int feedback = (this.lfsr ^ (this.lfsr >> 3)) & 1;
					this.lfsr = (this.lfsr >> 1) | (feedback << 16);
					this.noiseOut = this.lfsr & 1;
				}
				if (++this.envCount >= envPeriod)
				{
					this.envCount = 0;
					this.EnvelopeTick();
				}
			}
		}

		/// <summary>
		/// Current output level (0..65535) of channel 0, 1 or 2 (A, B or C).
		/// </summary>
		public int OutputLevel(int channel)
		{
			int mixer = this.regs[(int)Register.Mixer];
			int tone = this.toneOuts[channel] | ((mixer >> channel) & 1);
			int noise = this.noiseOut | ((mixer >> (channel + 3)) & 1);
			if ((tone & noise) == 0)
			{
				return 0;
			}
			int amplitude = this.regs[(int)Register.AmplitudeA + channel];
			int level = (amplitude & 0x10) != 0 ? this.EnvelopeLevel() : amplitude & 0x0F;
			return volumes[level];
		}

		/// <summary>
		/// Writes a register, keeping only its valid bits; writing the shape restarts the envelope.
		/// </summary>
		public void WriteRegister(Register register, byte value)
		{
			int index = (int)register & 0x0F;
			this.regs[index] = (byte)(value & masks[index]);
			if (index == (int)Register.EnvelopeShape)
			{
				this.envCount = 0;
				this.envStep = 15;
				this.envInvert = (this.regs[(int)Register.EnvelopeShape] & Att) != 0 ? 0x0F : 0;
				this.envHolding = false;
			}
		}

		/// <summary>
		/// Reads back a register as stored (already masked).
		/// </summary>
		public int ReadRegister(Register register)
		{
			return this.regs[(int)register & 0x0F];
		}

		private int EnvelopeLevel()
		{
			return this.envStep ^ this.envInvert;
		}

		// envStep counts 15 down to 0 within one ramp; envInvert turns a fall into a rise.
		private void EnvelopeTick()
		{
			if (this.envHolding)
			{
				return;
			}
			if (--this.envStep >= 0)
			{
				return;
			}
			int shape = this.regs[(int)Register.EnvelopeShape];
			if ((shape & Cont) == 0)
			{
				// Shapes 0-7: one ramp, then silence.
				this.envStep = 0;
				this.envInvert = 0;
				this.envHolding = true;
			}
			else if ((shape & Hold) != 0)
			{
				// Hold the last level, or its opposite when Alt is also set.
				this.envStep = 0;
				if ((shape & Alt) != 0)
				{
					this.envInvert ^= 0x0F;
				}
				this.envHolding = true;
			}
			else
			{
				// Repeat the ramp, reversing its direction each time when Alt is set.
				this.envStep = 15;
				if ((shape & Alt) != 0)
				{
					this.envInvert ^= 0x0F;
				}
			}
		}
	}
}
