// Stand-in for Unity (UnityEngine): headless Transform hierarchy for PrideRix. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
	}

	public sealed class RectTransform : Transform
	{
	}
}
