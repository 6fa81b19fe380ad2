// Stand-in for Unity (UnityEngine): headless object model for PrideRix. Not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }
	}
}
