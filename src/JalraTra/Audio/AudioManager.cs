// JalraTra audio: the app's audio session; the game mixes its sound with other apps' audio (on this host the setting is only kept).
using JalraTra.Core.Common;

namespace JalraTra.Audio
{
	public class AudioManager : Singleton<AudioManager>
	{
		public bool MuteOverrideWithMixing { get; private set; }

		public void SetMuteOverrideWithMixing()
		{
			MuteOverrideWithMixing = true;
			Logging.Log(Logging.Level.Verbose, this, "Audio mixes with other apps' audio.");
		}
	}
}
