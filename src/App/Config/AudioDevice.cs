using System;
using App.Core;
using OpenTK;
using OpenTK.Audio.OpenAL;

namespace App.Config
{
	public class AudioDevice
	{
		public IntPtr Device;
		public ContextHandle Context;
		public string Version;
		public string Vendor;
		public string Renderer;

			public AudioDevice() {}

		public unsafe bool Open()
		{
			this.Device = Alc.OpenDevice(null);

			// A zero handle means no output device could be opened; no context is created then.
			if (this.Device == IntPtr.Zero)
			{
				return false;
			}

			this.Context = Alc.CreateContext(this.Device, (int*)null);
			// If making the context current fails, Open returns false without filling the version,
			// vendor and renderer strings.
			if (!Alc.MakeContextCurrent(this.Context))
			{
				Alc.DestroyContext(this.Context);
				Alc.CloseDevice(this.Device);
				return false;
			}

			// These queries need a current context, so they come only after MakeContextCurrent
			// succeeds.
			this.Version = AL.Get(ALGetString.Version);
			this.Vendor = AL.Get(ALGetString.Vendor);
			this.Renderer = AL.Get(ALGetString.Renderer);
			this.Source = AL.GenSource();
			this.buffers = AL.GenBuffers(4);
			byte[] silence = new byte[VideoMemory.LinesPerFrame * 4];
			for (int i = 0; i < silence.Length; i++)
			{
				silence[i] = 128;
			}
			foreach (int buffer in this.buffers)
			{
				AL.BufferData(buffer, ALFormat.Stereo8, silence, silence.Length, this.Rate());
			}
			AL.SourceQueueBuffers(this.Source, this.buffers.Length, this.buffers);
			this.released = false;
			return true;
		}
	
		public int Source;
		private int[] buffers;
		private bool released = true;

		public void Pause(bool paused)
		{
			if (paused)
			{
				AL.SourcePause(this.Source);
			}
			else
			{
				AL.SourcePlay(this.Source);
			}
		}

		/// <summary>
		/// Each buffer OpenAL has played is filled with the next frame and queued again; the frames
		/// are clocked by the playback. A source found stopped has played its whole queue, so every
		/// buffer gets a new frame and it plays again; a buffer queued on a playing source is never
		/// queued again without a new frame, so an underrun leaves silence but never steps back.
		/// </summary>
		public void UnqueueBuffers()
		{
			bool stopped = AL.GetSourceState(this.Source) == ALSourceState.Stopped;
			int processed;
			AL.GetSource(this.Source, ALGetSourcei.BuffersProcessed, out processed);
			for (int i = 0; i < processed; i++)
			{
				this.Fill(AL.SourceUnqueueBuffer(this.Source));
			}
			if (stopped)
			{
				AL.SourcePlay(this.Source);
			}
		}

		private void Fill(int buffer)
		{
			byte[] samples = this.Frame();
			AL.BufferData(buffer, ALFormat.Stereo8, samples, samples.Length, this.Rate());
			AL.SourceQueueBuffer(this.Source, buffer);
		}

		/// <summary>
		/// Runs the next frame and mixes its samples: the three AYs' and the beeper's, as unsigned
		/// 8-bit left/right pairs around the silence at 128, at half their levels; the AY buffers
		/// are cleared so a frame that runs no lines is silent.
		/// </summary>
		public byte[] Frame()
		{
			Emulator.Update();
			byte[] samples = new byte[VideoMemory.LinesPerFrame * 4];
			for (int i = 0; i < samples.Length; i++)
			{
				int sum = Emulator.beeperLevels[i >> 2];
				foreach (IBufferSink chip in Emulator.cpu.ay)
				{
					sum += chip.Bytes()[i];
					chip.Bytes()[i] = 0;
				}
				samples[i] = (byte)Math.Min(128 + sum / 2, 255);
			}
			return samples;
		}

		private int Rate()
		{
			return ((Devices.SoundMixer)Emulator.cpu.ay[0]).SampleRate;
		}

		public bool IsReleased()
		{
			return this.released;
		}

		public void Release()
		{
			AL.SourceStop(this.Source);
			AL.DeleteSource(this.Source);
			AL.DeleteBuffers(this.buffers);
			Alc.MakeContextCurrent(ContextHandle.Zero);
			Alc.DestroyContext(this.Context);
			Alc.CloseDevice(this.Device);
			this.released = true;
		}
	}
}
