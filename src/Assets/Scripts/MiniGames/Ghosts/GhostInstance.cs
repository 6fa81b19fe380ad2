/*
 * A tappable ghost that wanders inside its parent RectTransform and loses one hit point per click.
 * SetData picks a tier by strength, which sets scale, health and the first waypoint. Update then
 * moves the ghost toward the waypoint at the tier's speed and picks a new one on arrival.
 * OnPointerUp records the release position so HandleClicked can spawn a hit effect there. At zero
 * health the ghost stops moving and plays a defeat animation; when that ends it raises OnDestroyed
 * and destroys itself.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class GhostInstance : MonoBehaviour
{
    public delegate void OnGhostDelegate(GhostInstance ghost);

    /// <summary>
    /// Indexed by Strength, so every tier lookup depends on Strength being a valid index, which
    /// SetData ensures by clamping.
    /// </summary>
    [SerializeField] private GhostTiers[] _Tiers;

    [SerializeField] private Spine.Unity.SkeletonGraphic _Spine;

    [SerializeField] private GameObject _HitPrefab;

    private int _CurrentHealth = 1;

    private int _MaxHealth = 1;

    private RectTransform _ParentArea;

    private Vector2 _PointerUpPosition = Vector3.zero;

    private Vector3 _NextPosition = Vector3.zero;

    public int Strength { get; private set; }

    public int ChildSpawns{ get{ return _Tiers[Strength].ChildSpawns; } }

    public Vector3 AnchorPosition{ get{ return this.transform.localPosition; } }

    /// <summary>
    /// Seconds since the last react sound; PlayReact needs more than 1, so starting at 1 lets the
    /// first react play after any frame has passed.
    /// </summary>
    private float _TimeSinceReact = 1;

    public event OnGhostDelegate OnDestroyed;

    #region MonoBehaviours

    /// <summary>
    /// Start is called on the frame when a script is enabled just before
    /// any of the Update methods is called the first time.
    /// </summary>
    private void Start()
    {
    }

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    private void Update()
    {
        _TimeSinceReact += Time.deltaTime;
        // Movement stops once health reaches zero, which leaves the ghost in place for its defeat
        // animation.
        if(_CurrentHealth > 0)
        {
            Vector3 dist = _NextPosition - this.transform.localPosition;
            // Snaps to the waypoint when it is within one frame's step, to avoid overshooting. At
            // Speed 100 and 0.02 s per frame the step is 2, so a remaining distance of 1.5 snaps
            // and a new waypoint is chosen.
            if(dist.magnitude < _Tiers[Strength].Speed * Time.deltaTime)
            {
                this.transform.localPosition = _NextPosition;
                GetNextPosition();
            }
            else
            {
                dist.Normalize();
                dist *= _Tiers[Strength].Speed * Time.deltaTime;
                this.transform.localPosition = dist + this.transform.localPosition;
            }
        }
    }

    public void SetData(Vector3 anchorPos, int strength)
    {
        this.transform.localPosition = anchorPos;
        // Clamped to a valid tier index: with 3 tiers, a strength of 5 becomes 2 and -1 becomes 0.
        Strength = Mathf.Clamp(strength, 0, _Tiers.Length-1);
        this.transform.localScale = Vector3.one * _Tiers[Strength].Scale; 
        _MaxHealth = _Tiers[Strength].HP;
        _CurrentHealth = _MaxHealth;

        // The parent's rect bounds every waypoint, so SetData must run before Update reaches a
        // waypoint.
        _ParentArea = this.transform.parent.GetComponent<RectTransform>();
        GetNextPosition();
    }

    public void HandleClicked()
    {
        if(_CurrentHealth > 0)
        {
            _CurrentHealth--;
            GameObject obj = Instantiate(_HitPrefab, this.transform.parent);
            // Uses the position recorded by OnPointerUp, which the event system delivers before
            // the click.
            obj.transform.position = _PointerUpPosition;
            OneHitSpineAnimation animScript = obj.GetComponent<OneHitSpineAnimation>();
            if(animScript != null)
            {
                animScript.ShowAnimation(true);
            }
            if(_CurrentHealth <= 0)
            {
                JalraTra.Core.Common.Singleton<SFXController>.Instance.PlayOneShot("Ghosts", "GhostDefeated");
                // Random.Range with ints excludes the maximum, so one of tap sounds 1 to 4 is
                // picked.
                JalraTra.Core.Common.Singleton<SFXController>.Instance.PlayOneShot("Ghosts", string.Format("GhostTap{0}", UnityEngine.Random.Range(1, 5)));
                PlayReact();
                _Spine.AnimationState.SetAnimation(0, "Phantub_defeated", false);
                _Spine.Update(0);
                // Removing before adding keeps a single subscription if this path runs more than
                // once.
                _Spine.AnimationState.Complete -= DeathAnimationCompleted;
                _Spine.AnimationState.Complete += DeathAnimationCompleted;
            }
            else
            {
                JalraTra.Core.Common.Singleton<SFXController>.Instance.PlayOneShot("Ghosts", string.Format("GhostTap{0}", UnityEngine.Random.Range(1, 5)));
                PlayReact();   
                _Spine.AnimationState.SetAnimation(0, "Phantub_hit", false);
                _Spine.Update(0);
                _Spine.AnimationState.Complete -= HitAnimationCompleted;
                _Spine.AnimationState.Complete += HitAnimationCompleted;
            }
        }
    }

    public void OnPointerUp(BaseEventData eventData)
    {
        PointerEventData pointerData = eventData as PointerEventData;
        _PointerUpPosition = pointerData.position;
    }

    #endregion

    #region PrivateMethods

    private void HitAnimationCompleted(Spine.TrackEntry trackEntry)
    {
        _Spine.AnimationState.Complete -= HitAnimationCompleted;
        _Spine.AnimationState.SetAnimation(0, "Phantub_idle", true);
        _Spine.Update(0);   
    }

    private void DeathAnimationCompleted(Spine.TrackEntry trackEntry)
    {
        _Spine.AnimationState.Complete -= DeathAnimationCompleted;
        // Listeners are notified before the object is destroyed.
        if(OnDestroyed != null)
        {
            OnDestroyed(this);
        }
        GameObject.Destroy(this.gameObject);
    }

    private void GetNextPosition()
    {
        // Waypoints stay within 80% of the parent's half-size on each axis and lie on the opposite
        // side of the centre from the ghost. In a 1000-wide area, a ghost at x = 200 gets a new x
        // between -400 and 0 and its skeleton is flipped.
        Vector2 nextPosition = new Vector3(0, Random.Range(-_ParentArea.rect.height/2f, _ParentArea.rect.height/2f)*0.8f);
        if(this.transform.localPosition.x > 0)
        {
            if(_Spine != null && _Spine.Skeleton != null)
            {
                _Spine.Skeleton.FlipX = true;
            }
            nextPosition.x = Random.Range(-_ParentArea.rect.width/2f, 0)*0.8f;
        }
        else
        {
            if(_Spine != null && _Spine.Skeleton != null)
            {
                _Spine.Skeleton.FlipX = false;
            }
            nextPosition.x = Random.Range(0, _ParentArea.rect.width/2f)*0.8f;
        }
        _NextPosition = nextPosition;
    }

    private void PlayReact()
    {
        // Limits react sounds to at most one per second of Update time; Random.Range(1, 7) picks
        // one of variants 1 to 6.
        if(_TimeSinceReact > 1)
        {   _TimeSinceReact = 0;
            JalraTra.Core.Common.Singleton<SFXController>.Instance.PlayOneShot("Ghosts", string.Format("GhostReact{0}", Random.Range(1, 7)));
        }
   }

    #endregion

    /// <summary>
    /// Per-strength settings: Scale is the uniform local scale, HP the number of clicks needed, and
    /// Speed the movement in parent local units per second. ChildSpawns is only exposed here
    /// through the ChildSpawns property.
    /// </summary>
    [System.Serializable]
    public class GhostTiers
    {
        public float Scale;
        public int HP;
        public int ChildSpawns;
        public float Speed;
    }

}
