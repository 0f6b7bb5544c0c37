using UnityEngine;

// Vyžaduje Collider2D, který se ve Start nastaví jako pevná kolize (NON-TRIGGER)
[RequireComponent(typeof(Collider2D))]
public class SlidingPlatform : MonoBehaviour
{
    [Header("Sliding Settings")]
    [Tooltip("Intenzita síly, kterou svah aplikuje na hráče. Nastavte vyšší pro strmé svahy.")]
    public float slideForceIntensity = 10f;
    [Tooltip("Maximální úhel (ve stupních), při kterém platforma neurychluje.")]
    public float minSlidingAngle = 5f; 

    [Header("Permanent Speed Boost Settings")]
    [Tooltip("Minimální čas (v sekundách), po který musí hráč klouzat, aby získal boost.")]
    public float minSlideTimeForBoost = 1.0f; 
    [Tooltip("Velikost TRVALÉHO zvýšení maximální rychlosti chůze po boostu. (Např. 5f)")]
    public float speedBoostAmount = 5f; 

    [Tooltip("Layer hráče (nebo jiných pohybujících se objektů), které chcete ovlivnit.")]
    public LayerMask targetLayer;

    private Rigidbody2D playerRb;
    /// <summary>
    /// Cached from the first matching collider and kept until that body leaves, so one platform
    /// tracks one player at a time.
    /// </summary>
    private PlayerMovement playerMovement; // Reference na skript pro ovládání pohybu
    private float currentSurfaceAngle = 0f;
    private Vector2 currentSlideDirection = Vector2.zero;
    private float slideTimer = 0f;
    private bool boostAppliedInThisCollision = false;

    // Sleduje, zda je animace "Sliding_environ" aktuálně aktivní
    private bool isPlayerSlidingAnimationActive = false; 

    void Start()
    {
        // Tohle je vstupní kontrola pro váš kolizní svah
        GetComponent<Collider2D>().isTrigger = false; 
        Debug.Log($"[SlidingPlatform] Platforma: {gameObject.name} je nastavena jako PEVNÁ KOLIZE (NON-TRIGGER).");
    }
    
    void OnCollisionStay2D(Collision2D collision)
    {
        // 1. FILTR VRSTVY
        if (((1 << collision.gameObject.layer) & targetLayer.value) == 0)
        {
            // Pokud hráč byl na svahu (animace je aktivní), a nyní se dotkl jiného objektu, vypneme environ
            if (isPlayerSlidingAnimationActive && playerMovement != null)
            {
                 // Vypnutí environmentálního režimu
                playerMovement.SetEnvironmentallySliding(false);
                // Vypnutí animace
                playerMovement.SetSlidingAnimationState(false);
                isPlayerSlidingAnimationActive = false;
            }
            return;
        }

        Rigidbody2D rb = collision.rigidbody;
        // Only the body already on the platform is tracked until it leaves.
        if (rb == null || (playerRb != null && rb != playerRb)) return;


        // 2. Získání PlayerMovement, pokud ho ještě nemáme
        if (playerMovement == null)
        {
            playerMovement = collision.gameObject.GetComponent<PlayerMovement>();
            if (playerMovement == null) return; // Hráč nemá příslušný skript
        }
        
        playerRb = rb;
        // Only the first contact point is used; with several contacts the normal depends on which
        // Unity reports first.
        ContactPoint2D contact = collision.GetContact(0);
        Vector2 normal = contact.normal;
        
        // Výpočet úhlu
        currentSurfaceAngle = Vector2.Angle(Vector2.right, normal);

        // Klouzání probíhá, pokud je úhel dostatečně vychýlen od horizontály (90 stupňů)
        if (Mathf.Abs(currentSurfaceAngle - 90f) >= minSlidingAngle)
        {
            // 2.1. ZAPNUTÍ SVAH/KLOUZAJÍCÍ ANIMACE A RYCHLOSTI
            playerMovement.SetEnvironmentallySliding(true); 
            
            // Zapnutí animace POUZE, pokud ještě nebyla zapnuta
            if (!isPlayerSlidingAnimationActive)
            {
                playerMovement.SetSlidingAnimationState(true); 
                isPlayerSlidingAnimationActive = true;
            }

            // 3. PROJEKČNÍ LOGIKA: Kalkulace INTELIGENTNÍ směru klouzání
            Vector2 tangentA = new Vector2(-normal.y, normal.x).normalized; 
            Vector2 tangentB = new Vector2(normal.y, -normal.x).normalized; 
            Vector2 gravityDir = Physics2D.gravity.normalized;
            
            // Porovnání, který směr se víc blíží směru gravitace (dolů)
            if (Vector2.Dot(tangentA, gravityDir) > Vector2.Dot(tangentB, gravityDir))
            {
                currentSlideDirection = tangentA;
            }
            else
            {
                currentSlideDirection = tangentB;
            }
            
            // Aplikace síly
            float dotProductMagnitude = Vector2.Dot(currentSlideDirection, gravityDir);
            Vector2 slideForceVector = currentSlideDirection * slideForceIntensity * dotProductMagnitude;
            rb.AddForce(slideForceVector, ForceMode2D.Force);

            // Aplikace PERMANENTNÍHO speed boostu s časovačem
            if (!boostAppliedInThisCollision)
            {
                // Time.deltaTime inside a physics callback is the fixed step, so this accumulates
                // seconds spent on the slope.
                slideTimer += Time.deltaTime;
                
                if (slideTimer >= minSlideTimeForBoost)
                {
                    // 3.1. APLIKACE PERMANENTNÍHO ZVÝŠENÍ RYCHLOSTI
                    playerMovement.PermanentlyIncreaseWalkSpeed(speedBoostAmount);
                    
                    boostAppliedInThisCollision = true;
                    Debug.Log($"✅ Boost aplikován: {speedBoostAmount}. Pro příští boost je třeba opustit platformu.");
                }
            }
            
        }
        else
        {
            // Znovu nastaví PŘESNĚ nulový vektor, když je úhel malý
            currentSlideDirection = Vector2.zero;
            
            // Konec klouzání ze svahu. Nastavíme na false jako pojistku
            playerMovement.SetEnvironmentallySliding(false);
            
            // Vypnutí animace POUZE, pokud byla zapnuta
            if (isPlayerSlidingAnimationActive)
            {
                playerMovement.SetSlidingAnimationState(false);
                isPlayerSlidingAnimationActive = false;
            }

            // Standing on a flat part resets the timer, so the required slide time must be
            // continuous.
            slideTimer = 0f; 
        }
    }

    /// <summary>
    /// Only the cached player's rigidbody clears state; exits from other bodies leave the slide
    /// running.
    /// </summary>
    void OnCollisionExit2D(Collision2D collision)
    {
        // Pokud opouštíme kontakt s hráčem, bezpečně ukončíme všechny stavy.
        if (collision.rigidbody == playerRb)
        {
            if (playerMovement != null)
            {
                // Nastavíme environmentální příznak na false jako první
                playerMovement.SetEnvironmentallySliding(false);

                // Vypnutí animace
                playerMovement.SetSlidingAnimationState(false);
                isPlayerSlidingAnimationActive = false;
            }
            
            playerRb = null;
            playerMovement = null;
            currentSlideDirection = Vector2.zero;
            slideTimer = 0f;
            boostAppliedInThisCollision = false;
        }
    }
} // Konec SlidingPlatform
