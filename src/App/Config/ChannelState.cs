using System;

namespace App.Config {

	/// <summary>
	/// One disassembled instruction, as VoiceParams.Disassemble gives it; Bytes holds seven
	/// entries, each -1 by default.
	/// </summary>
	public class ChannelState {
		public string Name;
		public string Description;

		public int ByteCount;
		public int TStates;

		public int OtherTStates;
		public int Length;
		public int Address;
		public int Limit;

		public VoiceParams MemoryAccess;

		public int[] Bytes;

		public ChannelState() {
			Bytes = new int[] { -1, -1, -1, -1, -1, -1, -1 };
		}

		/// <summary>
		/// Bytes gets its own array, but MemoryAccess is shared with the source object rather than
		/// cloned.
		/// </summary>
		public ChannelState(ChannelState from) {
			this.Bytes = new int[from.Bytes.Length];
			for(int i = 0; i < from.Bytes.Length; i++) {
				this.Bytes[i] = from.Bytes[i];
			}

			this.Name = from.Name;
			this.Description = from.Description;

			this.ByteCount = from.ByteCount;
			this.TStates = from.TStates;

			this.OtherTStates = from.OtherTStates;
			this.Length = from.Length;
			this.Address = from.Address;
			this.Limit = from.Limit;

			this.MemoryAccess = from.MemoryAccess;
		}
	}
}
