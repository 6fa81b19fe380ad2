/*
 * Controls the prestige object in the scene. It is a Spine skeleton kept offset from its base
 * position until prestige becomes available, with a price button that tracks it on screen and
 * animations for idle, hover, bought and abduct. Start records the base position, then either
 * hides the object or marks it revealed, and then shows either the bought state or the price.
 * Reveal is a coroutine that moves the object back to its base and shows the price. One-shot
 * animations hook BackToIdle on completion, which restores IsIdle and the looping ready animation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using JalraTra.Core.Common;
using Spine;
using Spine.Unity;

public class PrestigeObjectView : MonoBehaviour
{
    [SerializeField]
    private GameObject _PriceTarget;

    [SerializeField]
    private Button _PriceObject;

    [SerializeField]
    private TextMeshProUGUI _PriceText;

    [SerializeField]
    private SkeletonAnimation _Skeleton;

    /// <summary>
    /// How far along world forward Reset moves the object away from its base position.
    /// </summary>
    public float HideOffset = 40;

    public delegate void OnDragDelegate(BaseEventData data);
    public event OnDragDelegate OnDrag;

    public delegate void OnInteractDelegate();

    public event OnInteractDelegate OnClicked;
    public event OnInteractDelegate OnPointerEnter;
    public event OnInteractDelegate OnPointerExit;

    [SerializeField]
    private GameObject HoverHighlight;

    /// <summary>
    /// Captured in Start before any Reset, so this is the position Reveal moves the object back to.
    /// </summary>
    Vector3 _BaseLocation;

    /// <summary>
    /// Start and Reveal set this, and Reset clears it.
    /// </summary>
    bool _Revealed;

    /// <summary>
    /// False while the abduct animation plays. BackToIdle sets it back to true.
    /// </summary>
    public bool IsIdle { get; private set; }

    public void Start()
    {
        IsIdle = true;
        // This must be read before Reset runs, because Reset moves the object away from this
        // position.
        _BaseLocation = gameObject.transform.position;
        

        if ( !Singleton<PrideRixSave>.Instance.CurrentScenario.CanPrestige )
        {
            Reset();
        } else
        {
            _Revealed = true;
        }

        if ( Singleton<PrideRixSave>.Instance.CurrentScenario.BoughtPrestige )
        {
            Bought( true );
        }
        else
        {

            var name = "";
            var symbol = "";

            _PriceObject.gameObject.SetActive( Singleton<PrideRixSave>.Instance.CurrentScenario.CanPrestige );
            // The cost depends on the current prestige currency. The symbol is appended after the
            // formatted count.
            _PriceText.text = FormattingHelpers.SudCountToString( Singleton<PrideRixSave>.Instance.CurrentScenario.Data.GetPrestigeCost( Singleton<PrideRixSave>.Instance.CurrentScenario.PrestigeCurrency ), out symbol, out name)+symbol;
        }

    }

    public void Update()
    {
        if (_PriceTarget != null && _PriceObject != null)
        {
            // Every frame the price button is moved to its target's screen point and enabled only
            // when the currency covers the cost.
            var currentTargetLocation = Camera.main.WorldToScreenPoint( _PriceTarget.transform.position );
            _PriceObject.interactable = Singleton<PrideRixSave>.Instance.CurrentScenario.Data.GetPrestigeCost( Singleton<PrideRixSave>.Instance.CurrentScenario.PrestigeCurrency ) <= Singleton<PrideRixSave>.Instance.CurrentScenario.Currency;
            _PriceObject.transform.position = currentTargetLocation;
        }
    }

    public void HandleClicked()
    {
        // Clicks reach listeners only once prestige is available.
        if ( Singleton<PrideRixSave>.Instance.CurrentScenario.CanPrestige && OnClicked != null )
        {
            OnClicked();
        }
    }

    public void HandleTouchEnter( BaseEventData data)
    {
        // Hover events are passed on only after prestige has been bought.
        if ( Singleton<PrideRixSave>.Instance.CurrentScenario.BoughtPrestige && OnPointerEnter != null )
        {
            OnPointerEnter();
        }
    }

    public void HandleTouchExit( BaseEventData data )
    {
        if (Singleton<PrideRixSave>.Instance.CurrentScenario.BoughtPrestige && OnPointerExit != null )
        {
            OnPointerExit();
        }
    }

    public void HandleDrag(BaseEventData data)
    {
        if ( OnDrag != null )
        {
            OnDrag( data );
        }
    }
    
    public IEnumerator Reveal()
    {
        _Skeleton.state.SetAnimation( 0, "Idle_Intro", true );
        var tween = transform.DOMove( _BaseLocation, 1 );
        // Waits for the one-second move to finish before switching to the plain idle loop and
        // showing the price.
        yield return tween.WaitForCompletion();
        _Skeleton.state.SetAnimation( 0, "Idle", true );
        _Revealed = true;
        _PriceObject.gameObject.SetActive( true );


        var name = "";
        var symbol = "";
        
        _PriceText.text = FormattingHelpers.SudCountToString( Singleton<PrideRixSave>.Instance.CurrentScenario.Data.GetPrestigeCost( Singleton<PrideRixSave>.Instance.CurrentScenario.PrestigeCurrency ) , out symbol, out name)+symbol;
    }


    public void Bought( bool instant )
    {
        _PriceObject.gameObject.SetActive( false );

        if ( instant )
        {
            PlayReadyAnimation();
        } else
        {
            Singleton<SFXController>.Instance.PlayOneShot( "Common", "TractorBeamOn" );
            _Skeleton.state.SetAnimation( 0, "Idle_Transition_Onehit", false );
            // Removing before adding keeps a single BackToIdle subscription when Bought or
            // PlayAbduct is called more than once.
            _Skeleton.state.Complete -= BackToIdle;
            _Skeleton.state.Complete += BackToIdle;
        }
    }

    public void Reset()
    {
        _PriceObject.gameObject.SetActive( false );
        ShowHoverHighlight( false );
        // This replaces the ready animation that ShowHoverHighlight(false) set just before it.
        _Skeleton.state.SetAnimation( 0, "Idle", true );
        _Revealed = false;
        // Moves the object away from its base along world forward by HideOffset. Reveal moves it
        // back.
        gameObject.transform.position = _BaseLocation + ( Vector3.forward * HideOffset );

    }

    public void ShowHoverHighlight( bool show )
    {
        if ( show )
        {
            _Skeleton.state.SetAnimation( 0, "Onehit_Idle_Active", true );
        } else
        {
            // Turning the highlight off goes back to the looping ready animation, not to plain
            // idle.
            PlayReadyAnimation();
        }
    }

    public void PlayAbduct()
    {
        IsIdle = false;
        _Skeleton.state.SetAnimation( 0, "Onehit_Abduct", false );
        _Skeleton.state.Complete -= BackToIdle;
        _Skeleton.state.Complete += BackToIdle;
    }

    private void PlayReadyAnimation()
    {
        _Skeleton.state.SetAnimation( 0, "Onehit_Idle", true );
    }

    private void BackToIdle(TrackEntry trackEntry)
    {
        IsIdle = true;
        // Unsubscribing keeps later animation completions from running this handler again.
        _Skeleton.state.Complete -= BackToIdle;
        PlayReadyAnimation();
    }




}
