using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using UnityEngine.InputSystem;

/// <summary>
/// Per-player health; damage is moved to the opponent as healing, with invulnerability, knockback,
/// shake and rumble on each hit.
/// </summary>
public class HealthSystem : MonoBehaviour
{
    [Header("Health Settings")]
    public int startingHealth = 20;
    public int maxHealth = 30;

    
    
    [Header("Death & Restart")]
    [Tooltip("Doba v sekundách, než se po smrti ukáže UI.")]
    public float delayBeforeUI = 1f;
    [Tooltip("Objekt (např. Canvas/Panel), který se zapne při smrti.")]
    public GameObject gameOverUI;
    [Tooltip("Doba v sekundách, po které se z Menu přejde do scény po zobrazení UI.")]
    public float restartDelay = 3f;
    
    public float speedAfterHit = 5f;

    [Header("Invulnerability Settings")]
    public int invulnerableLayer = 8;
    public float invulnerabilityDuration = 0.5f;

    
    
    
    [Header("Rumble Settings")]
    [Range(0f, 1f)] public float baseLowFrequency  = 0.3f; // low-freq motor
    [Range(0f, 1f)] public float baseHighFrequency = 0.6f; // high-freq motor
    public float baseDuration = 0.2f;
    public float rumbleMultiplier = 0.05f;

    [Header("Knockback Settings")]
    public float knockbackForce = 8f;
    public float knockbackUpward = 2f;
    public float knockbackDuration = 0.3f;
    

    [SerializeField] private int _currentHealth;
    public int currentHealth
    {
        get => _currentHealth;
        private set => _currentHealth = value;
    }

    [Header("References")]
    public HealthSystem opponent;

    // (aktuální HP, maximální HP, změna)
    public event Action<int, int, int> OnHealthChanged;

    // private components
    private Animator animator;
    private PlayerInput playerInput;
    private Gamepad myGamepad;
    private Rigidbody2D rb;
    private int originalLayer;
    private Coroutine invulnerabilityCoroutine;
    private bool isDead; // Zabrání opakovanému spuštění Die

    void Awake()
    {
        // Set in Awake so the spawner's later changes to gameOverUI and opponent see a valid
        // health value.
        _currentHealth = startingHealth;
        originalLayer = gameObject.layer;

        if (gameOverUI != null)
            gameOverUI.SetActive(false);
    }

