using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using App.Config;
using App.Core;
using OpenTK;
using OpenTK.Audio.OpenAL;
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

		/// <summary>
		/// Gives each frame its number as its level on both sides, and runs Underrun while the
		/// second frame is made.
		/// </summary>
		private class FrameNumbers : Devices.SoundMixer, IBufferSink
		{
			public int Frame;
			public Action Underrun;

			public new void RenderSample(int position)
			{
				if (position == 0)
				{
					this.Frame++;
					for (int i = 0; i < this.Bytes().Length; i++)
					{
						this.Bytes()[i] = (byte)(2 * this.Frame);
					}
					if (this.Frame == 2)
					{
						this.Underrun();
					}
				}
			}
		}

		// OpenAL Soft's loopback device: it plays only as far as the test renders
		[DllImport("libopenal.so.1")]
		private static extern IntPtr alcLoopbackOpenDeviceSOFT(string name);

		[DllImport("libopenal.so.1")]
		private static extern void alcRenderSamplesSOFT(IntPtr device, float[] buffer, int samples);

		private static int[] Side(byte[] samples, int side)
		{
			return samples.Where((s, i) => (i & 1) == side).Select(s => (int)s).ToArray();
		}

		[Fact]
		public void ToneOnChannelAPlaysAtItsPeriodOnTheLeftAndTheQueueNeverStepsBack()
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

			// Through OpenAL's queue as the audio thread runs it, with the source running dry while
			// a refill makes its second frame and some silence after: a frame is heard at most once,
			// in order.
			Play(0);
			IntPtr device = alcLoopbackOpenDeviceSOFT(null);
			ContextHandle context = Alc.CreateContext(device, new[] { 0x1990, 0x1501, 0x1991, 0x1406, 0x1007, 31200, 0 });
			Alc.MakeContextCurrent(context);
			AudioDevice audio = new AudioDevice { Source = AL.GenSource() };
			foreach (int buffer in AL.GenBuffers(4))
			{
				AL.BufferData(buffer, ALFormat.Stereo8, Enumerable.Repeat((byte)128, 1248).ToArray(), 1248, 31200);
				AL.SourceQueueBuffer(audio.Source, buffer);
			}
			AL.SourcePlay(audio.Source);
			List<float> heard = new List<float>();
			Action render = () =>
			{
				float[] chunk = new float[1248];
				alcRenderSamplesSOFT(device, chunk, 624);
				heard.AddRange(chunk);
			};
			FrameNumbers numbers = new FrameNumbers();
			numbers.Underrun = () =>
			{
				while (AL.GetSourceState(audio.Source) != ALSourceState.Stopped)
				{
					render();
				}
				render();
			};
			numbers.Bytes(new byte[1248]);
			Emulator.cpu.ay[2] = numbers;
			render();
			render();
			for (int i = 0; i < 8; i++)
			{
				audio.UnqueueBuffers();
				render();
			}
			Alc.MakeContextCurrent(ContextHandle.Zero);
			Alc.DestroyContext(context);
			Alc.CloseDevice(device);
			int[] levels = heard.Where((s, i) => (i & 1) == 0).Select(s => (int)Math.Round(s * 128)).ToArray();
			int[] frames = levels.Where((level, i) => level != 0 && (i == 0 || levels[i - 1] != level)).ToArray();
			// the second frame, queued after the source stopped, is passed over
			Assert.Equal(new[] { 1, 3, 4, 5, 6, 7, 8, 9 }, frames);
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
