using System;

namespace App.Config {

	/// <summary>
	/// Describes one sound channel; Values holds seven entries, each -1 by default.
	/// </summary>
	public class ChannelState {
		public string Name;
		public string Description;

		public int Index;
		public int Offset;

		public int Start;
		public int Length;
		public int Step;
		public int Limit;

		public VoiceParams Params;

		public int[] Values;

		public ChannelState() {
			Values = new int[] { -1, -1, -1, -1, -1, -1, -1 };
		}

		/// <summary>
		/// Values gets its own array, but Params is shared with the source object rather than
		/// cloned.
		/// </summary>
		public ChannelState(ChannelState from) {
			this.Values = new int[from.Values.Length];
			for(int i = 0; i < from.Values.Length; i++) {
				this.Values[i] = from.Values[i];
			}

			this.Name = from.Name;
			this.Description = from.Description;

			this.Index = from.Index;
			this.Offset = from.Offset;

			this.Start = from.Start;
			this.Length = from.Length;
			this.Step = from.Step;
			this.Limit = from.Limit;

			this.Params = from.Params;
		}
	}
}
