/*
 * A singleton flag that, once set, says audio mixes with other apps' audio; setting it logs a
 * verbose line.
 */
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
