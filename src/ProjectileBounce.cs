/*
 * Moves a 2D projectile by hand each frame with raycasts instead of physics bodies.
 * ResolveMovement spends the frame's distance: a collider on hitLayers takes damage through
 * HealthSystem, then a coroutine pauses the projectile and reflects it; a collider on bounceLayers
 * reflects it and costs speed. A static list of enabled instances lets each projectile test its
 * distance to the others and exchange an impulse with them. Below minStoppingSpeed it falls under
 * gravity until it meets a bounceLayers surface, then sticks and disables itself. Launch and
 * Rebound reset the flight state, and SoundPlayer receives looped-volume and impact calls along
 * the way.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectileBounce : MonoBehaviour
{
    [Header("Physics Settings")]
    [Tooltip("Rate at which the projectile slows down.")]
    public float dragRate = 5f;

    [Tooltip("Gravity applied to the projectile.")]
    public float gravity = 9.81f;

    [Header("Hit Detection")]
    [Tooltip("Layers to check for hits.")]
    public LayerMask hitLayers;

    [Header("Bounce and Stick Settings")]

    [Tooltip("Layers the projectile can bounce off of.")]
    public LayerMask bounceLayers = -1;

    [Range(0.1f, 1f)]
    [Tooltip("Multiplier for velocity after bounce.")]
    public float bounceVelocityMultiplier = 0.8f;

    [Tooltip("Maximum number of bounces before projectile stops.")]
    public int maxBounces = 10;

    [Tooltip("Minimum speed below which the projectile sticks to surfaces.")]
    public float minStoppingSpeed = 0.5f;

    [Header("Visual Settings")]
    [Tooltip("Angle offset for visual orientation correction.")]
    public float rotationOffset = 0f;
    
    public Transform forwardVisual;

    [Header("Melee Rebound")]
    [Tooltip("Duration of immunity after melee rebound.")]
    public float meleeReboundDuration = 0.05f;
    
    [Tooltip("Maximum speed multiplier after melee rebound.")]
    public float maxSpeedMultiplier = 3f;

    [Header("Projectile Collision")]
    [Tooltip("Radius for detecting projectile collisions.")]
    public float collisionCheckRadius = 0.1f;
    
    [Range(0.1f, 1f)]
    [Tooltip("Multiplier for velocity after projectile bounce.")]
    public float projectileBounceMultiplier = 0.9f;
    
    [Tooltip("Amount of damage dealt on hit.")]
    public int damageAmount = 1;
    
    [Tooltip("Duration of pause after hit.")]
    public float hitStopDuration = 0.15f;

    [Range(0f, 1f)]
    [Tooltip("Fraction of velocity retained after hit.")]
    public float hitVelocityRetention = 0.5f;

    [Tooltip("Layer index for invulnerable targets")]
    public int invulnerableLayer = 8;

    [Header("Sound Dependencies")]
    [Tooltip("Přetáhněte sem GameObject, který obsahuje skript SoundPlayer (např. child objekt projektilu).")]
    public SoundPlayer soundPlayerComponent;

    /// <summary>
    /// Velocity is in units per second. A zero value at Start makes the projectile launch itself
    /// with a default velocity.
    /// </summary>
    public Vector2 velocity;
    private bool isStuck = false;
    private int currentBounces = 0;
    
    private bool isReboundingFromMelee = false;
    private float meleeReboundTimer = 0f;
    
    /// <summary>
    /// Only Launch sets this value. Rebound uses it as the base for its speed cap.
    /// </summary>
    private float initialLaunchSpeed;
    /// <summary>
    /// Together with lastHitProjectileID, this lets the second projectile of a pair skip the bounce
    /// that the first one already applied in the same frame.
    /// </summary>
    private int lastCollisionFrame = -1;
    /// <summary>
    /// This counts the seconds spent in the slow fall, and the downward speed grows in step with
    /// it.
    /// </summary>
    private float timeInFall = 0f;
    private float hitCooldown = 0.1f;
    private bool isHandlingHit = false;
    private float hitCooldownTimer = 0f;
    /// <summary>
    /// This holds the instance ID of the last damaged collider, so rays pass through it and it is
    /// not hit again straight away. Launch and projectile bounces reset it to -1.
    /// </summary>
    private int lastHitTargetID = -1;
    private int lastHitProjectileID = -1;
    private Coroutine hitCoroutine;
    
    /// <summary>
    /// The list is shared by all instances. OnEnable and OnDisable keep it limited to enabled
    /// projectiles, so a stuck projectile drops out because sticking disables it.
    /// </summary>
    private static List<ProjectileBounce> allProjectiles = new List<ProjectileBounce>();

    void OnEnable()
    {
        if (!allProjectiles.Contains(this))
        {
            allProjectiles.Add(this);
        }
    }
    
    void OnDisable()
    {
        // Stopping the hit coroutine here keeps a disabled projectile from resuming a rebound
        // later.
        StopActiveRoutines();
        allProjectiles.Remove(this);
        
        if (soundPlayerComponent != null)
        {
            soundPlayerComponent.StopLoopedSound();
        }
    }

    void Start()
    {
        if (soundPlayerComponent == null)
        {
            Debug.LogError("ProjectileBounce: SoundPlayer component reference is missing in the Inspector! Sound effects will not work.");
        }
        
        // A zero velocity at this point means Launch was not called before the first frame.
        if (velocity == Vector2.zero)
        {
            Debug.LogWarning("Projectile was not launched with Launch(). Initializing with default speed (10 units to the right).");
            Launch(transform.right * 10f);
        }
    }

    void Update()
    {
        // This speed is read before projectile collisions run, so the sound and stopping checks
        // use the speed from before any impulse, while distanceToTravel uses the speed after it.
        float currentSpeed = velocity.magnitude;

        if (isStuck)
        {
             if (soundPlayerComponent != null)
            {
                soundPlayerComponent.StopLoopedSound();
            }
            return; 
        }
        
        // During hit stop the projectile neither moves nor checks projectile collisions; it only
        // counts the cooldown down.
        if (isHandlingHit)
        {
            hitCooldownTimer -= Time.deltaTime;
            if (hitCooldownTimer <= 0)
            {
                isHandlingHit = false;
            }
            return;
        }
        
        if (soundPlayerComponent != null)
        {
            if (currentSpeed >= minStoppingSpeed)
            {
                soundPlayerComponent.UpdateLoopedSoundVolume(currentSpeed);
            }
            else
            {
                soundPlayerComponent.StopLoopedSound();
            }
        }

        // Projectile collisions are resolved before movement, so the velocity they produce is the
        // one moved this frame.
        CheckProjectileCollision();
        
        if (isReboundingFromMelee)
        {
            meleeReboundTimer -= Time.deltaTime;
            if (meleeReboundTimer <= 0)
            {
                isReboundingFromMelee = false;
            }
        }

        float distanceToTravel = velocity.magnitude * Time.deltaTime;
        
        // Below the stopping speed, movement is handed to the gravity fall, which ends by sticking
        // the projectile to a surface.
        if (currentSpeed < minStoppingSpeed)
        {
            ResolveFinalStickWithGravity();
            return;
        }
        
        if (currentSpeed > 0)
        {
            ResolveMovement(distanceToTravel);
        }
    }

    /// <summary>
    /// Every flight starts here. Launch clears all per-flight state and any hit coroutine. Setting
    /// enabled to true re-registers the projectile through OnEnable, and the launch speed becomes
    /// the base for the Rebound cap.
    /// </summary>
    public void Launch(Vector2 initialVelocity)
    {
        StopActiveRoutines();
        
        velocity = initialVelocity;
        initialLaunchSpeed = initialVelocity.magnitude;
        
        isStuck = false;
        currentBounces = 0;
        timeInFall = 0f;
        this.enabled = true;
        isReboundingFromMelee = false;
        meleeReboundTimer = 0f;
        lastCollisionFrame = -1;
        lastHitTargetID = -1;
        lastHitProjectileID = -1;
        isHandlingHit = false;
        
        RotateToDirection(velocity.normalized);
        
        if (soundPlayerComponent != null)
        {
             soundPlayerComponent.StartLoopedSound(initialVelocity.magnitude);
        }
    }
    
    /// <summary>
    /// Rebound is ignored while the projectile is stuck or in hit stop. For example, at speed 8
    /// with multiplier 2, launch speed 10 and a maxSpeedMultiplier of 3, the new speed is min(16,
    /// 30) = 16, and it is then floored at minStoppingSpeed. Rebound resets the bounce count and
    /// opens the immunity window.
    /// </summary>
    public void Rebound(Vector2 newDirection, float speedMultiplier)
    {
        if (isStuck || isHandlingHit)
            return;
        
        float newSpeed = velocity.magnitude * speedMultiplier;
        float maxAllowedSpeed = initialLaunchSpeed * maxSpeedMultiplier;
        newSpeed = Mathf.Min(newSpeed, maxAllowedSpeed);
        newSpeed = Mathf.Max(minStoppingSpeed, newSpeed);
        
        timeInFall = 0f;
        currentBounces = 0;
        isReboundingFromMelee = true;
        meleeReboundTimer = meleeReboundDuration;
        
        velocity = newDirection.normalized * newSpeed;
        RotateToDirection(velocity.normalized);
        this.enabled = true;
        
        Debug.Log($"Projectile rebounded (Melee)! New speed: {newSpeed:F2}");
        
        if (soundPlayerComponent != null)
        {
            soundPlayerComponent.UpdateLoopedSoundVolume(newSpeed);
        }
    }
    
    /// <summary>
    /// Each moving projectile scans every registered projectile, so a pair is normally seen twice
    /// per frame. The frame and ID check below lets the bounce be applied only once.
    /// </summary>
    private void CheckProjectileCollision()
    {
        float collisionRadiusSq = collisionCheckRadius * collisionCheckRadius;
        
        for (int i = 0; i < allProjectiles.Count; i++)
        {
            ProjectileBounce other = allProjectiles[i];
            
            if (other == this || other.isStuck || !other.enabled)
                continue;
            
            Vector2 toOther = other.transform.position - transform.position;
            
            if (toOther.sqrMagnitude >= collisionRadiusSq)
                continue;
            
            // This matches when the other projectile already handled this pair in the current
            // frame, in either role, because both roles store the partner's ID and the frame
            // count.
            if (other.lastCollisionFrame == Time.frameCount && 
                other.lastHitProjectileID == GetInstanceID())
            {
                continue;
            }
            
            Vector2 collisionNormal = toOther.normalized;
            HandleProjectileBounce(this, other, collisionNormal);
        }
    }
    
    /// <summary>
    /// This pushes the two projectiles apart along the normal from A to B, exchanges an impulse,
    /// and gives both half the melee immunity window.
    /// </summary>
    private void HandleProjectileBounce(ProjectileBounce projA, ProjectileBounce projB, Vector2 normal)
    {
        if (projA.isStuck || projB.isStuck) return;
        
        float relativeVelocityInNormal = Vector2.Dot(projB.velocity - projA.velocity, normal);
        
        // A positive relative velocity along the normal means the pair is already moving apart, so
        // nothing happens.
        if (relativeVelocityInNormal > 0)
            return;
        
        // Uses only A's multiplier for both bodies, each taking half the impulse. With relative
        // normal speed -4 and multiplier 0.9, each change has size 3.8 along the normal.
        Vector2 impulse = normal * relativeVelocityInNormal * (1f + projA.projectileBounceMultiplier) * 0.5f;
        
        Vector2 newVelocityA = projA.velocity + impulse;
        Vector2 newVelocityB = projB.velocity - impulse;
        
        projA.velocity = newVelocityA;
        projA.RotateToDirection(newVelocityA.normalized);
        
        projA.isReboundingFromMelee = true;
        projA.meleeReboundTimer = projA.meleeReboundDuration / 2f; 
        
        // Each projectile is moved 0.05 along the normal, 0.1 apart in total, to reduce the
        // overlap for the next check.
        projA.transform.position -= (Vector3)normal * 0.05f;
        
        projA.lastCollisionFrame = Time.frameCount;
        projA.lastHitTargetID = -1;
        projA.lastHitProjectileID = projB.GetInstanceID();
        
        projB.velocity = newVelocityB;
        projB.RotateToDirection(newVelocityB.normalized);
        
        projB.isReboundingFromMelee = true;
        projB.meleeReboundTimer = projB.meleeReboundDuration / 2f;
        
        projB.transform.position += (Vector3)normal * 0.05f;
        projB.lastHitTargetID = -1;
        
        projB.lastCollisionFrame = Time.frameCount;
        projB.lastHitProjectileID = projA.GetInstanceID();
        
        // Only A requests a sound, so a pair produces a single collision sound.
        if (projA.soundPlayerComponent != null)
        {
            float currentSpeed = newVelocityA.magnitude;
            projA.soundPlayerComponent.PlayCollisionSound("ProjectileCollision", projA.transform.position, currentSpeed);
            Debug.Log($"Projectile collision sound requested from A. Speed: {currentSpeed:F2}");
        }
        
        Debug.Log($"Projectile-Projectile bounce! A: {projA.velocity.magnitude:F2}, B: {projB.velocity.magnitude:F2}");
    }

    /// <summary>
    /// This steps along the ray until the frame's distance is spent or the bounce limit is reached.
    /// Each pass casts against hitLayers first and then against bounceLayers, reflecting or
    /// stopping as it goes. The final position and rotation are written only at the end, unless a
    /// hit or stick returns early.
    /// </summary>
    private void ResolveMovement(float distance)
    {
        Vector2 origin = transform.position;
        Vector2 direction = velocity.normalized;
        float remainingDistance = distance;

        while (remainingDistance > 0.001f && currentBounces < maxBounces)
        {
            RaycastHit2D hitTargetOrWall = Physics2D.Raycast(
                origin,
                direction,
                remainingDistance,
                hitLayers
            );
            
            if (hitTargetOrWall.collider != null && hitTargetOrWall.distance <= remainingDistance)
            {
                // For pass-through cases, the projectile advances to the hit point plus 0.01 to
                // step past the collider. That 0.01 also comes off the remaining distance, which
                // can end the loop.
                if (hitTargetOrWall.collider.gameObject.layer == invulnerableLayer || 
                    hitTargetOrWall.collider.GetInstanceID() == lastHitTargetID || 
                    isReboundingFromMelee)
                {
                    origin += direction * hitTargetOrWall.distance;
                    remainingDistance -= hitTargetOrWall.distance;
                    
                    origin += direction * 0.01f;
                    remainingDistance -= 0.01f; 
                    continue;
                }
                
                Collider2D hitCollider = hitTargetOrWall.collider;
                
                // Recording the ID keeps the rebound from the hit coroutine from damaging the same
                // collider again.
                lastHitTargetID = hitCollider.GetInstanceID();
                
                origin += direction * hitTargetOrWall.distance;
                transform.position = origin;
                
                if (soundPlayerComponent != null)
                {
                    float currentSpeed = velocity.magnitude;
                    soundPlayerComponent.PlayCollisionSound(hitCollider.tag, hitTargetOrWall.point, currentSpeed); 
                    soundPlayerComponent.StopLoopedSound();
                    Debug.Log($"Hit Sound Requested for tag: {hitCollider.tag}. Speed: {currentSpeed:F2}");
                }
                
                // The projectile stays at the hit point and the coroutine takes over. Rotation is
                // not updated on this path.
                hitCoroutine = StartCoroutine(HandleHitAndContinue(hitCollider));
                return;
            }
            
            RaycastHit2D wallBounce = Physics2D.Raycast(
                origin,
                direction,
                remainingDistance,
                bounceLayers
            );
            
            if (wallBounce.collider != null && wallBounce.distance <= remainingDistance)
            {
                string colliderTag = wallBounce.collider.tag;
                Vector3 hitPosition = wallBounce.point;

                if (soundPlayerComponent != null)
                {
                    float impactSpeed = velocity.magnitude;
                    soundPlayerComponent.PlayCollisionSound(colliderTag, hitPosition, impactSpeed);
                }
                else
                {
                    Debug.LogWarning("SoundPlayer component is missing or not initialized on projectile. Cannot play bounce sound.");
                }
                
                // Drag is applied first and then the multiplier. For example, at speed 10,
                // dragRate 5 and deltaTime 0.02, the speed becomes 9.9 and then 7.92 with a
                // multiplier of 0.8. Because the floor comes before the multiplier, a speed of 0.5
                // becomes 0.4, which is below 0.5, so the projectile sticks.
                currentBounces++;
                remainingDistance -= wallBounce.distance;
                
                Vector2 reflection = Vector2.Reflect(direction, wallBounce.normal);
                float currentSpeed = velocity.magnitude;
                
                float newSpeed = currentSpeed;
                // During melee immunity, a wall bounce keeps its full speed. Only this first
                // bounce gets that benefit, because the flag is cleared right after.
                if (!isReboundingFromMelee)
                {
                    newSpeed = Mathf.Max(minStoppingSpeed, currentSpeed - dragRate * Time.deltaTime);
                    newSpeed *= bounceVelocityMultiplier;
                }
                
                velocity = reflection * newSpeed;
                direction = velocity.normalized; 
                
                isReboundingFromMelee = false;
                
                // Starting the next ray 0.01 off the surface keeps it from hitting the same point
                // again.
                origin = wallBounce.point + direction * 0.01f;
                
                if (newSpeed < minStoppingSpeed || currentBounces >= maxBounces)
                {
                    StickProjectile(true);
                    return;
                }
            }
            else
            {
                // Nothing was hit in the remaining distance, so the whole distance is travelled.
                origin += direction * remainingDistance;
                remainingDistance = 0f;
            }
        }
        
        transform.position = origin;
        RotateToDirection(velocity.normalized);
    }
    
    /// <summary>
    /// This is started by a target hit. The coroutine deals damage, waits hitStopDuration at
    /// near-zero speed, and then reflects the projectile away from the target with reduced speed
    /// and fresh immunity.
    /// </summary>
    private System.Collections.IEnumerator HandleHitAndContinue(Collider2D hitCollider)
    {
        isHandlingHit = true;
        // The cooldown counts from the end of the hit stop, so movement stays paused until the
        // rebound below has set the new velocity.
        hitCooldownTimer = hitStopDuration + hitCooldown;
        
        Vector2 originalVelocity = velocity;
        // The projectile keeps its direction at a tiny speed, 0.05 with the default
        // minStoppingSpeed, so other projectiles colliding with it during the pause treat it as
        // almost still.
        velocity = originalVelocity.normalized * Mathf.Max(0.01f, minStoppingSpeed * 0.1f); 
        
        // GetComponentInParent also searches the collider's own GameObject; the GetComponent call
        // is the fallback.
        HealthSystem healthSystem = hitCollider.GetComponentInParent<HealthSystem>() ?? hitCollider.GetComponent<HealthSystem>();
        
        if (healthSystem != null)
        {
            healthSystem.ModifyHealth(-damageAmount, default(Vector2), true);
            Debug.Log($"Projectile hit {hitCollider.name} and dealt {damageAmount} damage.");
        }
        
        yield return new WaitForSeconds(hitStopDuration);
        
        // For example, speed 10 with retention 0.5 and a bounce multiplier of 0.8 gives 4. The
        // result is floored at twice minStoppingSpeed, which is 1 by default.
        float reboundSpeed = originalVelocity.magnitude * hitVelocityRetention;
        reboundSpeed *= bounceVelocityMultiplier;
        reboundSpeed = Mathf.Max(minStoppingSpeed * 2f, reboundSpeed);
        
        // This normal points from the target's centre to the projectile, not along the surface
        // normal at the hit point.
        Vector2 normal = ((Vector2)transform.position - (Vector2)hitCollider.transform.position).normalized;
        
        Vector2 newDirection = Vector2.Reflect(originalVelocity.normalized, normal);

        // This clears isHandlingHit, so Update moves the projectile again from the next frame,
        // before the cooldown timer runs out.
        StopActiveRoutines();
        
        velocity = newDirection * reboundSpeed;
        // The 0.2 step moves the projectile away from the target before the next ray is cast.
        transform.position += (Vector3)newDirection * 0.2f;
        RotateToDirection(velocity.normalized);
        
        // Immunity lets the next rays pass through the target that was just hit.
        isReboundingFromMelee = true;
        meleeReboundTimer = meleeReboundDuration;
        
        if (soundPlayerComponent != null)
        {
             soundPlayerComponent.StartLoopedSound(reboundSpeed);
        }
        
        Debug.Log($"Projectile rebounded from target. New speed: {reboundSpeed:F2}");
    }
    
    /// <summary>
    /// Launch, OnDisable, StickProjectile and the hit coroutine all call this, and every call
    /// leaves isHandlingHit false.
    /// </summary>
    private void StopActiveRoutines()
    {
        if (hitCoroutine != null)
        {
            StopCoroutine(hitCoroutine);
            hitCoroutine = null;
        }
        isHandlingHit = false;
    }
    
    private void ResolveFinalStickWithGravity()
    {
        // If a bounce surface lies within 1 unit ahead, the projectile snaps to it and sticks at
        // once.
        RaycastHit2D finalCheck = Physics2D.Raycast(
            transform.position,
            velocity.normalized,
            1f, 
            bounceLayers
        );
        
        if (finalCheck.collider != null)
        {
            transform.position = finalCheck.point;
            RotateToDirection(velocity.normalized);
            StickProjectile(true);
            return;
        }
        
        // The fall keeps the flight direction at minStoppingSpeed and adds a downward speed of
        // gravity times timeInFall. For example, with direction (1,0), a minStoppingSpeed of 0.5
        // and 0.5 s elapsed at 9.81, the motion is (0.5, -4.905). The velocity itself is not
        // changed, so the next frame stays on this path.
        timeInFall += Time.deltaTime;
        float fallSpeed = gravity * timeInFall;
        
        Vector2 fallVelocity = velocity.normalized * minStoppingSpeed;
        fallVelocity.y -= fallSpeed;
        
        float moveDistance = fallVelocity.magnitude * Time.deltaTime;
        Vector2 moveDirection = fallVelocity.normalized;
        
        RaycastHit2D fallRay = Physics2D.Raycast(
            transform.position,
            moveDirection,
            moveDistance,
            bounceLayers
        );
        
        if (fallRay.collider != null)
        {
            transform.position = fallRay.point;
            RotateToDirection(moveDirection);
            StickProjectile(true);
        }
        else
        {
            transform.position += (Vector3)moveDirection * moveDistance;
            RotateToDirection(moveDirection);
        }
    }

    /// <summary>
    /// Sticking disables the component, which through OnDisable removes it from allProjectiles and
    /// stops Update. Only Launch brings it back.
    /// </summary>
    private void StickProjectile(bool hitSurface)
    {
        if (isStuck) return;
        
        isStuck = true;
        velocity = Vector2.zero;
        
        StopActiveRoutines();
        
        this.enabled = false;
        
        if (soundPlayerComponent != null)
        {
            soundPlayerComponent.StopLoopedSound();
        }
        
        Debug.Log("Projectile stuck.");
    }
    
    private void RotateToDirection(Vector2 direction)
    {
        // Directions that are near zero are ignored, so a zero velocity keeps the current rotation
        // instead of resetting it.
        if (direction.sqrMagnitude < 0.001f) return;

        // Rotování kořene projektilu (transform.rotation)
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0f, 0f, angle + rotationOffset);
    }

    /// <summary>
    /// The cyan sphere shows the projectile-collision radius, and the red line shows one unit along
    /// the current direction of travel.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, collisionCheckRadius);
        
        if (isStuck || velocity.magnitude < 0.001f) return;
        
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, transform.position + (Vector3)velocity.normalized * 1f);
    }
}