    void Start()
    {
        animator    = GetComponent<Animator>();
        playerInput = GetComponent<PlayerInput>();
        rb          = GetComponent<Rigidbody2D>();

        // Subscribers added after Start miss this initial broadcast.
        OnHealthChanged?.Invoke(_currentHealth, maxHealth, 0);

        // Uses the first gamepad paired with this player; keyboard-only players get no rumble.
        if (playerInput != null && playerInput.devices.Count > 0)
        {
            foreach (var device in playerInput.devices)
            {
                if (device is Gamepad gp)
                {
                    myGamepad = gp;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Negative amount is damage, positive is healing; incomingDirection of zero skips knockback.
    /// </summary>
    public void ModifyHealth(int amount, Vector2 incomingDirection = default, bool transferToOpponent = true)
    {
        if (isDead) return;

        bool isDamageNegative = amount < 0;

        // --- OVĚŘENÍ 1: Invulnerability Check pro POŠKOZENÍ ---
        if (isDamageNegative && invulnerabilityCoroutine != null)
            return; 

        int oldHealth = currentHealth;
        // Clamped to 0..maxHealth, e.g. 3 health taking -5 ends at 0 and the event still reports
        // -5 as the change.
        currentHealth = Mathf.Clamp(currentHealth + amount, 0, maxHealth);
        
        if (oldHealth != currentHealth)
            OnHealthChanged?.Invoke(currentHealth, maxHealth, amount);

        // --- Reakce na zranění ---
        if (isDamageNegative)
        {
            // Runs even when health was already 0 and did not change.
            HandleHit(amount, incomingDirection, transferToOpponent);
        }

        if (currentHealth <= 0)
        {
            Die();
        }
    }

    private void HandleHit(int amount, Vector2 incomingDirection, bool transferToOpponent)
    {
        // Zastaví předchozí invulnerability a spustí novou (pokud je to zranění)
        if (invulnerabilityCoroutine != null)
            StopCoroutine(invulnerabilityCoroutine);
        invulnerabilityCoroutine = StartCoroutine(InvulnerabilityCooldown());
        
        // --- LOGIKA: Dynamické Zvýšení HP Baru Opponenta ---
        if (transferToOpponent && opponent != null && opponent.currentHealth < opponent.maxHealth)
        {
            // Zvýší HP opponenta o absolutní hodnotu poškození, ale nepřekročí jeho maxHealth.
            int healAmount = Mathf.Min(Mathf.Abs(amount), opponent.maxHealth - opponent.currentHealth);
            
            // Volání s transferToOpponent = false, aby se zabránilo nekonečné smyčce
            if (healAmount > 0)
                opponent.ModifyHealth(healAmount, Vector2.zero, false);
        }
        
        // 4. TRIGGER ANIMACE (ZASAŽENÍ)
        if (animator != null)
        {
            animator.SetTrigger("Hit");
        }
        
        // 5. Opačná rychlost (Slow-down)
        PlayerMovement playerMovement = GetComponent<PlayerMovement>();
        if (playerMovement != null)
        {
            playerMovement.SetWalkSpeed(speedAfterHit);
        }

        // 6. Screen Shake
        CameraFollow2D cam = FindFirstObjectByType<CameraFollow2D>();
        if (cam != null)
        {
            // Shake grows 0.1 per damage point, reaching full strength at 10 damage.
            float shakeIntensity = Mathf.Clamp01(Mathf.Abs(amount) * 0.1f);
            cam.Shake(shakeIntensity);
        }

        // 7. Kontroler Vibrations (Rumble)
        if (myGamepad != null)
        {
            // With multiplier 0.05, 4 damage gives 0.2, so motors run at 0.06 and 0.12 for 0.2 ×
            // 1.2 = 0.24 s.
            float scaledMotors = Mathf.Clamp01(Mathf.Abs(amount) * rumbleMultiplier);
            StartCoroutine(Rumble(
                myGamepad,
                baseLowFrequency  * scaledMotors,
                baseHighFrequency * scaledMotors,
                baseDuration      * (1f + scaledMotors)
            ));
        }
        
        // FYZIKÁLNÍ KNOCKBACK A PŘERUŠENÍ POHYBU
        if (rb != null) 
        {
            // Knockback použijeme pouze pokud je poškození skutečně ze směru
            if (!incomingDirection.Equals(Vector2.zero)) // Kontrola, zda známe směr útoku
            {
                // --- 1. Deaktivace řízení pohybu (TestPlayerControl.cs) ---
                if (TryGetComponent<TestPlayerControl>(out TestPlayerControl controller))
                {
                    controller.SetKnockbackState(true);
                }

                // --- 2. Fyzikální aplikace Knockbacku ---
                // Vektor pro odrazení: jde opačně k útoku (v -X směru) + nahoru (v +Y směru)
                // Pokud jsou směry 1/-1 pro X, a máme sílu 8, dostaneme 8 nebo -8.
                float xKnockback = -Mathf.Sign(incomingDirection.x) * knockbackForce; 
                
                // Clearing velocity first makes the impulse give the same knockback regardless of
                // current motion.
                rb.linearVelocity = Vector2.zero; // Zastaví hráče
                rb.AddForce(new Vector2(xKnockback, knockbackUpward), ForceMode2D.Impulse);

                StartCoroutine(KnockbackCooldown());
            }
        }
        
        
        // Okamžité přerušení útoku a fíntování při zasažení
        PlayerState state = GetComponent<PlayerState>();
        if (state != null)
        {
            state.isAttacking = false;
            state.isFeinting = false;
        }

        PlayerCombat combat = GetComponent<PlayerCombat>();
        if (combat != null)
        {
            combat.ForceStopCombat();
        }
    }
    
    // --- Metoda pro okamžitou smrt a spuštění události ---
    public void Die()
    {
        // Guards against a second death from repeated hits in the same frame.
        if (isDead) return;

        isDead = true;

        // 1. Zastavení všech aktivních aktivit hráče
        if (rb != null)
        {
            // STRIKTNĚ NASTAVÍ RIGIDBODY NA NULU, aby se hráč nehýbal!
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
        }
        
        // 2. OKAMŽITÉ NASTAVENÍ ANIMACE SMRTI
        if (animator != null)
        {
            // Tato animace se spustí okamžitě po zásahu
            animator.SetTrigger("Die"); 
        }

        // 3. Deaktivuje všechny vstupy a stavy bojujících mechanik
        // Deaktivuje skript, který zpracovává vstupy (pohyb, boj, obrana)
        if (playerInput != null) playerInput.enabled = false;
        
        // Resetuje stav PlayerState
        PlayerState state = GetComponent<PlayerState>();
        if (state != null) state.ResetAll();
        
        // Resetuje PlayerCombat
        PlayerCombat combat = GetComponent<PlayerCombat>();
        if (combat != null) combat.ForceStopCombat();

        // 4. Začne odpočítávání pro UI a restart
        StartCoroutine(RestartSequence());
    }

    // --- Coroutine pro zapnutí UI a opětovné načtení scény ---
    private IEnumerator RestartSequence()
    {
        // 1. ČEKÁNÍ: Používá WaitForSecondsRealtime kvůli nastavení Time.timeScale = 0
        yield return new WaitForSecondsRealtime(delayBeforeUI);

        // 2. ZOBRAZENÍ UI
        if (gameOverUI != null)
            gameOverUI.SetActive(true);

        // 3. ČEKÁNÍ NA RESTART
        yield return new WaitForSecondsRealtime(restartDelay);
        
        // Znovu obnovíme čas pro správnou funkci scény Menu!
        Time.timeScale = 1f; 
        // Timescale restored before the load, since the wait used unscaled time and the Menu scene
        // needs normal time.
        SceneManager.LoadScene("Menu");
    }
    

    // --- INVULNERABILITY Coroutine ---
    private IEnumerator InvulnerabilityCooldown()
    {
        // Layer swap is how invulnerability shows up to physics; collision settings for that layer
        // decide what is ignored.
        gameObject.layer = invulnerableLayer;

        yield return new WaitForSeconds(invulnerabilityDuration);

        gameObject.layer = originalLayer;
        // Clearing the handle is what ends the damage block in ModifyHealth.
        invulnerabilityCoroutine = null;
    }

    public IEnumerator Rumble(Gamepad pad, float low, float high, float duration)
    {
        pad.SetMotorSpeeds(low, high);
        yield return new WaitForSeconds(duration);
        // Motors are forced to zero, so overlapping rumbles stop when the earliest one ends.
        pad.SetMotorSpeeds(0f, 0f);
    }
    
    // --- Doba, kdy je hráč vyřazen ---
    private IEnumerator KnockbackCooldown()
    {
        // Čeká dobu, po kterou se aplikuje odpor k controleru
        yield return new WaitForSeconds(knockbackDuration);
        
        // Zapneme řízení pohybu zpět
        if (TryGetComponent<TestPlayerControl>(out TestPlayerControl controller))
        {
            controller.SetKnockbackState(false);
        }
    }
}
