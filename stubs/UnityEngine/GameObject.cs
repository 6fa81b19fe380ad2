// Stand-in for Unity (UnityEngine): headless GameObject for PrideRix. Not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
	}
}
