using System.Collections.Generic;
using System.Linq;
using App.Config;
using App.Core;
using Xunit;

namespace Program.Tests
{
	[Collection("Machine")]
	public class SoundTests
	{
		/// <summary>
		/// A fresh machine running DI, then OUT (C),A for each port/value pair, then JR $; returns
		/// the mixed samples of the given number of frames.
		/// </summary>
		private static byte[] Play(int frames, params int[] outs)
		{
			Machine.Fresh();
			List<byte> code = new List<byte> { 0xF3 };
			for (int i = 0; i < outs.Length; i += 2)
			{
				code.AddRange(new byte[] { 0x01, (byte)outs[i], (byte)(outs[i] >> 8), 0x3E, (byte)outs[i + 1], 0xED, 0x79 });
			}
			code.AddRange(new byte[] { 0x18, 0xFE });
			Machine.Load(0x8000, code.ToArray());
			AudioDevice audio = new AudioDevice();
			List<byte> samples = new List<byte>();
			for (int i = 0; i < frames; i++)
			{
				samples.AddRange(audio.Frame());
			}
			return samples.ToArray();
		}

		private static int[] Side(byte[] samples, int side)
		{
			return samples.Where((s, i) => (i & 1) == side).Select(s => (int)s).ToArray();
		}

		[Fact]
		public void ToneOnChannelAPlaysAtItsPeriodOnTheLeft()
		{
			// period 111: 1773400 / (16 * 111) = 998.5 Hz, 31.247 samples at 31200 Hz
			byte[] samples = Play(10, 0xFFFD, 0, 0xBFFD, 111, 0xFFFD, 1, 0xBFFD, 0, 0xFFFD, 7, 0xBFFD, 0x3E, 0xFFFD, 8, 0xBFFD, 15);
			int[] left = Side(samples, 0);
			List<int> rises = Enumerable.Range(1, left.Length - 1).Where(i => left[i - 1] == 128 && left[i] != 128).ToList();
			double period = (double)(rises.Last() - rises.First()) / (rises.Count - 1);
			Assert.InRange(period, 31.247 * 0.997, 31.247 * 1.003);
			// silence at 128, the tone at half its level above it
			Assert.Equal(128 + 63, left.Max());
			Assert.All(Side(samples, 1), s => Assert.Equal(128, s));
			Assert.Equal(15, Emulator.cpu.InPort(0xFFFD));
		}

		[Fact]
		public void EnvelopeShapesMoveTheAmplitude()
		{
			// tone and noise off, so the output is the envelope level; a level lasts 256 * 128 / 8
			// steps, 36 samples, from the write to R13
			int[] env = { 0xFFFD, 7, 0xBFFD, 0x3F, 0xFFFD, 8, 0xBFFD, 0x10, 0xFFFD, 11, 0xBFFD, 128, 0xFFFD, 13, 0xBFFD };
			// 0x0B: one fall, then held at the top
			int[] held = Side(Play(3, env.Concat(new[] { 0x0B }).ToArray()), 0);
			held = held.Skip(System.Array.IndexOf(held, 191)).ToArray();
			Assert.True(held.Take(570).Zip(held.Skip(1), (a, b) => a >= b).All(x => x));
			Assert.Equal(new[] { 191, 173, 159, 128 }, new[] { held[30], held[40], held[75], held[560] });
			Assert.All(held.Skip(580), s => Assert.Equal(191, s));
			// 0x08: the fall repeats, every 577 samples
			int[] saw = Side(Play(3, env.Concat(new[] { 0x08 }).ToArray()), 0);
			saw = saw.Skip(System.Array.IndexOf(saw, 191)).ToArray();
			int[] rises = Enumerable.Range(1, 1200).Where(i => saw[i] > saw[i - 1]).ToArray();
			Assert.Equal(2, rises.Length);
			Assert.InRange(rises[0], 576, 577);
			Assert.InRange(rises[1], 1152, 1154);
		}

		[Fact]
		public void TheSecondAyAndTheBeeperMixInByTheStereoMode()
		{
			// AY 2 (select 0xFE), tone B at full level; the beeper high
			int[] tone = { 0xFFFD, 0xFE, 0xFFFD, 7, 0xBFFD, 0x3D, 0xFFFD, 9, 0xBFFD, 15, 0x00FE, 0x10 };
			byte[] abc = Play(2, tone);
			Assert.Equal(128 + (127 + 64) / 2, Side(abc, 0).Max());
			Assert.Equal(128 + (127 + 64) / 2, Side(abc, 1).Max());
			byte[] acb = Play(2, tone.Concat(new[] { 0x243B, 8, 0x253B, 0x20 }).ToArray());
			Assert.All(Side(acb, 0).Skip(8), s => Assert.Equal(128 + 32, s));
			Assert.Equal(128 + (127 + 64) / 2, Side(acb, 1).Max());
		}
	}
}
