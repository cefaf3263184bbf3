/*
 * Emulates four chained down-counter channels, each written and read through its own port. A
 * control byte with Active sets a channel's flags, and if it also has Reload the channel's next
 * byte becomes its period. Tick counts cycles down on each triggered channel. On reaching zero a
 * channel reloads, sets its pending bit, may raise a host interrupt and wakes the next channel if
 * that one is in Sweep mode.
 */
using System;

namespace App.Config
{
	public class ChannelBank
	{
		private global::App.Core.Z80 host;
		public const int ChannelCount = 4;
		public const int ReferenceValue = 6203;
		/// <summary>
		/// One bit per channel, set by a control write that carries Halt; SetEnabledMask resets
		/// every channel whose bit it finds clear.
		/// </summary>
		public int EnabledMask;
		/// <summary>
		/// Bit n is set each time channel n reaches zero in Tick and stays set until ClearPending
		/// removes it.
		/// </summary>
		public int PendingMask;
		public int Cycles;
		public ChannelBank.ChannelFlags[] Flags;
		public int[] Periods;
		public int[] Counters;
		public int[] Elapsed;
		public ChannelBank.ChannelState[] States;
		/// <summary>
		/// Tick decrements only the channels marked here; AnyTriggered caches whether any channel
		/// is marked.
		/// </summary>
		public bool[] Triggered;
		public bool AnyTriggered;

		public int GetEnabledMask()
		{
			return this.EnabledMask;
		}

		public void SetEnabledMask(int value)
		{
			this.EnabledMask = value;

			for (int channel = 0; channel < ChannelCount; channel++)
			{
				if ((value & (1 << channel)) == 0)
				{
					this.Periods[channel] = 0;
					this.Counters[channel] = 0;
					this.Triggered[channel] = false;
					this.States[channel] = ChannelBank.ChannelState.Ready;
					this.UpdateAnyTriggered();
				}
			}
		}

		public int GetPendingMask()
		{
			return this.PendingMask;
		}

		public void ClearPending(int value)
		{
			// Clears the pending bits that are set in the low byte of value: 0x05 clears channels
			// 0 and 2 and keeps the rest.
			this.PendingMask &= value ^ 0xFF;
		}

		public ChannelBank(global::App.Core.Z80 host)
		{
			this.host = host;
			this.Reset();
		}

		public void Reset()
		{
			this.Flags = new ChannelBank.ChannelFlags[ChannelCount];
			this.Periods = new int[ChannelCount];
			this.Counters = new int[ChannelCount];
			this.Elapsed = new int[ChannelCount];
			this.States = new ChannelBank.ChannelState[ChannelCount];
			this.Triggered = new bool[ChannelCount];

			for (int channel = 0; channel < ChannelCount; channel++)
			{
				this.States[channel] = ChannelBank.ChannelState.Ready;
				this.Flags[channel] = 0;
				this.Triggered[channel] = false;
				this.Elapsed[channel] = 0;
			}

			// Must run after the arrays are allocated, since it indexes them; with 0 it also
			// zeroes every period and counter.
			this.SetEnabledMask(0);
			this.PendingMask = 0;
			this.Cycles = 0;
			this.AnyTriggered = false;
		}

		private void UpdateAnyTriggered()
		{
			this.AnyTriggered = false;

			for (int channel = 0; channel < ChannelCount; channel++)
			{
				if (this.Triggered[channel])
				{
					this.AnyTriggered = true;
					return;
				}
			}
		}

