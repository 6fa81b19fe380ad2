/*
 * Shows a level's text, buy count, price and fill bar on a view that follows a game object.
 * Presses go to OnClicked unless the current scenario is in a mini-game. ShowActionIndicator
 * chooses between the normal and the affordable indicator by comparing the price with the
 * scenario's currency, and hides the button base while an indicator is shown. The StateButton is
 * looked up in Start, so SetInteractable has no effect before Start runs.
 */
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JalraTra.Core.Common;
using Spine;

public class LevelView : GameObjectFollower
{
    [SerializeField]
    private TextMeshProUGUI LevelText;
    [SerializeField]
    private TextMeshProUGUI BuyCountText;
    [SerializeField]
    private TextMeshProUGUI BuyPriceText;
    [SerializeField]
    private GameObject ButtonBase;

    [SerializeField]
    private OneHitSpineAnimation SpentSuds;

    [SerializeField]
    private Image FillImage;
    [SerializeField]
    private Image BorderImage;

    [SerializeField]
    private GameObject ActionIndicator;
    [SerializeField]
    private GameObject ActionIndicatorAffordable;

    /// <summary>
    /// Looked up on this object in Start. It stays null when no StateButton is present, which is
    /// why SetInteractable checks it.
    /// </summary>
    private StateButton _Button;

    public delegate void OnClickedDelegate();

    bool _ShowingBuyActionIndicator;

    public event OnClickedDelegate OnClicked;

    public override void Start()
    {
        base.Start();

        _Button = GetComponent<StateButton>();
    }

    public override void Update()
    {
        base.Update();
    }

    public void SetLevelText( string text )
    {
        LevelText.text = text;
    }

    public void SetBuyCountText( string text )
    {
        BuyCountText.text = text;
    }

    public void SetBuyPriceText( string text )
    {
        // Puts an inline sprite tag before the price, which TextMeshPro draws as the sprite named
        // Suds.
        BuyPriceText.text = $"<sprite name=\"Suds\"> {text}";
    }

    public void SetInteractable( bool interactable)
    {
        if ( _Button )
        {
            _Button.interactable = interactable;
        }
    }

    public void ShowActionIndicator(bool show, Quadruple.Quad price )
    {
        if ( show )
        {
            // The price is affordable when it is at most the current currency, so a price equal to
            // the balance counts as affordable.
            _ShowingBuyActionIndicator = price <= Singleton<PrideRixSave>.Instance.CurrentScenario.Currency;
            ActionIndicator.SetActive( !_ShowingBuyActionIndicator );
            ActionIndicatorAffordable.SetActive( _ShowingBuyActionIndicator );

        } else
        {
            ActionIndicator.SetActive( false );
            ActionIndicatorAffordable.SetActive( false );
        }

        // The button base is visible exactly when no indicator is shown. It is toggled only when
        // its current state is wrong.
        if ( ButtonBase.activeSelf == show )
        {
            ButtonBase.SetActive( !show );
        }
    }

    public void HandlePressed()
    {
        // Presses are ignored completely during a mini-game, even when listeners are attached.
        if (Singleton<PrideRixSave>.Instance.CurrentScenario.InMiniGame )
        {
            return;
        }
        if ( OnClicked != null )
        {
            OnClicked();
        }
    }

    public void PlaySpentSuds()
    {
        SpentSuds.ShowAnimation(false);
    }
    
    public void SetFill( float percent )
    {
        FillImage.fillAmount = percent;
    }

    private void ButtonStateChange(Color color, float time)
    {
        // The fill gets a brightened copy of the color. Multiplying a Color by 1.4 scales its
        // alpha as well as its RGB.
        FillImage.color = color*1.4f;
        BorderImage.color = color;
    }
}
