/*
 * Animates a displayed currency amount toward a target over the scenario's configured interval and
 * writes the amount as text every frame. When the amount rises, SetCurrencyAmount starts a new
 * interpolation from the value currently on screen. When it drops, or when SetCurrencyFixed is
 * called, the display jumps straight to the new amount because the interval is marked as already
 * elapsed.
 */
using TMPro;
using UnityEngine;
using JalraTra.Core.Common;

public class MoneyView : MonoBehaviour
{
    public bool Truncate;

    [SerializeField]
    private TextMeshProUGUI _MoneyText;
    [SerializeField]
    private TextMeshProUGUI _NameText;

    /// <summary>
    /// Time since the current increase began. Once it reaches the interval, Update stops
    /// interpolating and holds the target.
    /// </summary>
    private double _ElapsedTime;

    private Quadruple.Quad _PreviousAmount = 0d;
    private Quadruple.Quad _NextAmount = 0d;
    private Quadruple.Quad _DisplayedAmount = 0d;

    private void Update()
    {

        if ( _ElapsedTime < Singleton<PrideRixSave>.Instance.CurrentScenario.Data.DisplayedCurrencyIncreaseInterval )
        {
            _ElapsedTime += Time.deltaTime;

            // Linear interpolation. For example, going from 100 to 200 with half the interval
            // elapsed gives a display of 150.
            _DisplayedAmount = _PreviousAmount + ( ( _NextAmount - _PreviousAmount ) * ( _ElapsedTime / Singleton<PrideRixSave>.Instance.CurrentScenario.Data.DisplayedCurrencyIncreaseInterval ) );
        }
        else
        {
            SetCurrencyFixed( _NextAmount );
            _DisplayedAmount = _NextAmount;
        }

        string symbol;
        string name = "";
        // With Truncate set, the whole-number amount is shown as plain digits. Otherwise the
        // formatter also returns a name, which goes into the optional name text.
        _MoneyText.text = Truncate ? ((double)Quadruple.Quad.Truncate( _DisplayedAmount )).ToString( "0" ) : FormattingHelpers.SudCountToString( _DisplayedAmount, out symbol, out name );
        if ( _NameText != null )
        {
            _NameText.text = name;
        }

    }

    public void SetCurrencyFixed(Quadruple.Quad amount)
    {
        _ElapsedTime = Singleton<PrideRixSave>.Instance.CurrentScenario.Data.DisplayedCurrencyIncreaseInterval;
        _PreviousAmount = amount;
        _NextAmount = amount;
    }

    public void SetCurrencyAmount( Quadruple.Quad amount)
    {
        // An equal amount changes nothing, so an animation already running is not restarted.
        if ( amount > _NextAmount )
        {
            _ElapsedTime = 0;
            _PreviousAmount = _DisplayedAmount;
            _NextAmount = amount;
        } else if ( amount < _NextAmount )
        {
            SetCurrencyFixed( amount );
        }
    }
}
