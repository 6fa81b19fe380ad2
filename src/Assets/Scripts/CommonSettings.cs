/*
 * A ScriptableObject asset, creatable from the editor's Create menu, holding one Version string.
 */
using UnityEngine;

[CreateAssetMenu]
public class CommonSettings : ScriptableObject
{
	public string Version;
}
