/*
 * Shows a tub skeleton that switches between looping idle and ready animations, and hides the tub,
 * with a puff effect when one is assigned. When the tub is deactivated and a puff skeleton exists,
 * the tub is made transparent at once and the puff plays once with a sound. The game object is
 * disabled only when the puff finishes.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using JalraTra.Core.Common;

public class HostTubView : MonoBehaviour
{

    [SerializeField]
    public SkeletonAnimation Skeleton;
    [SerializeField]
    private SkeletonAnimation _PuffSkeleton;

    [SerializeField]
    string IdleAnimationName;
    [SerializeField]
    string ReadyAnimationName;

    bool _isReady;


    public void SetActive( bool active )
    {
        // Setting the skeleton's alpha makes the tub vanish right away while the puff is still
        // playing.
        Skeleton.Skeleton.A = active ? 1 : 0;
        
        if ( _PuffSkeleton != null && !active )
        {
            _PuffSkeleton.gameObject.SetActive( true );

            // Creates the puff's animation state if it doesn't exist yet, so that the SetAnimation
            // call below has a state to use.
            if (_PuffSkeleton.state == null)
            {
                _PuffSkeleton.Initialize( false );
            }

            _PuffSkeleton.state.SetAnimation( 0, "puff_fx", false );

            Singleton<SFXController>.Instance.PlaySFX( SFXController.SFXNames.DragPoof );

            _PuffSkeleton.state.Complete += HandlePuffComplete;
        } else
        {
            gameObject.SetActive( active );
        }
    }

    public void SetReady( bool ready )
    {
        // The animation restarts only when the state changes, so a repeated call does not reset
        // the running loop.
        if ( _isReady != ready )
        {
            _isReady = ready;
            Skeleton.state.SetAnimation( 0, _isReady ? ReadyAnimationName : IdleAnimationName, true );
        }
    }

    private void HandlePuffComplete( TrackEntry track )
    {
        // Unsubscribing first means the handler runs once for each puff instead of building up
        // across later hides.
        _PuffSkeleton.state.Complete -= HandlePuffComplete;
        _PuffSkeleton.gameObject.SetActive( false );
        gameObject.SetActive( false );
    }
}
