/*
 * A standalone input module that turns off Unity's multi-touch on Start, so only one touch is
 * reported.
 */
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
