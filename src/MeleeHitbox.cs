using UnityEngine;
using System.Collections.Generic;

public class MeleeHitbox : MonoBehaviour
{
    [Header("Damage Settings")]
    [HideInInspector]
    public int damageAmount = 1;
    
    [Header("Rebound Settings")]
    [HideInInspector]
    public Vector2 reboundDirection;
    [HideInInspector]
    public float reboundSpeedMultiplier;

    /// <summary>
    /// Each target is recorded once per activation. The set is cleared in OnEnable and by
    /// ResetHitTargets.
    /// </summary>
    private HashSet<GameObject> targetsHitInThisSwing = new HashSet<GameObject>(); // Potřeba resetovat při každém útoku
    
    [HideInInspector]
    public Collider2D attackOwnerCollider;

    [Header("Internal References (Set by PlayerAttack)")]
    [HideInInspector]
    public Transform playerTransform; // Používáme pro výpočet směru
    
    private Rigidbody2D rb; 


    // ----------------------------------------------
    // UNITY CYKLUS
    // ----------------------------------------------
    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    void OnEnable()
    {
        // Zde se vyčistí záznam VŽDY, když je hitbox zapnut,
        // bez ohledu na to, zda byl spárován s aktivním útokem (pro bezpečnost).
        targetsHitInThisSwing.Clear(); 
        if (rb != null)
        {
            // Clearing velocity stops leftover motion from a previous activation carrying into the
            // new swing.
            rb.linearVelocity = Vector2.zero; 
        }
    }

    void Update()
    {
    }
    
    // --- METODA PRO RESETOVÁNÍ ---
    public void ResetHitTargets()
    {
        targetsHitInThisSwing.Clear();
    }
    
    
    // ----------------------------------------------
    // METODA KOLIZE
    // ----------------------------------------------
    
    void OnTriggerEnter2D(Collider2D other)
    {
        // Kontrola: Nezasáhnout sebe samého
        if (other == attackOwnerCollider)
        {
            // Only the owner's one assigned collider is skipped. Other colliders on the owner
            // still reach the checks below.
            return;
        }

        // Pokud míříme na Projektil, odrazíme ho.
        ProjectileBounce projectile = other.GetComponent<ProjectileBounce>();
        if (projectile != null)
        {
            // Projectiles are checked before health, so an object with both components is only
            // rebounded. A projectile can be rebounded again on every new enter.
            projectile.Rebound(reboundDirection, reboundSpeedMultiplier); 
            return;
        }

        // Pokud jde o cíl se zdravím, zaznamenáme zásah a udělíme poškození.
        HealthSystem health = other.GetComponentInParent<HealthSystem>() ?? other.GetComponent<HealthSystem>();
        if (health != null)
        {
            GameObject targetObject = health.gameObject;
        
            // Zkonroluje, zda nebyl tento objekt již zasažen v rámci toho jednoho útoku.
            if (!targetsHitInThisSwing.Contains(targetObject))
            {
                targetsHitInThisSwing.Add(targetObject);
                // The direction points from the target toward the attacker, so the knockback pushes it away.
                health.ModifyHealth(-damageAmount, (playerTransform.position - targetObject.transform.position).normalized);
            }
        }
    }
}
