/*
 * An empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;
using JalraTra.Core.Common;

public class GachaScreenPopup : MonoBehaviour
{
}
