/*
 * A clickable entity that moves along Catmull-Rom paths, faces its direction of travel, and
 * reports its progress through events. SetData must run first, because Setup supplies the owner,
 * the speeds and the start status that later calls read. The first click alarms it: it zooms,
 * raises OnAlarmed and starts TheFinalCountdown. Later clicks while Alarmed play the hit
 * animation, count taps and raise OnTap. When the countdown ends, the defeated animation plays and
 * its completion raises OnDeath. BlitzEntitySaveData holds the generator ID, stored currency and a
 * timestamp, read and written through LitJson.
 */
using JalraTra.Core.Common;
using System.Collections;
using DG.Tweening;
using LitJson;
using Quadruple;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;

public class BlitzEntityView : MonoBehaviour, IPointerDownHandler
{
    public delegate void BasicDelegate(BlitzEntityView view);

    /// <summary>
    /// Setup copies these values into the view's fields; WorldTarget is not read in this class.
    /// </summary>
    public struct BlitzEntityParams
    {
        public Transform WorldTarget;
        public BlitzEntityStatus BeginStatus;
        public float CollectionMultiplier;
        public float BonusMultiplier;
        public float SecondsToClick;
        public float AlertMovementSpeed;
        public float WorldMovementSpeed;
        public int PathResolution;
    }

    /// <summary>
    /// This class sets Alarmed, Defeated and Destroyed itself; Disabled and World come only from
    /// BeginStatus.
    /// </summary>
    public enum BlitzEntityStatus
    {
        Disabled,
        World,
        Alarmed,
        Defeated,
        Destroyed
    }

    public class BlitzEntitySaveData : JsonSerializable
    {
        public string GeneratorID = null;
        public Quad StoredCurrency;
        public double LastLoggedTime;
            
        /// <summary>
        /// All three keys must parse, and parsing stops at the first failure. On failure,
        /// GeneratorID and StoredCurrency keep their values, LastLoggedTime becomes -1, and the
        /// method returns false.
        /// </summary>
        public override bool LoadFromJSON(JsonData jsonData)
        {
            string generator = string.Empty;
            string storedCurrency = string.Empty;
            double lastLogged = -1;
                
            if (Utils.ParseJson(jsonData, "Generator", out generator) == true && Utils.ParseJson(jsonData, "StoredCurrency", out storedCurrency) == true && Utils.ParseJson(jsonData, "LastLoggedTime", out lastLogged) == true)
            {
                GeneratorID = generator;
                StoredCurrency = Quad.Parse(storedCurrency);
                LastLoggedTime = lastLogged;

                return true;
            }

            LastLoggedTime = -1;
            Debug.Log("Failure to load serialized blitz entity!");
            return false;
        }

        public override bool SaveToJSON(JsonWriter jsonWriter)
        {
            jsonWriter.WriteObjectStart();

            jsonWriter.WritePropertyName("Generator");
            jsonWriter.Write(GeneratorID);
            jsonWriter.WritePropertyName("StoredCurrency");
            jsonWriter.Write(StoredCurrency.ToString());
            jsonWriter.WritePropertyName("LastLoggedTime");
            // The field LastLoggedTime is not written here; the save's current time takes its
            // place, so a reload sees the moment of saving.
            jsonWriter.Write(PrideRixSave.Instance.CurrentTime);

            jsonWriter.WriteObjectEnd();

            return true;
        }
    }

    [SerializeField]
    private float _WorldScale = 0.5f;

    [SerializeField]
    private float _ZoomScale = 1.0f;

    [SerializeField]
    private string _IdleAnim = "Phantub_idle";

    [SerializeField]
    private string _HitAnim = "Phantub_hit";

    [SerializeField]
    private string _DefeatedAnim = "Phantub_defeated";

    [SerializeField]
    private SkeletonGraphic _Graphic = null;

    /// <summary>
    /// SetPath calls GenerateEntityPath on this owner each time a path tween completes, which
    /// chains one path into the next.
    /// </summary>
    private BlitzView _Owner = null;

    /// <summary>
    /// Setup sets this to true, and the first click consumes it, so each Setup allows one alarm.
    /// </summary>
    private bool _CanCollectSuds = false;

    private float _AlertMovementSpeed;
    private float _WorldMovementSpeed;

