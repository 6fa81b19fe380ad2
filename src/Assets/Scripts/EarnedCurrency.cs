/*
 * Shows a "+amount" label that rises, may then fly to moveTarget, and finally credits the amount
 * and destroys itself. Each phase lasts TravelTime. The payout happens only once the coroutine
 * ends, and goes to MingameCounter when one is set, else to the current scenario.
 */
using System.Collections;
using JalraTra.Core.Common;
using Quadruple;
using TMPro;
using UnityEngine;

public class EarnedCurrency : MonoBehaviour
{
	public Vector2 Offset = Vector2.zero;
	public GameObject Target;
	public float UpMovement = 120f;
	public float TravelTime = 0.75f;
	public MiniGameCurrencyCounter MingameCounter;

	[SerializeField]
	private TextMeshProUGUI _AmountText = null;

	public void ShowSudsAndKill(Quad amount, bool giveCurrency, Transform moveTarget = null)
	{
		if (_AmountText != null)
		{
			string symbol;
			string name;
			_AmountText.text = "+" + FormattingHelpers.SudCountToString(amount, out symbol, out name) + symbol;
		}

		StartCoroutine(ShowSudsAndKillInternal(amount, giveCurrency, moveTarget));
	}

	private IEnumerator ShowSudsAndKillInternal(Quad amount, bool giveCurrency, Transform moveTarget)
	{
		Vector3 start = transform.position;
		float time = 0f;
		while (time < TravelTime)
		{
			time += Time.deltaTime;
			float progress = Mathf.Clamp01(time / TravelTime);
			Vector3 anchor = start;
			if (Target != null)
			{
				// With a Target, the base is recomputed each frame from its screen point plus
				// Offset, so the label follows it; without one, the label rises from where it
				// started.
				anchor = Camera.main.WorldToScreenPoint(Target.transform.position) + new Vector3(Offset.x, Offset.y, 0f);
			}

			// Ease-out rise: at half time (progress 0.5) the height is 120 × 0.75 = 90 with the
			// default UpMovement of 120.
			transform.position = anchor + Vector3.up * (UpMovement * (1f - (1f - progress) * (1f - progress)));
			yield return null;
		}

		if (moveTarget != null)
		{
			Vector3 from = transform.position;
			time = 0f;
			while (time < TravelTime)
			{
				time += Time.deltaTime;
				float progress = Mathf.Clamp01(time / TravelTime);
				transform.position = from + (moveTarget.position - from) * (progress * progress);
				yield return null;
			}
		}

		if (giveCurrency)
		{
			if (MingameCounter != null)
			{
				MingameCounter.AddCurrency(amount);
			}
			else
			{
				Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeCurrency(amount);
			}
		}

		Destroy(gameObject);
	}
}
