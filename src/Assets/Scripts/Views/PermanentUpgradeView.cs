/*
 * Shows one permanent upgrade with its title, description, cost and icon, and lets the player buy
 * it with prestige currency. SetData must run first, because RefreshView, HandleClicked and
 * IsOwned all read the stored upgrade data. RefreshView shows a checkmark when the upgrade is
 * owned; otherwise it shows the cost and enables the button only if the player can afford it. A
 * click outside preview mode deducts the cost and records the purchase in the current scenario,
 * then raises OnClicked whether or not the purchase went through.
 */
using JalraTra.Core.Common;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PermanentUpgradeView : MonoBehaviour
{
    [SerializeField]
    private Transform _IconContainer;
    [SerializeField]
    private TextMeshProUGUI _Title;
    [SerializeField]
    private TextMeshProUGUI _Description;
    [SerializeField]
    private TextMeshProUGUI _CostText;
    [SerializeField]
    private GameObject _Cost;
    [SerializeField]
    private GameObject _Checkmark;
    [SerializeField]
    private Button _Button;

    private PermanentUpgradeData _UpgradeInfo;
    /// <summary>
    /// False in preview mode, where clicks do nothing.
    /// </summary>
    private bool _CanBuy;

    public delegate void OnClickedDelegate( PermanentUpgradeView upgrade );
    public event OnClickedDelegate OnClicked;

    public void SetData(PermanentUpgradeData upgrade, bool preview)
    {
        
        _UpgradeInfo = upgrade;

        string name;
        string symbol;

        // The cost is formatted as a sud count, and the returned symbol is appended after the
        // number.
        var costText = FormattingHelpers.SudCountToString( (Quadruple.Quad)_UpgradeInfo.Cost, out symbol, out name );

        _CostText.text = $"<sprite name=\"Golden\">{costText} {symbol}";

        _Title.text = Singleton<StringLocalization>.Instance.GetString( _UpgradeInfo.Title );
        _Description.text = Singleton<StringLocalization>.Instance.GetString( _UpgradeInfo.Description );
        _CanBuy = !preview;

        // The icon is created as a child of the container and placed at its local origin. Each
        // SetData call adds a new instance under the container.
        if ( upgrade.ThumbnailPrefab != null )
        {
            var newUpgrade = Instantiate( upgrade.ThumbnailPrefab, Vector3.zero,
                Quaternion.identity, _IconContainer );
            newUpgrade.transform.localPosition = Vector3.zero;
            var upgradeIcon = newUpgrade.GetComponent<UpgradeIcon>();
            if ( upgradeIcon != null )
            {
                upgradeIcon.SetBackground( upgrade.PowerLevel );
            }
        }
    }
    public void RefreshView()
    {
        if ( IsOwned() )
        {
            _Checkmark.gameObject.SetActive( true );
            _Cost.SetActive( false );
            // An owned upgrade keeps its button enabled, but HandleClicked returns early for it.
            _Button.interactable = true;
        } else
        {
            _Checkmark.gameObject.SetActive( false );
            _Cost.SetActive( true );
            _Button.interactable = _UpgradeInfo.Cost <= Singleton<PrideRixSave>.Instance.CurrentScenario.PrestigeCurrency;
        }
    }

    public void HandleClicked()
    {
        if ( _CanBuy )
        {
            if ( IsOwned() )
            {
                // An upgrade that is already owned neither charges again nor raises OnClicked.
                return;
            }

            if ( Singleton<PrideRixSave>.Instance.CurrentScenario.PrestigeCurrency >= _UpgradeInfo.Cost )
            {
                // The cost is negated and cast to long so that it is subtracted from the prestige
                // balance.
                Singleton<PrideRixSave>.Instance.CurrentScenario.ChangePrestigeCurrency( (long)( -_UpgradeInfo.Cost ) );

                Singleton<PrideRixSave>.Instance.CurrentScenario.PurchasedPermanentUpgrade( _UpgradeInfo.ID );
            }

            if ( OnClicked != null )
            {
                OnClicked( this );
            }
        }
    }

    public bool IsOwned()
    {
        return Singleton<PrideRixSave>.Instance.CurrentScenario.HasPermanentUpgrade( _UpgradeInfo.ID );
    }
}
