using System;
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
			bool result = Alc.MakeContextCurrent(this.Context);

			if (!result)
			{
				return false;
			}

			// These queries need a current context, so they come only after MakeContextCurrent
			// succeeds.
			this.Version = AL.Get(ALGetString.Version);
			this.Vendor = AL.Get(ALGetString.Vendor);
			this.Renderer = AL.Get(ALGetString.Renderer);
			return true;
		}
	
		public int Source;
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

		public void UnqueueBuffers()
		{
		}

		public bool IsReleased()
		{
			return this.released;
		}

		public void Release()
		{
			this.released = true;
		}
	}
}
