using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// Horizontal movement, jumps, wall contact, slides and walk speed changes; PlayerState flags
/// decide when input may move the body.
/// </summary>
public class PlayerMovement : MonoBehaviour
{
    [Header("Movement Settings")]
    [Tooltip("Základní rychlost chůze. Tato hodnota je TRVALE zvýšena platformou.")]
    public float walkSpeed = 5f;

    [Tooltip("Maximální možná hodnota pro walkSpeed, bez ohledu na buffy.")]
    public float maxWalkSpeedLimit = 10f;

    public float jumpForce = 15f;
    public float slideSpeed = 10f;
    public float slideDuration = 0.5f;

    [Header("Jump Settings")]
    [Tooltip("Maximální počet skoků před dotykem země.")]
    public int maxJumps = 2;
    [Tooltip("Poloměr detekce zdi.")]
    public float wallCheckRadius = 0.3f;
    [Tooltip("Síla odrazu od zdi (x: horizontální, y: vertikální).")]
    public Vector2 wallJumpForce = new Vector2(10f, 15f);
    [Tooltip("Doba, po kterou je horizontální kontrola hráče po Wall Jumpu zablokována.")]
    public float wallJumpLockDuration = 0.4f;
    [Tooltip("Maximální vertikální rychlost (dolů) při skluzu po zdi.")]
    public float wallSlideSpeed = 3f;

    [Header("Wall Jump Settings")]
    [Tooltip("Check pro detekci zdi. Měl by být na okraji hráče.")]
    public Transform wallCheck;
    [Tooltip("Vrstva, která se považuje za zeď.")]
    public LayerMask wallLayer;
    [Tooltip("Vrstvy, které NECHCEME brát jako stěnu (odečte se od Wall Layer).")]
    public LayerMask ignoredWallLayer; // Toto je klíčová vrstva pro ignorování

    [Header("Ground Check")]
    public Transform groundCheck;
    public float groundCheckRadius = 0.3f;
    public LayerMask groundLayer;

    [Header("FX")]
    public SlideParticles slideParticles;

    [Header("External Speed Settings")]
    [Tooltip("Rychlost (v jednotkách/sekundu), jakou se externě získaná rychlost snižuje na nulu, když hráč nedává vstup.")]
    public float externalSpeedDeceleration = 20f;

    private Rigidbody2D rb;
    private Animator animator;
    private PlayerState state;

    private Vector2 moveInput;
    private bool isGrounded;
    private bool allowMoveDuringEvade = false;

    private bool isTouchingWall = false;
    private int wallSide = 0;
    private float wallJumpLockTimer = 0f;
    private bool isEnvironmentallySliding = false;

    // --- LOGIKA POČTU SKOKŮ ---
    private int remainingJumps;

    // Proměnné pro dynamický pohyb
    private float currentMaxSpeed;
    private float initialWalkSpeed;
    private const float MIN_MOVE_THRESHOLD = 0.05f;

    /// <summary>
    /// Walk speed to return to when a speed debuff ends; raised by PermanentlyIncreaseWalkSpeed.
    /// </summary>
    private float baseWalkSpeed;
    private bool isDebuffed = false;

    private float baseJumpForce;
    private bool isJumpDebuffed = false;

    // Výchozí měřítko objektu
    private Vector3 originalLocalScale;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
        state = GetComponent<PlayerState>();

        // Inicializace Jump Pointu
        remainingJumps = maxJumps;

        // Inicializace Walk Speed
        currentMaxSpeed = walkSpeed;

        baseWalkSpeed = walkSpeed;

        baseJumpForce = jumpForce;

        initialWalkSpeed = walkSpeed;

