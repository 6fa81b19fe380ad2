// JalraTra core: the standalone input module taking one touch at a time: it turns Unity's multi-touch off (the game turns it on for tap time only).
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalraTra.Core.Common
{
	public class NoMultiTouchInputModule : StandaloneInputModule
	{
		private void Start()
		{
			Input.multiTouchEnabled = false;
		}
	}
}
