/*
 * Creates the sound mixer that serves as an audio buffer sink.
 */
namespace App.Config {
	public class SoundFactory {
		public static IBufferSink Create() {
			return new global::Devices.SoundMixer();
		}

		public SoundFactory() {
		}
	}
}
