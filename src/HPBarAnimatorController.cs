/*
 * Shows a HealthSystem's current health through an Animator integer and fades the bar's sprite out
 * when health stops changing. InitializeBar subscribes OnHealthUpdate to OnHealthChanged and
 * pushes the current value once; it runs from both OnEnable and Start, and OnDisable unsubscribes.
 * Every health change resets the idle timer and snaps alpha to visibleAlpha, while LateUpdate
 * counts idle time and, after fadeDelay, moves alpha toward hiddenAlpha.
 */
using UnityEngine;

public class HPBarAnimatorController : MonoBehaviour
{
    [Header("References")]
    public HealthSystem playerHealth;
    
    [Header("Animator Settings")]
    public string hpParameterName = "HP";
    
    private Animator animator;
    private SpriteRenderer spriteRenderer;
    
    [Header("Fade Settings")]
    public float fadeDelay = 2f;
    
    public float fadeSpeed = 1f;
    
    [Range(0f, 1f)]
    public float visibleAlpha = 1f;
    
    [Range(0f, 1f)]
    public float hiddenAlpha = 0f;
    
    /// <summary>
    /// Seconds since the last health change or initialization, compared against fadeDelay in
    /// LateUpdate.
    /// </summary>
    private float idleTimer = 0f;
    private bool isVisible = true;
    
    void Awake()
    {
        animator = GetComponent<Animator>();
        spriteRenderer = GetComponent<SpriteRenderer>();
    }
    
    void OnEnable()
    {
        // Když se GameObject znovu zapne, znovu se přihlásíme
        if (playerHealth != null)
        {
            InitializeBar();
        }
    }

    void Start()
    {
        if (spriteRenderer == null)
        {
            Debug.LogError("⚠️ HPBarAnimatorController: Nenalezen SpriteRenderer!");
            enabled = false;
            return;
        }
        
        if (playerHealth == null)
        {
            enabled = false;
            return;
        }
        
        InitializeBar();
    }
    
    void InitializeBar()
    {
        // Odhlásíme se (pro jistotu) a přihlásíme znovu
        playerHealth.OnHealthChanged -= OnHealthUpdate;
        // On the first enable both OnEnable and Start call this, so removing the handler first
        // keeps it subscribed once instead of twice.
        playerHealth.OnHealthChanged += OnHealthUpdate;
        
        // Aktualizujeme
        OnHealthUpdate(playerHealth.currentHealth, playerHealth.maxHealth, 0);
        
        idleTimer = 0f;
        isVisible = true;
        SetAlpha(visibleAlpha);
    }
    
    void OnHealthUpdate(int currentHealth, int maxHealth, int changeAmount)
    {
        // Aktualizuj Animator
        if (animator != null)
        {
            // The parameter receives the absolute health value.
            animator.SetInteger(hpParameterName, currentHealth);
        }
        
        // RESET časovače při změně HP
        idleTimer = 0f;
        isVisible = true;
        SetAlpha(visibleAlpha);
    }
    
    void LateUpdate()
    {
        // Idle timer
        idleTimer += Time.deltaTime;
        
        // Pokud uplynul delay, skryj HP bar
        if (idleTimer >= fadeDelay)
        {
            // Only OnHealthUpdate or InitializeBar sets this back to true.
            isVisible = false;
        }
        
        // Plynulý fade
        float targetAlpha = isVisible ? visibleAlpha : hiddenAlpha;
        float currentAlpha = spriteRenderer.color.a;
        
        if (Mathf.Abs(currentAlpha - targetAlpha) > 0.001f)
        {
            // Použij MoveTowards s fadeSpeed (sekundy za sekundu)
            float newAlpha = Mathf.MoveTowards(currentAlpha, targetAlpha, fadeSpeed * Time.deltaTime);
            // With fadeSpeed 1, visibleAlpha 1 and hiddenAlpha 0, alpha drops by 1 per second, so
            // the bar is gone about one second after the two-second delay.
            SetAlpha(newAlpha);
        }
    }
    
    void OnDisable()
    {
        // Odhlásíme se
        if (playerHealth != null)
        {
            playerHealth.OnHealthChanged -= OnHealthUpdate;
        }
    }
    
    void SetAlpha(float alpha)
    {
        if (spriteRenderer != null)
        {
            Color color = spriteRenderer.color;
            color.a = Mathf.Clamp01(alpha);
            spriteRenderer.color = color;
        }
    }
}
