// The game's common settings asset (Resources "PRCommonSettings"): the version the settings popup shows.
using UnityEngine;

[CreateAssetMenu]
public class CommonSettings : ScriptableObject
{
	public string Version;
}