		public void WriteControl(int channel, int data)
		{
			ChannelBank.ChannelFlags control = (ChannelBank.ChannelFlags)data;

			// A control byte without Active is ignored. With Reload the channel waits for its
			// period byte, while Trigger alone changes no state.
			if (this.States[channel] == ChannelBank.ChannelState.Ready || this.States[channel] == ChannelBank.ChannelState.Idle)
			{
				if ((control & ChannelBank.ChannelFlags.Active) != 0)
				{
					this.Flags[channel] = control;

					if ((control & (ChannelBank.ChannelFlags.Reload | ChannelBank.ChannelFlags.Trigger)) != 0)
					{
						if ((control & (ChannelBank.ChannelFlags.Reload)) != 0)
						{
							this.States[channel] = ChannelBank.ChannelState.Counting;
						}
					}

					// The channel's enable bit is replaced by the Halt bit of this control byte.
					int bit = 1 << channel;
					this.EnabledMask &= ~bit;

					if ((control & ChannelBank.ChannelFlags.Halt) != 0)
					{
						this.EnabledMask |= bit;
					}
				}
			}
			else if (this.States[channel] == ChannelBank.ChannelState.Counting)
			{
				// Here the byte is the period: 10 gives 160 cycles, or 2560 with Wide, and Sweep
				// overrides both with a scale of 1 so it counts events.
				int scale = 16;

				if ((this.Flags[channel] & ChannelBank.ChannelFlags.Wide) != 0)
				{
					scale = 256;
				}

				if ((this.Flags[channel] & ChannelBank.ChannelFlags.Sweep) != 0)
				{
					scale = 1;
					this.Triggered[channel] = false;
					this.UpdateAnyTriggered();
				}
				else
				{
					this.Triggered[channel] = true;
					this.AnyTriggered = true;
				}

				this.Periods[channel] = data * scale;

				// A non-Sweep channel keeps its old counter. After Reset that counter is 0, so the
				// first Tick cycle takes it to -1, fires and loads the period.
				if (!this.Triggered[channel])
				{
					this.Counters[channel] = this.Periods[channel];
				}

				this.Elapsed[channel] = 0;
				this.States[channel] = ChannelBank.ChannelState.Ready;
			}
		}

		public void Tick(int cycles)
		{
			if (this.AnyTriggered)
			{
				while (cycles-- > 0)
				{
					// Channels run in ascending order, so a channel that fires wakes the next
					// Sweep channel in time for it to decrement in the same cycle.
					for (int channel = 0; channel < ChannelCount; channel++)
					{
						if (this.Triggered[channel])
						{
							int remaining = --this.Counters[channel];

							if (remaining <= 0)
							{
								this.Counters[channel] = this.Periods[channel];
								int next = channel + 1;

								if (next < ChannelCount)
								{
									if ((this.Flags[next] & ChannelBank.ChannelFlags.Sweep) != 0)
									{
										this.Triggered[next] = true;
									}
								}

								if ((this.Flags[channel] & ChannelBank.ChannelFlags.Sweep) != 0)
								{
									this.Triggered[channel] = true;
								}

								this.PendingMask |= 1 << channel;

								if ((this.Flags[channel] & ChannelBank.ChannelFlags.Halt) != 0)
								{
									// Interrupt sources for the four channels are Ctc0 to Ctc3 (3 to
									// 6) in the host's numbering.
									this.host.RaiseInterrupt(global::App.Core.Z80.InterruptSource.Ctc0 + channel);
								}
							}
							else
							{
								// A Sweep channel decrements once each time the channel below
								// wakes it, then sleeps again. Once nothing is left triggered, the
								// remaining cycles are dropped.
								if ((this.Flags[channel] & ChannelBank.ChannelFlags.Sweep) != 0)
								{
									this.Triggered[channel] = false;
									this.UpdateAnyTriggered();

									if (!this.AnyTriggered)
									{
										return;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The CTC ports 0x183B to 0x1E3B, one per channel.
		/// </summary>
		public bool WritePort(int port, int value)
		{
			// Port 0x1A3B gives 0x1A - 0x18 = channel 2; any low byte other than 0x3B is not
			// handled here.
			int channel = (port >> 8) - 0x18;
			if ((port & 0xFF) != 0x3B || channel < 0 || channel >= ChannelCount)
			{
				return false;
			}
			this.WriteControl(channel, value);
			return true;
		}

		/// <summary>
		/// A channel's port reads its down-counter.
		/// </summary>
		public bool ReadPort(int port, ref int value)
		{
			int channel = (port >> 8) - 0x18;
			if ((port & 0xFF) != 0x3B || channel < 0 || channel >= ChannelCount)
			{
				return false;
			}
			int scale = (this.Flags[channel] & ChannelBank.ChannelFlags.Sweep) != 0 ? 1 : (this.Flags[channel] & ChannelBank.ChannelFlags.Wide) != 0 ? 256 : 16;
			// Rounds the counter up in the channel's scale: 2561 cycles with Wide reads (2561 +
			// 255) / 256 = 11.
			value = (this.Counters[channel] + scale - 1) / scale & 0xFF;
			return true;
		}

		[Flags]
		public enum ChannelFlags
		{
			Halt = 128,
			Repeat = 64,
			Wide = 32,
			ConstantVolume = 16,
			Sweep = 8,
			Reload = 4,
			Trigger = 2,
			Active = 1
		}

		public enum ChannelState
		{
			Idle,
			Ready,
			Counting
		}
	}
}