    private int _PathResolution = 10;
    private Vector3 _UpPosition;

    private Tween _PathTween = null;
    /// <summary>
    /// Blocks a new hit animation until EnemyHitComplete sees the previous one finish.
    /// </summary>
    private bool _CanAnimateClick = true;

    public event BasicDelegate OnAlarmed = null;
    public event BasicDelegate OnDeath = null;
    public event BasicDelegate OnTap = null;



    public BlitzEntitySaveData SaveData;
    public float CollectionMultiplier { get; private set; }
    public float BonusMultiplier { get; private set; }
    public int TapCount { get; private set; }
    public float SecondsToClick { get; private set; }

    public bool Clickable { get; private set; }
    
    /// <summary>
    /// RefreshView compares against this position to find the horizontal direction of motion.
    /// </summary>
    private Vector3 _PreviousPosition;

    public BlitzEntityStatus EntityStatus { get; private set; }
    public BlitzView.BlitzInfo Info { get; private set; }

    public Rect Bounds
    {
        get
        {
            return (transform as RectTransform).rect;
        }
    }

    public void SetData(BlitzView owner, BlitzView.BlitzInfo info, BlitzEntityParams stats, BlitzEntitySaveData data)
    {
        SaveData = data;
        Info = info;

        Setup(owner, info, stats);

        // This seeds the direction check, so the first RefreshView measures motion from the
        // starting position.
        _PreviousPosition = transform.position;
    }

    public void SetData(BlitzView owner, BlitzView.BlitzInfo info, BlitzEntityParams stats)
    {
        // A fresh entity starts with zero currency and the same -1 timestamp that a failed load
        // leaves.
        SaveData = new BlitzEntitySaveData
        {
            GeneratorID = info.Generator.Data.Info.ID,
            StoredCurrency = 0,
            LastLoggedTime = -1
        };

        Setup(owner, info, stats);
    }