        // Inicializace měřítka
        originalLocalScale = transform.localScale;
    }

    /// <summary>
    /// Contacts are sampled at the physics step, so Update reads values that can be one fixed step
    /// old.
    /// </summary>
    private void FixedUpdate()
    {
        CheckGroundContact();
        CheckWallContact();
    }
    private void Update()
    {
        if (groundCheck == null)
        {
            // Logs about once every 60 frames instead of every frame; all movement is skipped
            // until groundCheck is set.
            if (Time.frameCount % 60 == 0)
                Debug.LogError("❌ PlayerMovement: groundCheck NENÍ PŘIŘAZEN!");
            return;
        }

        // The lock timer runs down before HandleMovement reads it, and jump counts reset before
        // any jump input this frame uses them.
        HandleStateTimers();
        HandleJumpResets();
        HandleMovement();
        HandleWallSlide();
    }

    private void HandleStateTimers()
    {
        if (wallJumpLockTimer > 0f)
        {
            wallJumpLockTimer -= Time.deltaTime;
        }
    }

    private void HandleJumpResets()
    {
        // Reset skoků na zemi
        if (isGrounded)
        {
            remainingJumps = maxJumps;
        }
        // Pokud se dotýkáme zdi a jsme ve vzduchu, omezíme skoky (jeden wall jump)
        else if (isTouchingWall && remainingJumps < maxJumps)
        {
            // Touching a wall in the air tops jumps up to maxJumps - 1, but only when at least one
            // has been spent; with maxJumps 2 that gives one more jump.
            remainingJumps = maxJumps - 1;
        }

        animator.SetBool("IsGrounded", isGrounded);
    }

    private void HandleMovement()
    {
        // Aktualizace síly platformou (zde je hodnota trvale zvýšena)
        currentMaxSpeed = walkSpeed;

        // Any of these blocks input steering; the first three are set by other components.
        bool hasMovementLock = state.isAttacking ||
                               state.isSliding ||
                               (state.isEvading && !allowMoveDuringEvade) ||
                               state.isFeinting ||
                               wallJumpLockTimer > 0f ||
                               isEnvironmentallySliding; // Uzamčení Input pohybu, pokud skluzujeme


        if (!hasMovementLock)
        {
            float targetHorizontalInput = moveInput.x;
            float currentHorizontalVelocity = rb.linearVelocity.x;

            // 1. HRÁČ DÁVÁ VSTUP
            if (Mathf.Abs(targetHorizontalInput) > MIN_MOVE_THRESHOLD)
            {
                // Otočení spritu: logika otočení (Vpravo = Kladná, Vlevo = Záporná)
                Vector3 scale = transform.localScale;
                // With input of 0.03 neither branch runs, but the outer check already excludes
                // that range.
                if (targetHorizontalInput > MIN_MOVE_THRESHOLD)
                {
                    scale.x = Mathf.Abs(originalLocalScale.x);
                }
                else if (targetHorizontalInput < -MIN_MOVE_THRESHOLD)
                {
                    scale.x = -Mathf.Abs(originalLocalScale.x);
                }
                transform.localScale = scale;

                // Použijeme rychlost PŘESNĚ podle input vektoru.
                float newHorizontalVelocity = targetHorizontalInput * currentMaxSpeed;

                // Tím se okamžitě ignoruje all externí síla.
                rb.linearVelocity = new Vector2(newHorizontalVelocity, rb.linearVelocity.y);
            }

            // 2. HRÁČ NEDÁVÁ VSTUP A JE TAKÉ POTŘEBA ZPOMALIT EXTERNÍ POHYB
            else if (Mathf.Abs(currentHorizontalVelocity) > MIN_MOVE_THRESHOLD)
            {
                // Pokud je rychlost způsobena vnější silou, postupně ji zpomaluj na nulu.
                float deceleratedVelocity = Mathf.MoveTowards(
                    currentHorizontalVelocity,
                    0f, // Cílová rychlost je 0
                    externalSpeedDeceleration * Time.deltaTime
                );

                rb.linearVelocity = new Vector2(deceleratedVelocity, rb.linearVelocity.y);
            }

            // 3. HRÁČ STOJÍ NA MÍSTĚ A RYCHLOST JE PRAKTICKY NULOVÁ (Zastavení interpolace)
            else
            {
                // Zajistíme, že se rychlost nastaví na 0, když je již téměř nulová, aby se zastavila interpolace.
                rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y); // Nastaví se na přesnou nulu
            }

            animator.SetFloat("Speed", Mathf.Abs(rb.linearVelocity.x));
        }

        else if (!state.isSliding && !isEnvironmentallySliding && wallJumpLockTimer <= 0f)
        {
            // Other locks freeze horizontal motion, but slides and the wall jump keep theirs so
            // their own code can drive velocity.
            rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
            animator.SetFloat("Speed", 0);
        }
    }

    private void HandleWallSlide()
    {
        // Caps fall speed only while falling against a wall in the air; upward speed is untouched.
        if (isTouchingWall && !isGrounded && rb.linearVelocity.y < 0)
        {
            rb.linearVelocity = new Vector2(rb.linearVelocity.x,
                                  Mathf.Max(rb.linearVelocity.y, -wallSlideSpeed));
        }

        // The small threshold keeps the slide animation off while vertical speed is near zero.
        animator.SetBool("WallSliding", isTouchingWall && !isGrounded && rb.linearVelocity.y < -MIN_MOVE_THRESHOLD);
    }

    private void CheckGroundContact()
    {
        if (groundCheck == null) return;

        isGrounded = Physics2D.OverlapCircle(groundCheck.position, groundCheckRadius, groundLayer);
    }

    private void CheckWallContact()
    {
        if (wallCheck == null) return;

        // Použijeme rozdíl maskovaných vrstev.
        LayerMask effectiveWallLayer = wallLayer & ~ignoredWallLayer;

        Vector3 checkPosition = wallCheck.position;

        // Použijeme efektivní vrstvu.
        isTouchingWall = Physics2D.OverlapCircle(checkPosition, wallCheckRadius, effectiveWallLayer);

        if (isTouchingWall)
        {
            // Wall side comes from facing, not from where the hit lies: +1 when facing right and
            // -1 when facing left, provided scale only ever flips sign.
            wallSide = Mathf.RoundToInt(transform.localScale.x / Mathf.Abs(originalLocalScale.x));
        }
        else
        {
            wallSide = 0;
        }
    }

    // --- INPUT HANDLERY ---

    public void OnMove(InputAction.CallbackContext context)
    {
        moveInput = context.ReadValue<Vector2>();
    }

    public void OnJump(InputAction.CallbackContext context)
    {
        if (context.performed && !state.isAttacking && !state.isSliding && !isEnvironmentallySliding)
        {
            // 1. Wall Jump (pokud dotýkáme zdi a nejsme na zemi)
            if (isTouchingWall && !isGrounded)
            {
                // Odraz vlevo/vpravo
                rb.linearVelocity = new Vector2(-wallSide * wallJumpForce.x, wallJumpForce.y);

                // A wall jump spends no normal jump charge, and the lock timer then blocks
                // steering for wallJumpLockDuration.
                remainingJumps = maxJumps - 1;
                wallJumpLockTimer = wallJumpLockDuration;

                animator.SetTrigger("Jump");
                Debug.Log("✅ Wall Jump proveden!");
            }
            // 2. Standardní/Double Jump
            else if (remainingJumps > 0)
            {
                rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpForce);

                remainingJumps -= 1;
                animator.SetTrigger("Jump");
            }
        }
    }

    public void OnSlide(InputAction.CallbackContext context)
    {
        // Skluz nelze aktivovat, pokud probíhá Environmentální Skluz
        if (context.performed && isGrounded && !state.isSliding && !state.isAttacking && !isEnvironmentallySliding)
        {
            StartCoroutine(SlideRoutine());
        }
    }

    private IEnumerator SlideRoutine()
    {
        state.isSliding = true;
        animator.SetTrigger("Slide");

        if (slideParticles != null)
        {
            Vector3 spawnPos = transform.position + Vector3.up * 0.2f;
            slideParticles.PlaySlideEffect(spawnPos);
        }


        // With no horizontal input the slide goes the way the sprite faces.
        float dir = moveInput.x != 0
            ? Mathf.Sign(moveInput.x)
            : Mathf.Sign(transform.localScale.x);

        float elapsed = 0f;
        while (elapsed < slideDuration)
        {
            // Velocity is reapplied each frame so input handling, skipped while isSliding, cannot
            // override it.
            rb.linearVelocity = new Vector2(dir * slideSpeed, rb.linearVelocity.y);
            elapsed += Time.deltaTime;
            yield return null;
        }

        // The flag clears before speed is zeroed, so the next Update sees no lock.
        state.isSliding = false;

        rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);

    }

    // --- MANAGEMENT PŘEPÍNAČŮ ---

    public void SetEvadeMovement(bool allowed)
    {
        allowMoveDuringEvade = allowed;
    }

    /// <summary>
    /// Nastaví, zda je hráč v režimu Environmentálního Skluzu.
    /// </summary>
    public void SetEnvironmentallySliding(bool isSliding)
    {
        isEnvironmentallySliding = isSliding;

        // Při dokončení resetujeme rychlost, aby se neposunul pomocí dozvuku Input pohybu.
        if (!isSliding && rb != null)
        {
            // Nastaví pouze X rychlost, Y rychlost je řízena gravitací.
            rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
        }
    }

    public void SetSlidingAnimationState(bool isSliding)
    {
        if (animator == null) return;

        if (isSliding)
        {
            // Nastavíme trigger 'Slide', aby se spustila animace.
            animator.SetTrigger("Slide");
        }
        else
        {
            animator.ResetTrigger("Slide"); // Pojistka
        }
    }

    // Nastaví dočasný debuff síly skoku, pokud je nová hodnota NIŽŠÍ.
    public void SetJumpForceDebuff(float newForce)
    {
        // Base force is captured only on the first debuff, so stacked debuffs never store a
        // debuffed value as base.
        if (!isJumpDebuffed)
        {
            // Uložíme aktuální (nedebuffovanou) hodnotu.
            baseJumpForce = jumpForce;
            isJumpDebuffed = true;
        }

        // Debuff NASTAVÍ se na minimální rychlost (stará se, aby se nesundala).
        jumpForce = Mathf.Min(newForce, baseJumpForce);
        Debug.Log($"✅ [Jump Debuff] Síla skoku omezena na: {jumpForce:F2}");
    }

    // Odstraní debuff.
    public void RemoveJumpForceDebuff()
    {
        if (isJumpDebuffed)
        {
            jumpForce = baseJumpForce;
            isJumpDebuffed = false;
            Debug.Log($"✅ [Jump Debuff] Síla skoku vrácena na původní: {jumpForce:F2}");
        }
    }
    public void SetWalkSpeed(float newSpeed)
    {

        // Clears the debuff flag, so a later RemoveSpeedDebuff does nothing, and this speed stays
        // until another call.
        isDebuffed = false;

        // Debuff NASTAVÍ se na minimální rychlost (stará se, aby se nesundala).
        walkSpeed = Mathf.Min(newSpeed, baseWalkSpeed);

        // OKAMŽITÉ ODRAZENÍ: Nastaví se i aktuální dynamická rychlost na snížené walkSpeed.
        currentMaxSpeed = walkSpeed;

        Debug.Log($"✅ [SetSpeed] Rychlost chůze manuálně nastavena na: {walkSpeed:F2}");
    }

    public void SetSpeedDebuff(float slowSpeed)
    {
        // Uložíme aktuální (nedebuffovanou) hodnotu, pouze pokud jsme ještě v nebuffovaném stavu
        if (!isDebuffed)
        {
            baseWalkSpeed = walkSpeed;
            isDebuffed = true;
        }

        // Debuff se aplikuje pouze pokud je slowSpeed NIŽŠÍ než aktuální walkSpeed
        walkSpeed = Mathf.Min(slowSpeed, baseWalkSpeed);

        // Nastavíme currentMaxSpeed, aby Update() okamžitě respektoval debuff
        currentMaxSpeed = walkSpeed;

        Debug.Log($"✅ [Debuff] Rychlost omezena na: {walkSpeed:F2}");
    }

    public void RemoveSpeedDebuff()
    {
        // Debuff se odstraní pouze, pokud je isDebuffed true
        if (isDebuffed)
        {
            // Vrací walkSpeed na uloženou hodnotu (která mohla mezitím být navýšena buffem)
            walkSpeed = baseWalkSpeed;
            currentMaxSpeed = walkSpeed; // Okamžitý návrat

            // Vizuální stabilita proti klouzání: Okamžité zastavení pohybu
            isDebuffed = false;
            rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
            Debug.Log($"✅ [Debuff] Rychlost vrácena na původní: {walkSpeed:F2}");
        }
    }

    /// <summary>
    /// The argument is never read; each call adds exactly 1 to walkSpeed.
    /// </summary>
    public void PermanentlyIncreaseWalkSpeed(float ignoredAmount)
    {
        // Hodnota navýšení, kterou chceme (+1)
        float amountToAdd = 1f;

        // 1. Aplikujeme zvýšení na aktuální, nebuffovanou rychlost. (Tato hodnota je důležitá pro pohyb)
        float newWalkSpeed = (isDebuffed ? baseWalkSpeed : walkSpeed) + amountToAdd;

        // 2. Uložíme zvýšenou hodnotu do základu pro trvalost.
        baseWalkSpeed = newWalkSpeed;

        // 3. OMEZENÍ: Aplikujeme maximální limit platformy.
        if (baseWalkSpeed > maxWalkSpeedLimit)
        {
            // With limit 10, walkSpeed 9.5 gives 10.5, clamped to 10.
            baseWalkSpeed = maxWalkSpeedLimit;
        }

        // 4. Pokud nejsme zasaženi debuffem, okamžitě aplikujeme novou rychlost.
        if (!isDebuffed)
        {
            // While debuffed only the base changes; the raise shows up when RemoveSpeedDebuff
            // restores it.
            walkSpeed = baseWalkSpeed;
            currentMaxSpeed = baseWalkSpeed;
        }

        Debug.Log($"✅ [Rychlost] Boost +1. Aktuální základ: {baseWalkSpeed}");
    }

    // Vrací rychlost na počáteční hodnotu.
    public void ResetSpeed()
    {
        // Drops every boost and debuff back to the speed read in Awake.
        baseWalkSpeed = initialWalkSpeed; // Vrací hodnotu na počáteční
        walkSpeed = initialWalkSpeed;     // Vrací aktuální pohyb
        currentMaxSpeed = initialWalkSpeed;
        isDebuffed = false; // Zajistí, že nebude platit debuff

        // Vizuální stabilita
        rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
        Debug.Log($"✅ [Rychlost] Rychlost byla resetována na původní hodnotu: {walkSpeed:F2}");
    }

    // Vizualizace kolizí v editoru (Gizmos)
    private void OnDrawGizmosSelected()
    {
        if (groundCheck != null)
        {
            // Red means a ground contact was found.
            Gizmos.color = isGrounded ? Color.red : Color.white;
            Gizmos.DrawWireSphere(groundCheck.position, groundCheckRadius);
        }
        if (wallCheck != null)
        {
            Gizmos.color = isTouchingWall ? Color.yellow : Color.cyan;
            Gizmos.DrawWireSphere(wallCheck.position, wallCheckRadius);
        }
    }
}
