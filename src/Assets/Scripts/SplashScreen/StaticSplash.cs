/*
 * A singleton whose Unload destroys its whole GameObject.
 */
using UnityEngine;

using JalraTra.Core.Common;

public class StaticSplash : Singleton<StaticSplash>
{
	#region behaviors
	public void Unload()
	{
		Destroy(gameObject);
	}
	#endregion
}
