using UnityEngine;
using System.Collections; // Potřeba pro Coroutines, které řídí časování barev a cooldown

/// <summary>
/// Skript pro odrazovou plošinu. Aktivuje odraz pro hráče, 
/// mění animaci a vizuálně reflektuje dobu nutnou k pozastavení odrazu.
/// </summary>
public class BouncingPlatform : MonoBehaviour
{
    // --- Nastaveni v Inspectoru ---
    [Header("Nastavení Odrazu")]
    [Tooltip("Síla, kterou je hráč odražen směrem nahoru.")]
    public float bounceForce = 15f;

    /// <summary>
    /// The cooldown is waited out in scaled time, so it does not count down while the game is
    /// paused.
    /// </summary>
    [Tooltip("Doba (v sekundách), po kterou platforma nebude odrážet po předchozím odrazu (Cooldown).")]
    public float bounceCooldown = 0.5f;

    [Header("Reference a Stavy")]
    [Tooltip("Layer (vrstva), kterou má hráč. Platforma odrazí jen GameObjekty na tomto layeru.")]
    public LayerMask playerLayer;

    [Header("Vizuální zpětná vazba")]
    [Tooltip("Barva, kterou má platforma, když je PŘIPRAVENA k odrazu.")]
    public Color activeColor = Color.white; 
    [Tooltip("Barva, kterou má platforma, když je NEFUNKČNÍ (na cooldownu).")]
    public Color inactiveColor = Color.red;
    [Tooltip("Rychlost, s jakou se platforma vrací z neaktivní barvy na aktivní (čím vyšší číslo, tím rychlejší přechod).")]
    public float colorFadeSpeed = 5f;

    // --- Interní proměnné ---
    private bool isOnCooldown = false;
    private Animator animator;
    private SpriteRenderer spriteRenderer; 

    // --- Unity Metody ---

    void Start()
    {
        animator = GetComponent<Animator>();
        spriteRenderer = GetComponent<SpriteRenderer>(); 

        // Kontrola, zda má plošina Collider2D (jinak nebude reagovat)
        if (GetComponent<Collider2D>() == null)
        {
            Debug.LogError("⚠️ BouncingPlatform: Chyba! Přidejte komponentu Collider2D.");
            // Disabling the component stops Start and Update, but Unity still sends trigger
            // messages to a disabled MonoBehaviour.
            this.enabled = false;
            return;
        }
        
        if (spriteRenderer == null)
        {
             Debug.LogError("⚠️ BouncingPlatform: Chyba! Přidejte komponentu SpriteRenderer pro barevnou změnu.");
        }
        
        // Nastavení počáteční barvy
        if (spriteRenderer != null)
        {
            // The renderer is optional. Every colour write below is guarded, so a missing one only
            // loses the feedback.
            spriteRenderer.color = activeColor;
        }
    }

    /// <summary>
    /// Metoda volaná, když trigger detekuje kolizi na dané fyzikální vrstvě.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        // Ověříme, zda je detekovaný objekt na požadované fyzikální vrstvě (playerLayer)
        // A zda není plošina momentálně na cooldownu.
        if (((1 << other.gameObject.layer) & playerLayer) > 0 && !isOnCooldown)
        {
            // 1. Zastavíme běžící barevnou korutinu
            StopAllCoroutines(); 

            // 2. Aplikujeme odrazovou sílu
            Rigidbody2D playerRb = other.GetComponentInParent<Rigidbody2D>();

            // A body is found through the parent, so a child collider on the player still works.
            // Without a body there is no bounce and no cooldown.
            if (playerRb != null)
            {
                // Nastavíme vertikální rychlost na nulu před aplikací síly, aby odraz byl konzistentní
                playerRb.linearVelocity = new Vector2(playerRb.linearVelocity.x, 0f); 
                
                // Aplikujeme impuls síly nahoru (Vector2.up * bounceForce)
                playerRb.AddForce(Vector2.up * bounceForce, ForceMode2D.Impulse);

                // 3. Aktivujeme odrazovou animaci
                if (animator != null)
                {
                    // StopAllCoroutines above also ends an unfinished colour fade from the
                    // previous bounce. The new coroutine then restarts from inactiveColor.
                    animator.SetTrigger("Bounce"); // Trigger je automaticky resetován po spuštění animace
                }

                // 4. Spustíme cooldown a vizuální zpětnou vazbu
                StartCoroutine(BounceCooldownCoroutine());
            }
        }
    }
    
    // --- Logika Cooldownu s Barevnou Odezvou ---

    private IEnumerator BounceCooldownCoroutine()
    {
        // This flag is the only gate against re-bouncing. It is cleared before the fade starts, so
        // a bounce can interrupt the fade.
        isOnCooldown = true; // Nastavíme příznak, že cooldown běží

        // 1. Okamžitě nastavíme neaktivní barvu
        if (spriteRenderer != null)
        {
            spriteRenderer.color = inactiveColor;
        }

        // 2. Čekáme definovanou dobu cooldownu (bounceCooldown)
        yield return new WaitForSeconds(bounceCooldown); 

        // 3. Cooldown skončil: Nastavíme, že platforma může opět odrážet
        isOnCooldown = false; 
        
        // --- Plynulý Přechod Zpět do Aktivní Barvy ---
        // Plně interpolujeme barvu z current inactiveColor na defaultní activeColor.
        
        if (spriteRenderer != null)
        {
            Color startColor = spriteRenderer.color; // Zajišťuje, že plynulost navazuje na aktuální barvu (tedy inactiveColor)
            float timer = 0f;
            
            while (timer < 1f)
            {
                // Používá Time.deltaTime k plynulému přechodu barvy
                timer += Time.deltaTime * colorFadeSpeed; 
                // With colorFadeSpeed 5 the fade lasts about 0.2 s. A speed of 0 or less never
                // lets the timer reach 1, so the loop runs until stopped.
                spriteRenderer.color = Color.Lerp(startColor, activeColor, timer);
                yield return null; // Čeká na další snímek
            }
            
            // Ujistíme se, že finální barva je přesně activeColor
            spriteRenderer.color = activeColor; 
        }
    }
}
