/*
 * Runs one player's ranged and melee attacks from Input System callbacks. Shooting takes a
 * projectile from a limited inventory, launches it along the aim from the DirectionIndicator and
 * keeps the instance in a list, so collecting can later destroy nearby ones and count them back
 * in. Melee spawns one hitbox when the button is pressed and destroys it on release. While that
 * hitbox exists, Update moves and turns it toward the current aim every frame, and shooting is
 * refused. Both paths get their aim from GetAttackDirection, so a neutral stick means a horizontal
 * attack in the facing direction.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

public class PlayerAttack : MonoBehaviour
{
    [Header("References")]
    public DirectionIndicator directionIndicator;
    private PlayerState state;
    /// <summary>
    /// Handed to each melee hitbox as attackOwnerCollider.
    /// </summary>
    private Collider2D playerCollider;

    [Header("--- PROJECTILE SETTINGS ---")]
    public float launchSpeed = 15f;
    public GameObject projectilePrefab;
    public float projectileCooldown = 0.5f;
    /// <summary>
    /// Distance from the player's position, along the launch direction, at which a projectile
    /// appears.
    /// </summary>
    public float projectileSpawnOffset = 0.5f; 
    /// <summary>
    /// Only applied when the prefab carries ProjectileBounce.
    /// </summary>
    public float projectileRotationOffset = 0f;

    [Header("Inventory Settings")]
    public int startingProjectiles = 5;
    public float collectionRadius = 5.0f; 
    /// <summary>
    /// Inventory cap used by CollectProjectiles; projectiles collected while at the cap are
    /// destroyed without being counted.
    /// </summary>
    public int maxInventoryProjectiles = 10; 

    /// <summary>
    /// Starts at 0, so with a 0.5 s cooldown the first shot is accepted only once Time.time exceeds
    /// 0.5.
    /// </summary>
    private float lastProjectileTime;
    [SerializeField] 
    private int currentProjectiles; 
    // Seznam pro projektily, které byly vystřeleny a leží na zemi
    private List<GameObject> activeProjectiles = new List<GameObject>();

    // --- PROMĚNNÉ PRO CONTINUOUS MELEE HITBOX ---
    [Header("--- CONTINUOUS MELEE ATTACK SETTINGS (Prefab) ---")]
    [Tooltip("Prefab s Melee Hitboxem, který bude spawnut.")]
    public GameObject meleeHitboxPrefab; 
    /// <summary>
    /// Degrees added to the aim angle; an aim of (1,0) gives a Z rotation of 0 + (-90) = -90.
    /// </summary>
    public float meleeRotationOffset = -90f;
    public float reboundSpeedMultiplier = 1.5f;
    public float meleeSpawnDistance = 0.5f; // Vzdálenost od středu hráče

    public int CurrentProjectiles => currentProjectiles; 
    public int ActiveProjectilesInScene => activeProjectiles.Count; 
    
    /// <summary>
    /// Non-null means a melee attack is in progress; this blocks OnShoot and drives the indicator
    /// override in Update.
    /// </summary>
    private GameObject currentActiveHitbox; // Reference na dynamicky spawnutý hitbox
    private bool meleeButtonIsHeld = false; // Stav tlačítka

    private void Start()
    {
        if (directionIndicator == null)
        {
            // Falls back to a DirectionIndicator in the children; an error is logged if none is
            // found there either.
            directionIndicator = GetComponentInChildren<DirectionIndicator>();
        }
        if (directionIndicator == null)
        {
            Debug.LogError("❓ CHYBA: Chybí reference na DirectionIndicator ve skriptu PlayerAttack!");
        }

        state = GetComponent<PlayerState>();
        playerCollider = GetComponent<Collider2D>(); 
        // Inventory is reset here and not clamped, so startingProjectiles may exceed
        // maxInventoryProjectiles.
        currentProjectiles = startingProjectiles;
        
        // Kontrola klíčových referencí pro melee
        if (meleeHitboxPrefab == null)
        {
            Debug.LogError("❓ CHYBA: Chybí reference na meleeHitboxPrefab!");
        }
    }
    
    private void Update()
    {
        // Destroyed Unity objects compare equal to null, so this drops projectiles destroyed
        // elsewhere and keeps ActiveProjectilesInScene accurate.
        activeProjectiles.RemoveAll(p => p == null);
        
        // --- KONTINUOUS MELEE HITBOX: UPDATE SMĚRU ---
        if (meleeButtonIsHeld && currentActiveHitbox != null)
        {
            Vector2 rawDirection = directionIndicator.GetGlobalLookDirection();
            // Uses the same direction rule as the spawn, so the hitbox keeps following the stick
            // while the button is held.
            Vector2 directionToHit = GetAttackDirection(rawDirection);
            
            // 1. Pozice: Hitbox se posouvá ve směru útoku, na základě `meleeSpawnDistance`
            Vector3 targetPosition = transform.position + (Vector3)directionToHit * meleeSpawnDistance;
            // The hitbox is not parented to the player, so it only follows the player because it
            // is repositioned here; with a distance of 0.5 and aim (0,1) it sits 0.5 units above
            // the player.
            currentActiveHitbox.transform.position = targetPosition;

            // 2. Rotace: Výpočet natočení ve směru útoku
            float angle = Mathf.Atan2(directionToHit.y, directionToHit.x) * Mathf.Rad2Deg + meleeRotationOffset;
            // Example: aim (0,1) gives Atan2 = 90°, and 90 + (-90) gives a rotation of 0.
            currentActiveHitbox.transform.rotation = Quaternion.Euler(0, 0, angle);

            MeleeHitbox hitboxScript = currentActiveHitbox.GetComponent<MeleeHitbox>();
            if (hitboxScript != null)
            {
                // Rebound values are refreshed every frame, so the hitbox always carries the
                // current aim.
                hitboxScript.reboundDirection = directionToHit; 
                hitboxScript.reboundSpeedMultiplier = reboundSpeedMultiplier;
            }
        }
        
        // Zajišťuje, že směrový indikátor je schován, dokud stiskneš melee
        if (directionIndicator != null)
        {
            // Written every frame, so the override turns off on the first Update after the hitbox
            // is destroyed.
            directionIndicator.IsIndicatorOverrideActive = (currentActiveHitbox != null);
        }
    }

    // ----------------------------------------------------
    // --- ČÁST PROJEKTILŮ (SHOOT & COLLECT) ---
    // ----------------------------------------------------
    public void OnShoot(InputAction.CallbackContext context)
    {
        // Zpomalení/zastavení střelby, pokud se provádí melee útok
        if (currentActiveHitbox != null) return;

        // Shooting also requires the indicator to be visible.
        if (directionIndicator == null || !directionIndicator.IsIndicatorVisible) return;

        // Only the performed phase counts, so each press fires at most once. The cooldown is
        // strict: a press exactly at the cooldown boundary is rejected.
        if (context.performed && Time.time > lastProjectileTime + projectileCooldown)
        {
            ShootProjectile();
            // The cooldown restarts even when ShootProjectile returns early for an empty inventory
            // or a missing prefab.
            lastProjectileTime = Time.time;
        }
    }
    
    // ----------------------------------------------------
    // --- ČÁST MELEE ÚTOKU (START/STOP) ---
    // ----------------------------------------------------
    public void OnMeleeAttack(InputAction.CallbackContext context)
    {
        // Spustí se při STISKU tlačítka
        if (context.started)
        {
            meleeButtonIsHeld = true;
            // The started phase fires on press and canceled on release, so the hitbox lives
            // exactly while the button is held.
            TrySpawnMeleeHitbox();
        }
        // Spustí se při UVOLNĚNÍ tlačítka
        else if (context.canceled)
        {
            meleeButtonIsHeld = false;
            TryDestroyMeleeHitbox();
        }
    }

    private void TrySpawnMeleeHitbox()
    {
        // At most one hitbox exists; another press while one is alive does nothing.
        if (currentActiveHitbox == null && meleeHitboxPrefab != null)
        {
            // 1. Výpočet směru a pozice
            Vector2 rawDirection = directionIndicator.GetGlobalLookDirection();
            Vector2 directionToHit = GetAttackDirection(rawDirection);

            // Initial placement only; Update takes over positioning from the next frame.
            Vector3 fixedSpawnPos = transform.position + (Vector3)directionToHit * meleeSpawnDistance;

            // 2. Spawn
            currentActiveHitbox = Instantiate(
                meleeHitboxPrefab, 
                fixedSpawnPos, 
                Quaternion.identity 
            );

            // 3. Získání skriptu a nastavení referencí
            MeleeHitbox hitboxScript = currentActiveHitbox.GetComponent<MeleeHitbox>();
            if (hitboxScript != null)
            {
                hitboxScript.playerTransform = transform;               // Předá hráče
                hitboxScript.attackOwnerCollider = playerCollider;    // Předá Collider pro ignorování fyzického kontaktu
            }
            else 
            {
                Debug.LogError("❓ CHYBA: Na prefabu 'meleeHitboxPrefab' chybí skript MeleeHitbox!");
                // Without MeleeHitbox the instance is removed and the field cleared, so shooting
                // is not left blocked by a broken hitbox.
                Destroy(currentActiveHitbox);
                currentActiveHitbox = null;
            }
        }
    }

    private void TryDestroyMeleeHitbox()
    {
        if (currentActiveHitbox != null)
        {
            Destroy(currentActiveHitbox);
            currentActiveHitbox = null;
        }
    }
    
    // Metody pro sběr a střelbu projektilů
    public void OnCollect(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            CollectProjectiles();
        }
    }

    private void ShootProjectile()
    {
        if (directionIndicator == null || projectilePrefab == null)
        {
            Debug.LogWarning("Nelze střílet: Chybí reference na indikátor nebo Prefab projektilu.");
            return;
        }

        if (currentProjectiles <= 0)
        {
            Debug.Log("❌ Nemáš žádné projektily v inventáři!");
            return;
        }

        // The count is decremented before spawning; if Instantiate fails, the projectile is still
        // spent.
        currentProjectiles--;
        
        Vector2 rawDirection = directionIndicator.GetGlobalLookDirection();
        Vector2 launchDirection = GetAttackDirection(rawDirection);
        
        Vector3 spawnPosition = transform.position + (Vector3)launchDirection * projectileSpawnOffset; 

        GameObject projectileInstance = Instantiate(
            projectilePrefab, 
            spawnPosition, 
            Quaternion.identity
        );
        
        // Tracked so that CollectProjectiles can find it later.
        activeProjectiles.Add(projectileInstance); 

        ProjectileBounce bounceScript = projectileInstance.GetComponent<ProjectileBounce>();
        
        if (bounceScript != null)
        {
            bounceScript.rotationOffset = projectileRotationOffset;
            // The velocity is the unit direction times the speed, for example (1,0) × 15 = (15,0).
            bounceScript.Launch(launchDirection * launchSpeed);
        }
        else
        {
            // The fallback sets the Rigidbody2D velocity directly; projectileRotationOffset is not
            // used on this path.
            Rigidbody2D rb = projectileInstance.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                rb.linearVelocity = launchDirection * launchSpeed; 
            }
        }
        
        Debug.Log($"🎯 Vystřelen projektil! Zbývá {currentProjectiles}.");
    }
    

    private void CollectProjectiles()
    {
        int collectedCount = 0;
        // Removals are gathered separately because removing from activeProjectiles inside its own
        // foreach would throw.
        List<GameObject> projectilesToRemove = new List<GameObject>();

        foreach (GameObject projectile in activeProjectiles)
        {
            if (projectile == null) continue;

            float distance = Vector2.Distance(transform.position, projectile.transform.position);
            
            if (distance <= collectionRadius)
            {
                // Only the value at the start of the loop matters here, because currentProjectiles
                // is not increased until after the loop.
                if (currentProjectiles >= maxInventoryProjectiles)
                {
                    Destroy(projectile); 
                    projectilesToRemove.Add(projectile);
                }
                else
                {
                    projectilesToRemove.Add(projectile);
                    // Example: with 9 held, a cap of 10 and three projectiles in range, all three
                    // are counted; 9 + 3 = 12 is then clamped to 10, so two are lost.
                    collectedCount++;
                    Destroy(projectile); 
                }
            }
        }

        foreach (GameObject p in projectilesToRemove)
        {
            activeProjectiles.Remove(p);
        }

        if (collectedCount > 0)
        {
             currentProjectiles += collectedCount;
             currentProjectiles = Mathf.Clamp(currentProjectiles, 0, maxInventoryProjectiles);
             Debug.Log($"🧲 Sebráno {collectedCount} projektilů.");
        }
    }
    
    // ----------------------------------------------------
    // --- POMOCNÉ METODY PRO VÝPOČET ÚTOKU ---
    // ----------------------------------------------------

    /// <summary>
    /// Pokud je joystick v neutrální pozici, útočí se vodorovně ve směru hráče,
    /// jinak v normalizovaném směru joysticku.
    /// </summary>
    private Vector2 GetAttackDirection(Vector2 rawDirection)
    {
        // Below the indicator's stick threshold, the attack goes horizontally by the sign of
        // localScale.x: a scale of -1 gives (-1,0), and a scale of 0 gives (1,0) because
        // Mathf.Sign(0) is 1.
        if (directionIndicator != null && rawDirection.magnitude < directionIndicator.minStickThreshold)
        {
            // Pokud je joystick v neutrální pozici, útoč ve směru hráče.
            return new Vector2(Mathf.Sign(transform.localScale.x), 0f);
        }

        // Pokud má směr, normalizuj ho.
        return rawDirection.normalized;
    }
    
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        // Shows the collection radius in the editor when the object is selected.
        Gizmos.DrawWireSphere(transform.position, collectionRadius);
    }
}
