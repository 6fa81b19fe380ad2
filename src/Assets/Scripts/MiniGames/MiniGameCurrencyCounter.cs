/*
 * Collects a minigame's winnings in TotalAmount and lets the shown figure count up to it in
 * Update. CloseCounterAndGrantReward pays a positive total into the current scenario, zeroes
 * everything and hides the counter.
 */
using JalraTra.Core.Common;
using Quadruple;
using TMPro;
using UnityEngine;

public class MiniGameCurrencyCounter : MonoBehaviour
{
	public float MaxTimeToCountUp = 1.0f;

	[SerializeField]
	private TextMeshProUGUI _AmountText = null;

	private Quad _CountFrom = 0d;
	private Quad _DisplayedAmount = 0d;
	private float _CountTime;

	public Quad TotalAmount { get; private set; }

	private void Update()
	{
		if (_DisplayedAmount < TotalAmount)
		{
			_CountTime += Time.deltaTime;
			// Each count restarts from the shown amount: counting from 100 to 300 with
			// MaxTimeToCountUp 1, the text shows 150 after 0.25 s. A non-positive time jumps
			// straight to the total.
			float progress = MaxTimeToCountUp > 0f ? Mathf.Clamp01(_CountTime / MaxTimeToCountUp) : 1f;
			_DisplayedAmount = _CountFrom + (TotalAmount - _CountFrom) * (double)progress;
			RefreshText();
		}
	}

	public void ShowCounter()
	{
		gameObject.SetActive(true);
		RefreshText();
	}

	public void AddCurrency(Quad amount)
	{
		TotalAmount += amount;
		_CountFrom = _DisplayedAmount;
		_CountTime = 0f;
	}

	public void CloseCounterAndGrantReward()
	{
		if (TotalAmount > 0d)
		{
			Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeCurrency(TotalAmount);
		}

		TotalAmount = 0d;
		_CountFrom = 0d;
		_DisplayedAmount = 0d;
		RefreshText();
		gameObject.SetActive(false);
	}

	private void RefreshText()
	{
		if (_AmountText != null)
		{
			string symbol;
			string name;
			_AmountText.text = FormattingHelpers.SudCountToString(_DisplayedAmount, out symbol, out name) + symbol;
		}
	}
}
