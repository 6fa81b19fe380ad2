/*
 * Launches a pickup outward at a random speed, then steers it toward a target point each frame.
 * When it passes or reaches that point, it fires OnComplete with the stored amount and destroys
 * its GameObject. Callers set the target with SetupPickup and the amount with
 * GiveCurrencyOnFinish. They may also set a launch velocity with OverrideVelocity before Start
 * runs. If SetupPickup is never called, the target stays at the world origin.
 */
using UnityEngine;
using TMPro;
using Quadruple;
using JalraTra.Core.Common;
using UnityEngine.UI;
using JalraTra.Audio;

public class BubblesPickup : MonoBehaviour
{
    public delegate void BubbleFinishedCallback(Quad amount);

    private Vector2 Velocity = Vector2.zero;
    private float CollectionTimer = 0.0f;
    private Vector2 SpriteBounds = Vector2.zero;
    private Vector3 _TargetLocation = Vector3.zero;

    private Quad _GivenCurrency = 0;

    public event BubbleFinishedCallback OnComplete;

    private bool _MovingTowards = false;
    private bool _ReachedLocation = false;
    
    // Use this for initialization
    protected void Start()
    {
        // A velocity set earlier through OverrideVelocity is kept; only a zero velocity gets a
        // random launch.
        if (Velocity == Vector2.zero)
        {
            Velocity = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(1200.0f, 1600.0f);
            // insideUnitCircle can return the zero vector, whose normalized form is also zero, so
            // a fixed sideways launch is used instead.
            if (Velocity == Vector2.zero)
            {
                Velocity = new Vector2(700, 0);
            }
        }

        SpriteBounds = this.GetComponent<RectTransform>().sizeDelta / 2.0f;
        CollectionTimer = UnityEngine.Random.Range(0.05f, 0.3f);
        transform.localScale = Vector3.one * UnityEngine.Random.Range(0.5f, 1.5f);
    }

    // Update is called once per frame
    protected void Update()
    {
        Vector2 vectorToTarget = _TargetLocation - transform.position;
        Vector2 directionToTarget = vectorToTarget.normalized;
        Vector2 directionOfVelocity = Velocity.normalized;
        float speedOfVelocity = Velocity.magnitude;

        // Speed grows by a factor of (1 + deltaTime) every frame, so the pickup keeps
        // accelerating; at 60 fps a speed of 1400 becomes about 1423.
        float rotationSpeed = speedOfVelocity * (1 + 1 * UnityEngine.Time.deltaTime);

        Vector2 redirectDirection;
        // When velocity points almost straight away from the target, turning toward the
        // perpendicular (y, -x) gives a definite side to turn to. Either branch turns at most 8
        // radians per second.
        if (Vector2.Dot(directionToTarget, directionOfVelocity) < -0.99f)
        {
            redirectDirection =
                Vector3.RotateTowards(Velocity, new Vector3(vectorToTarget.y, -vectorToTarget.x, 0), 8f * Time.deltaTime, 1).normalized;
        }
        else
        {
            redirectDirection =
                Vector3.RotateTowards(Velocity, vectorToTarget, 8 * Time.deltaTime, 1).normalized;
        }

        Velocity = redirectDirection * rotationSpeed;
        Vector2 translation = Velocity * Time.deltaTime;

        // The object position
        Vector3 pos = transform.position;

        // This uses the offset measured before this frame's move, checked against the newly
        // steered velocity.
        float dot = Vector2.Dot(vectorToTarget, Velocity);
        bool headingToTarget = dot > 0;

        // The latch means completion can only trigger after the pickup has headed toward the
        // target at least once.
        _MovingTowards = _MovingTowards ? true : headingToTarget;

        // Check if object is past the target
        if ((_MovingTowards && !headingToTarget) || _ReachedLocation)
        {
            transform.position = _TargetLocation;

            // Fire away bub!.
            if(OnComplete != null)
            {
                OnComplete(_GivenCurrency);
            }

            DestroyPickup();
        }
        else
        {
            pos.x += translation.x;
            pos.y += translation.y;
            transform.position = pos;

            // If the new offset points opposite to the pre-move direction, this step overshot the
            // target. The pickup is snapped onto the target, and completion fires on the next
            // frame.
            Vector2 vectorToTargetNew = _TargetLocation - transform.position;

            float dotNew = Vector2.Dot(directionToTarget, vectorToTargetNew);

            if (dotNew < 0f)
            {
                _ReachedLocation = true;
                transform.position = _TargetLocation;
            }
        }
    }

    private void OnDestroy()
    {
    }

    public void SetupPickup(Transform targetLocation)
    {
        // The integer Random.Range excludes its maximum, so the offset is -50..49 in x and -25..24
        // in y; z is forced to 0.
        _TargetLocation = targetLocation.transform.position + new Vector3(Random.Range(-50, 50), Random.Range(-25, 25), 0);
        _TargetLocation.z = 0;
    }

    public void GiveCurrencyOnFinish(Quad amount)
    {
        _GivenCurrency = amount;
    }

    public void OverrideVelocity(Vector3 velocity)
    {
        Velocity = velocity;
    }

    private void RemovePickup(bool playSFX)
    {
        if (playSFX)
        {
        }
    }

    private void DestroyPickup()
    {
        Destroy(this.gameObject);
    }
}
