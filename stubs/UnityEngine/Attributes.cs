// Stand-in for Unity (UnityEngine): the inspector and serialization attributes, with no effect here. Not the engine.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
