/*
 * Drives a 2D fighter from Input System callbacks for movement, jumping, attacks, feints, evades
 * and slides. Each action sets a flag that blocks the others until something clears it: an
 * animation event (EndAttack, EndFeint, EndEvade, EndEvadeDown), a coroutine, or the watchdog in
 * Update. Update sets velocity from these flags and turns the player toward targetToIgnore. Evades
 * switch off collisions between this object's layer and the opponent's layer until the evade ends.
 * SetKnockbackState, called by SwordHitbox after a clash, pauses all of Update while it is true.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class TestPlayerControl : MonoBehaviour
{
    [Header("Movement Settings")]
    public float walkSpeed = 5f;
    public float jumpForce = 15f;
    public float slideSpeed = 10f;
    public float slideDuration = 0.5f;

    [Header("Slide Effect (Grass)")]
    public ParticleSystem slideGrassEffect;

    [Header("Components")]
    private Rigidbody2D rb;
    private Animator animator;
    private Collider2D playerCollider;

    [Header("Ground Check")]
    public Transform groundCheck;
    public float groundCheckRadius = 0.3f;
    public LayerMask groundLayer;
    private bool isGrounded;

    private bool isAttacking;
    private bool isSliding;
    private bool isEvading;
    private bool isEvadingDown;
    private bool isFeinting;
    private bool isKnockedBack; // knockback stav po clashi

    [Header("Opponent")]
    public GameObject targetToIgnore; // Hráč se kterým se má ignorovat kolize
    private Collider2D targetCollider; // Collider nepřítele
    /// <summary>
    /// Any run of action flags lasting longer than this many seconds is treated as stuck, and
    /// Update clears it with ResetAllStates.
    /// </summary>
    private float actionTimeout = 1.5f; // maximální doba akce, než se stav resetuje

    private Vector2 moveInput;
    private Coroutine evadeCoroutine;
    private float actionTimer;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
        playerCollider = GetComponentInChildren<Collider2D>();

        if (playerCollider == null)
            Debug.LogError("⚠️ Player collider nenalezen!");

        if (targetToIgnore != null)
        {
            targetCollider = targetToIgnore.GetComponentInChildren<Collider2D>();
            if (targetCollider == null)
                Debug.LogError("⚠️ Target collider nenalezen!");
        }

        if (slideGrassEffect != null)
            slideGrassEffect.Stop();
    }

    void Update()
    {
        // Returning here skips the watchdog, the ground check and the velocity writes, so the
        // clash impulse is not replaced by walking input; isGrounded keeps its last value.
        if (isKnockedBack)
            return; // ignorovat Update pokud je hráč v knockbacku

        // Timer pro reset akce
        if (isAttacking || isSliding || isEvading || isFeinting || isEvadingDown)
        {
            // The timer only returns to zero on a frame with no action flag set. At 60 fps, with
            // deltaTime about 0.0167, it passes 1.5 after roughly 90 frames.
            actionTimer += Time.deltaTime;
            if (actionTimer > actionTimeout)
            {
                Debug.LogWarning("⚠️ Reset kvůli zaseknutí akce!");
                ResetAllStates();
            }
        }
        else
        {
            actionTimer = 0f;
        }

        // Kontrola země
        isGrounded = Physics2D.OverlapCircle(groundCheck.position, groundCheckRadius, groundLayer);
        animator.SetBool("IsGrounded", isGrounded);

        // A downward evade holds horizontal speed at zero and returns early, so the walking and
        // facing steps below are skipped.
        if (isEvadingDown)
        {
            rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
            animator.SetFloat("Speed", 0f);
            return;
        }

        // Walking speed is applied only when no action is active. A slide keeps the velocity that
        // SlideCoroutine set.
        if (!isAttacking && !isSliding && !isEvading && !isFeinting)
        {
            rb.linearVelocity = new Vector2(moveInput.x * walkSpeed, rb.linearVelocity.y);
            animator.SetFloat("Speed", Mathf.Abs(moveInput.x));
        }

        if (isAttacking || isFeinting)
        {
            rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
            animator.SetFloat("Speed", 0f);
        }

        // Facing is frozen during a sideways evade. The sign of localScale.x also serves as the
        // fallback slide direction.
        if (!isEvading)
            FaceOpponent();
    }

    private void ResetAllStates()
    {
        // An evade cut off here never gets its animation event, so EndEvade undoes the collision ignore.
        if (isEvading || isEvadingDown)
            EndEvade();
        isAttacking = false;
        isSliding = false;
        isEvading = false;
        isEvadingDown = false;
        isFeinting = false;
        isKnockedBack = false;
        animator.SetTrigger("Idle");
    }

    // Metoda pro SwordHitbox - hráč dostane knockback od clashe
    public void SetKnockbackState(bool state)
    {
        // SwordHitbox sets this to true, then back to false after clashStunDuration, using a
        // coroutine started on this component.
        isKnockedBack = state;

        if (isKnockedBack)
        {
            animator.SetTrigger("Clash");
            Debug.Log("▶️ Trigger: Clash");
        }
        else
        {
            animator.SetTrigger("Idle");
            Debug.Log("▶️ Knockback skončil → Idle");
        }
    }

    // --- INPUT ---
    public void Move(InputAction.CallbackContext context) =>
        moveInput = context.ReadValue<Vector2>();

    public void Jump(InputAction.CallbackContext context)
    {
        // Jumping replaces the vertical speed with jumpForce, so any falling speed is discarded.
        // Grounding is taken from the most recent Update.
        if (context.performed && isGrounded && !isAttacking && !isSliding && !isEvading && !isFeinting && !isEvadingDown)
        {
            rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpForce);
            animator.SetTrigger("Jump");
        }
    }

    public void Attack(InputAction.CallbackContext context)
    {
        if (context.performed && !isAttacking && !isSliding && !isEvading && !isFeinting && !isEvadingDown)
        {
            // The opponent's IsOpponentAttacking also reads this flag while it stays set, until
            // EndAttack or the timeout clears it.
            isAttacking = true;
            animator.SetTrigger("Attack");
        }
    }

    public void AttackDown(InputAction.CallbackContext context)
    {
        if (context.performed && !isAttacking && !isSliding && !isEvading && !isFeinting && !isEvadingDown)
        {
            isAttacking = true;
            animator.SetTrigger("AttackDown");
        }
    }

    public void Feint(InputAction.CallbackContext context)
    {
        if (context.performed && !isAttacking && !isSliding && !isEvading && !isFeinting && !isEvadingDown)
        {
            isFeinting = true;
            animator.SetTrigger("Feint");
        }
    }

    public void FeintDown(InputAction.CallbackContext context)
    {
        if (context.performed && !isAttacking && !isSliding && !isEvading && !isFeinting && !isEvadingDown)
        {
            isFeinting = true;
            animator.SetTrigger("FeintDown");
        }
    }

    public void Evade(InputAction.CallbackContext context)
    {
        if (context.performed && isGrounded && !isAttacking && !isSliding && !isEvading && !isFeinting && !isEvadingDown)
            DoEvadeLogic(false);
    }

    public void EvadeDown(InputAction.CallbackContext context)
    {
        if (context.performed && isGrounded && !isAttacking && !isSliding && !isEvading && !isFeinting && !isEvadingDown)
            DoEvadeLogic(true);
    }

    private void DoEvadeLogic(bool evadeDown)
    {
        // Nastavení stavu
        if (evadeDown) isEvadingDown = true;
        else isEvading = true;

        // Spustíme trigger pro přechod v Animatoru
        animator.SetTrigger(evadeDown ? "EvadeDown" : "Evade");

        // Ignorovat kolizi s nepřítelem během úhybu
        if (targetToIgnore != null)
            Physics2D.IgnoreLayerCollision(gameObject.layer, targetToIgnore.layer, true);

        // Reset coroutine pokud existuje
        if (evadeCoroutine != null) StopCoroutine(evadeCoroutine);
        // Stopping any earlier watcher keeps only one coroutine ending the evade.
        evadeCoroutine = StartCoroutine(CheckOpponentDuringEvade(evadeDown));
    }

    private System.Collections.IEnumerator CheckOpponentDuringEvade(bool evadeDown)
    {
        // If the opponent's isAttacking flag is true on any frame within 0.6 s, the success
        // trigger fires and the coroutine exits. It leaves the evade flag and the collision ignore
        // for the animation's End event or the timeout to clear.
        float evadeDuration = 0.6f;
        float elapsed = 0f;

        while (elapsed < evadeDuration)
        {
            if (IsOpponentAttacking())
            {
                // Nastavíme trigger zůstat v úspěšné verzi
                animator.SetTrigger(evadeDown ? "SuccessfulEvadeDown" : "SuccessfulEvade");
                yield break;
            }

            elapsed += Time.deltaTime;
            yield return null;
        }

        // Konec úhybu → vrátit do Idle
        if (evadeDown) EndEvadeDown();
        else EndEvade();

        animator.SetTrigger("Idle");
    }


    private bool IsOpponentAttacking()
    {
        if (targetToIgnore == null) return false;
        TestPlayerControl opponentControl = targetToIgnore.GetComponent<TestPlayerControl>();
        if (opponentControl == null) return false;
        return opponentControl.isAttacking;
    }

    public void Slide(InputAction.CallbackContext context)
    {
        if (context.performed && isGrounded && !isSliding && !isAttacking && !isEvading && !isFeinting && !isEvadingDown)
            StartCoroutine(SlideCoroutine());
    }

    private System.Collections.IEnumerator SlideCoroutine()
    {
        isSliding = true;
        animator.SetTrigger("Slide");

        if (slideGrassEffect != null)
            slideGrassEffect.Play();

        // Direction comes from the input sign, or from the facing sign when there is no input. For
        // example, moveInput.x = -0.3 gives -1, which sets the speed to -10. The velocity is set
        // only once, and Update leaves it alone while isSliding is true.
        float dir = moveInput.x != 0 ? Mathf.Sign(moveInput.x) : Mathf.Sign(transform.localScale.x);
        rb.linearVelocity = new Vector2(dir * slideSpeed, rb.linearVelocity.y);

        yield return new WaitForSeconds(slideDuration);

        isSliding = false;

        if (slideGrassEffect != null)
            slideGrassEffect.Stop();
    }

    // Animation Events
    public void EndAttack() => isAttacking = false;
    public void EndFeint() => isFeinting = false;
    /// <summary>
    /// Animation event, also called by ResetAllStates and CheckOpponentDuringEvade. It clears only
    /// the sideways flag, while both variants turn layer collision back on.
    /// </summary>
    public void EndEvade()
    {
        isEvading = false;
        if (targetToIgnore != null)
            Physics2D.IgnoreLayerCollision(gameObject.layer, targetToIgnore.layer, false);
    }
    public void EndEvadeDown()
    {
        isEvadingDown = false;
        if (targetToIgnore != null)
            Physics2D.IgnoreLayerCollision(gameObject.layer, targetToIgnore.layer, false);
    }

    private void FaceOpponent()
    {
        // Unity's bool conversion also treats a destroyed target as missing.
        if (!targetToIgnore) return;

        Vector3 scale = transform.localScale;
        // Scale x becomes positive when the opponent is to the right and negative otherwise,
        // keeping its size. For example, 1.5 becomes -1.5 once this player passes to the right of
        // the opponent.
        scale.x = transform.position.x < targetToIgnore.transform.position.x
            ? Mathf.Abs(scale.x)
            : -Mathf.Abs(scale.x);
        transform.localScale = scale;
    }

    /// <summary>
    /// Draws the ground-check circle in the editor when the object is selected, to help tune
    /// groundCheckRadius.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (groundCheck != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(groundCheck.position, groundCheckRadius);
        }
    }
}
