/*
 * Drives one bath bomb UI projectile from launch to burst. SetupBomb must run first: it sets the
 * reward label, flight time, launch velocity, turn rate and skin, and tints the trail sprites.
 * Each frame, Update records the position for the trail and moves the bomb along a curving path.
 * Once the flight time runs out, Update calls Explode, which spawns one pickup per part, plays the
 * break and puff animations and raises OnExplode. Each animation-complete handler sets its own
 * flag, and the object destroys itself only after both have fired.
 */
using System.Collections.Generic;
using JalraTra.Core.Common;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class BathBombView : MonoBehaviour
{
    /// <summary>
    /// Raised from Explode after the pickups are spawned and both burst animations have started.
    /// </summary>
    public delegate void ExplodedDelegate(BathBombView bathBomb);
    public event ExplodedDelegate OnExplode;

    //LAUNCHING
    [Header("Assets")]
    [SerializeField] private BombSkins[] _Skins;
    [SerializeField] private SkeletonGraphic _BombSkeleton = null;
    [SerializeField] private SkeletonGraphic _FireworkSkeleton = null;
    [SerializeField] private TextMeshProUGUI _EarnedText = null;
    [SerializeField] private GameObject _SudsEarnedPrefab = null;
    [SerializeField] private Image[] _TrailSprites = new Image[] { };

    [Header("Attributes")]
    [SerializeField] private float _MinLaunchSpeed = 0f;
    [SerializeField] private float _MaxLaunchSpeed = 0f;
    [SerializeField] private float _MinLaunchTime = 0f;
    [SerializeField] private float _MaxLaunchTime = 0f;
    [SerializeField] private float _LaunchDegrees = 0f;
    [SerializeField] private float _RotateAngleVariance = 0f;
    [SerializeField] private float _TrailMaxTime = 3f;
    [SerializeField] float _MinSudsTravel = 0f;
    [SerializeField] float _MaxSudsTravel = 0f;
    [SerializeField] private GameObject _PickupPrefab = null;

    [SerializeField] float _TailStartScale = 1.5f;
    [SerializeField] float _TailScaleDecrease = 0.1f;
    [SerializeField] float _TailSpacing = 100f;

    /// <summary>
    /// Degrees per second that the velocity turns. SetupBomb picks it so that the path bends back
    /// across vertical over the flight.
    /// </summary>
    private float _RotationPerSecond = 0;
    private Vector3 _CurrentVelocity = new Vector3();
    private Quadruple.Quad _BaseAmount = 0L;
    /// <summary>
    /// Number of pickups spawned on explode. The label shows the base amount times this number.
    /// </summary>
    private int _Parts = 0;
    private float _TravelTime = 0;
    private bool _Exploding = false;
    private MiniGameCurrencyCounter _BubblesTarget = null;
    /// <summary>
    /// Counts frames since the burst. Each count hides one more trail sprite.
    /// </summary>
    private int _SkippedTrail = 0;

    private bool _FireworkDone = false;
    private bool _BombDone = false;

    /// <summary>
    /// Past world positions, newest first. UpdateTrail places the trail sprites along this path.
    /// </summary>
    private List<Vector3> _Positions = new List<Vector3>();
    private int _SkinIndex = 0;


    void Start()
    {
    }

    void Update()
    {
        //Launching
        if (!_Exploding)
        {
            SpawnSmokeTrail();
            _TravelTime -= Time.deltaTime;
            if (_TravelTime <= 0)
            {
                // Explode does not end this frame's step, so the bomb still moves and turns once
                // more before movement stops on the next frame.
                Explode();
            }
            this.transform.localPosition += _CurrentVelocity * Time.deltaTime;
            _CurrentVelocity = Quaternion.Euler(0, 0, _RotationPerSecond * Time.deltaTime) * _CurrentVelocity;
        }
        else
        {
            // After the burst the bomb no longer moves or records positions, and each frame one
            // more trail sprite is dropped until the trail is gone.
            _SkippedTrail++;
        }
        UpdateTrail();
    }

    public void SetupBomb(Quadruple.Quad baseAmount, int parts, MiniGameCurrencyCounter bubblesTarget)
    {
        string letter = null;
        string suffix = null;

        _EarnedText.text = FormattingHelpers.SudCountToString(baseAmount * parts, out suffix, out letter) + suffix;

        _BaseAmount = baseAmount;
        _Parts = parts;
        _BubblesTarget = bubblesTarget;

        _TravelTime = Random.Range(_MinLaunchTime, _MaxLaunchTime);

        _CurrentVelocity = Vector3.up * Random.Range(_MinLaunchSpeed, _MaxLaunchSpeed);
        float angle = Random.Range(-1 * _LaunchDegrees, _LaunchDegrees);
        _CurrentVelocity = Quaternion.Euler(0, 0, angle) * _CurrentVelocity;

        // Over the flight the heading turns by about twice the launch angle. For example, angle
        // 20, no variance and a 2 s flight give -20 degrees per second, so the velocity ends at
        // -20 degrees, mirroring the launch.
        _RotationPerSecond = ((-angle * 2) + Random.Range(-1 * _RotateAngleVariance, _RotateAngleVariance)) / _TravelTime;

        // The integer overload of Random.Range excludes the upper bound, so the index is always a
        // valid skin.
        _SkinIndex = Random.Range(0, _Skins.Length);
        var skinData = _Skins[_SkinIndex];

        _BombSkeleton.Skeleton.SetSkin(skinData.Name);

        for (int i = 0; i < _TrailSprites.Length; i++)
        {
            var color = skinData.TintColor;
            // Each later sprite is fainter and smaller. With start scale 1.5 and decrease 0.1,
            // sprite 3 gets 70% of the tint alpha and scale 1.2.
            color.a = color.a * (1.0f - (0.1f * i));
            _TrailSprites[i].color = color;

            _TrailSprites[i].transform.localScale = Vector3.one * (_TailStartScale - (i * _TailScaleDecrease));
        }
    }

    private void Explode()
    {
        _FireworkDone = false;
        _BombDone = false;
        _Exploding = true;

        _BombSkeleton.AnimationState.SetAnimation(0, "Bath_Bomb_Break", false);
        // Update(0f) applies the new animation at once. Removing the handler before adding it
        // keeps a single subscription if Explode runs again.
        _BombSkeleton.Update(0f);
        _BombSkeleton.AnimationState.Complete -= BombExploded;
        _BombSkeleton.AnimationState.Complete += BombExploded;

        float spread = 360f / _Parts;

        for (int i = 0; i < _Parts; i++)
        {
            // Pickups are parented to the bomb's parent, not the bomb, so they outlive the bomb's
            // self-destroy. The sibling index places each one just after the bomb in draw order.
            var newObj = GameObject.Instantiate(_PickupPrefab, this.transform.parent);
            newObj.transform.localScale = Vector3.one;

            newObj.transform.position = this.transform.position;
            newObj.transform.SetSiblingIndex(this.transform.GetSiblingIndex() + 1);

            var pickup = newObj.GetComponent<BubblesPickup>();
            if (pickup)
            {
                pickup.SetupPickup(_BubblesTarget.transform);
                // Every pickup carries the base amount, so together they credit base amount times
                // parts, which is the value shown in the label.
                pickup.GiveCurrencyOnFinish(_BaseAmount);

                float angle = spread * i + Random.Range(-spread / 2, spread / 2);
                
                pickup.OnComplete += (Quadruple.Quad amount) =>
                    {
                        // A zero or negative amount adds nothing to the counter.
                        if (amount > 0L)
                        {
                            _BubblesTarget.AddCurrency(amount);
                        }
                    };
            }
        }
        _FireworkSkeleton.gameObject.SetActive(true);
        _FireworkSkeleton.AnimationState.SetAnimation(0, "puff_fx", false);
        _FireworkSkeleton.Update(0f);
        _FireworkSkeleton.AnimationState.Complete -= FireworksExploded;
        _FireworkSkeleton.AnimationState.Complete += FireworksExploded;

        _EarnedText.gameObject.SetActive(true);
        // The integer Random.Range(1,6) picks one of five pop sounds, numbered 1 through 5.
        SFXController.Instance.PlayOneShot("TapTime", "FireworkPop" + Random.Range(1,6));

        var skin = _Skins[_SkinIndex];
        // Gives every slot of the puff effect the skin's tint, keeping each slot's own alpha.
        _FireworkSkeleton.Skeleton.Slots.ForEach(x =>
        {
            x.R = skin.TintColor.r;
            x.G = skin.TintColor.g;
            x.B = skin.TintColor.b;
        });

        if (OnExplode != null)
        {
            OnExplode(this);
        }
    }

    /// <summary>
    /// Hides only the broken bomb. The puff and the label may still be playing.
    /// </summary>
    private void BombExploded(Spine.TrackEntry trackEntry) {
        _BombSkeleton.AnimationState.Complete -= BombExploded;
        _BombDone = true;
        _BombSkeleton.gameObject.SetActive(false);
  
        CheckIfDone();
    }

    /// <summary>
    /// Hides the puff and the reward label together once the puff animation ends.
    /// </summary>
    private void FireworksExploded(Spine.TrackEntry trackEntry)
    {
        _FireworkSkeleton.AnimationState.Complete -= FireworksExploded;
        _FireworkDone = true;
        _FireworkSkeleton.gameObject.SetActive(false);
        _EarnedText.gameObject.SetActive(false);
        
        CheckIfDone();
    }

    /// <summary>
    /// Called by both completion handlers. Whichever finishes second triggers the destroy, in
    /// either order.
    /// </summary>
    private void CheckIfDone()
    {
        if (_FireworkDone && _BombDone) {
            Destroy(this.gameObject);
        }
    }

    private void SpawnSmokeTrail()
    {
        // The newest position goes first, so UpdateTrail walks the path backward from the head.
        _Positions.Insert(0, this.transform.position);
    }

    /// <summary>
    /// Walks the recorded path from the bomb's current position and drops a point every
    /// _TailSpacing along it, stopping once there is a point for every sprite not yet skipped. Each
    /// active sprite is then moved onto one of those points.
    /// </summary>
    private void UpdateTrail()
    {
        Vector3 lastPosition = this.transform.position;
        int spritesToPosition = (_TrailSprites.Length - _SkippedTrail);

        //Iterate watching for when we should collect another positon based of distance.
        //Then when we have positions we need, exit.

        List<Vector3> newPositions = new List<Vector3>();
        // Holds the distance still needed before the next point. Starting at the full spacing puts
        // the first sprite one spacing behind the bomb.
        float distanceSinceLastPosition = _TailSpacing;
        bool foundAllPositions = false;

        for (int i = 0; i < _Positions.Count && !foundAllPositions; i++)
        {

            var pos = _Positions[i];

            Vector3 delta = pos - lastPosition;
            float ourDist = delta.magnitude;
            delta.Normalize();

            float distTraveled = 0;

            while (ourDist - distTraveled >= distanceSinceLastPosition && !foundAllPositions)
            {
                distTraveled += distanceSinceLastPosition;
                newPositions.Add(lastPosition + delta * distTraveled);
                distanceSinceLastPosition = _TailSpacing;

                if (newPositions.Count >= spritesToPosition)
                {
                    foundAllPositions = true;
                }
            }
            // Carries the leftover distance into the next segment. With spacing 100 and segments
            // of 60 then 70, the first segment leaves 40 to go; the second gets a point 40 into it
            // and carries 100 - 30 = 70.
            distanceSinceLastPosition -= (ourDist - distTraveled);
            lastPosition = _Positions[i];
        }

        for (int i = 0; i < _TrailSprites.Length; i++)
        {
            // Sprites before _SkippedTrail, and any sprite without a point, are hidden. The rest
            // take points starting from the closest, so after the burst the smaller back sprites
            // move up toward the head.
            if (i < _SkippedTrail || (i - _SkippedTrail) >= newPositions.Count)
            {
                if (_TrailSprites[i].gameObject.activeSelf)
                {
                    _TrailSprites[i].gameObject.SetActive(false);
                }
            }
            else
            {
                if (!_TrailSprites[i].gameObject.activeSelf)
                {
                    _TrailSprites[i].gameObject.SetActive(true);
                }
                _TrailSprites[i].transform.position = newPositions[i-_SkippedTrail];
            }
        }

    }

    /// <summary>
    /// Inspector entry that pairs a Spine skin name with the tint used for the trail and the puff.
    /// </summary>
    [System.Serializable]
    private struct BombSkins
    {
        public string Name;
        public Color TintColor;
    }
}