    /// <summary>
    /// Mirrors the sprite by the sign of the x scale and keeps its size. Example: moving from x=2
    /// to x=1 gives dot -1, so a scale of 0.5 becomes (-0.5, 0.5, 0.5). With no movement the dot is
    /// 0, so the first branch runs and the entity turns to face right.
    /// </summary>
    public void RefreshView()
    {
        if (EntityStatus == BlitzEntityStatus.Alarmed || EntityStatus == BlitzEntityStatus.World)
        {
            float scale = Mathf.Abs(transform.localScale.x);

            if (Vector3.Dot(transform.position - _PreviousPosition, Vector3.right) >= 0)
            {
                if (transform.localScale.x < 0)
                {
                    transform.localScale = new Vector3(1.0f, 1.0f, 1.0f) * scale;
                }
            }
            else if (Vector3.Dot(this.transform.position - _PreviousPosition, Vector3.right) <= 0)
            {
                if (this.transform.localScale.x > 0)
                {
                    transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f) * scale;
                }
            }

            _PreviousPosition = transform.position;
        }
    }
    

    public void SetPath(Vector3[] points)
    {
        // Duration is the alert speed when Alarmed and the world speed in World; any other status
        // gives a zero-length tween.
        float pathTime = EntityStatus == BlitzEntityStatus.Alarmed ? _AlertMovementSpeed : EntityStatus == BlitzEntityStatus.World ? _WorldMovementSpeed : 0.0f;
        // PathMode.Ignore leaves rotation alone. The `this != null` check uses Unity's
        // destroyed-object test, so a destroyed entity does not ask its owner for another path.
        _PathTween = transform.DOLocalPath(points, pathTime, PathType.CatmullRom, PathMode.Ignore, _PathResolution)
            .OnComplete(() =>
            {
                if (this != null)
                {
                    _Owner.GenerateEntityPath(this);
                }
            });
    }

    private void Setup(BlitzView owner, BlitzView.BlitzInfo info, BlitzEntityParams stats)
    {
        _CanCollectSuds = true;
        
        Info = info;

        _Owner = owner;
        _AlertMovementSpeed = stats.AlertMovementSpeed;
        _WorldMovementSpeed = stats.WorldMovementSpeed;
        _PathResolution = stats.PathResolution;

        EntityStatus = stats.BeginStatus;
        SecondsToClick = stats.SecondsToClick;
        BonusMultiplier = stats.BonusMultiplier;
        CollectionMultiplier = stats.CollectionMultiplier;
        // Resets to the world size; AlarmEntity later tweens up to _ZoomScale.
        transform.localScale = new Vector2(_WorldScale, _WorldScale);

        TapCount = 0;

        if (_Graphic != null)
        {
            // Each call to Setup adds another subscription to this animation state's Complete
            // event.
            _Graphic.AnimationState.Complete += EnemyHitComplete;
        }
    }

    private void AlarmEntity()
    {
        EntityStatus = BlitzEntityStatus.Alarmed;

        // Subscribers hear about the alarm before the zoom tween and the countdown start.
        if (OnAlarmed != null)
            OnAlarmed(this);

        transform.DOScale(_ZoomScale, 0.5f);

        StartCoroutine(TheFinalCountdown());
    }

    /// <summary>
    /// Only the end of the hit animation counts here. It returns to a looping idle and allows the
    /// next hit animation.
    /// </summary>
    private void EnemyHitComplete(TrackEntry track)
    {
        if (track.Animation.name == _HitAnim)
        {
            _Graphic.AnimationState.SetAnimation(0, _IdleAnim, true);
            _CanAnimateClick = true;
        }
    }

    /// <summary>
    /// TheFinalCountdown attaches this handler. Status becomes Destroyed right after the OnDeath
    /// handlers run, and only when at least one is subscribed. TapCount resets whenever the
    /// defeated animation ends.
    /// </summary>
    public void HandleAlarmedEntityDefeated(TrackEntry track)
    {
        if (track.Animation.name == _DefeatedAnim)
        {
            if (OnDeath != null)
            {
                OnDeath(this);
                EntityStatus = BlitzEntityStatus.Destroyed;
            }

            TapCount = 0;
        }
    }

    public void HandleEntityClicked()
    {
        // The first click alarms the entity whatever its status; it does not count as a tap.
        if (_CanCollectSuds)
        {
            _CanCollectSuds = false;

            AlarmEntity();
        }
        else
        {
            // Clicks after the alarm count only while Alarmed, so once Defeated they are ignored.
            if (EntityStatus == BlitzEntityStatus.Alarmed)
            {
                if (_CanAnimateClick && _Graphic != null)
                {
                    _CanAnimateClick = false;
                    _Graphic.AnimationState.SetAnimation(0, _HitAnim, false);
                    // Removing before adding keeps a single EnemyHitComplete subscription however
                    // many hits play.
                    _Graphic.AnimationState.Complete -= EnemyHitComplete;
                    _Graphic.AnimationState.Complete += EnemyHitComplete;
                }

                // Taps count even while the hit animation is still playing and cannot restart.
                TapCount += 1;

                if (OnTap != null)
                    OnTap(this);
            }
        }
    }

    /// <summary>
    /// Turns the screen point into the graphic's local space through the main camera, then tests it
    /// against the graphic's rect. It returns false when there is no graphic.
    /// </summary>
    public bool ViewGhostContainsPoint(Vector3 screenPoint)
    {
        if (_Graphic == null)
            return false;

        Vector3 p = _Graphic.transform.InverseTransformPoint(Camera.main.ScreenToWorldPoint(screenPoint));
        return _Graphic.rectTransform.rect.Contains(p);
    }

    public void HandleClick()
    {
        _UpPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        HandleEntityClicked();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        HandleClick();
    }

    /// <summary>
    /// Runs once per alarm. After SecondsToClick seconds, DOKill stops the path and zoom tweens on
    /// this transform so the entity stays still while defeated.
    /// </summary>
    private IEnumerator TheFinalCountdown()
    {
        yield return new WaitForSeconds(SecondsToClick);

        EntityStatus = BlitzEntityStatus.Defeated;
        transform.DOKill();

        // The Complete handlers are swapped so the end of the defeated animation, not a hit, leads
        // to OnDeath.
        _Graphic.AnimationState.Complete -= EnemyHitComplete;
        _Graphic.AnimationState.Complete += HandleAlarmedEntityDefeated;

        _Graphic.AnimationState.SetAnimation(0, _DefeatedAnim, false);
    }
}
