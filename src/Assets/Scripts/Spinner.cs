/*
 * Shows the spinner container while a non-negative request count is above zero.
 */
using UnityEngine;

using JalraTra.Core.Common;

public class Spinner : Singleton<Spinner>
{
	///////////////////////////////////////
	// Variables
	///////////////////////////////////////
	public int Counter { get; private set; }

	public GameObject SpinnerContainer;

	public void SetActive(int counter)
	{
		Counter = Mathf.Clamp(counter, 0, int.MaxValue);
		SpinnerContainer.SetActive(Counter > 0);
	}

	public void SetActive(bool active)
	{
		// True adds one and false removes one, floored at zero: true, true, false leaves it shown.
		Counter = Mathf.Clamp((Counter += (!active ? -1 : 1)), 0, int.MaxValue);
		SpinnerContainer.SetActive(Counter > 0);
	}
}
