using UnityEngine;
using System.Collections;

/// <summary>
/// Fighter controller reading legacy Input Manager axes with a per-player prefix, so each input
/// type needs its own "Joystick1"/"Joystick2" prefixed entries.
/// </summary>
public class ControllerPlayerControl : MonoBehaviour
{
    public enum PlayerInputType
    {
        Keyboard,
        Gamepad1, 
        Gamepad2
    }

    public PlayerInputType inputType;

    [Header("Movement Settings")]
    public float walkSpeed = 5f;
    public float jumpForce = 15f;
    public float slideSpeed = 10f;
    public float slideDuration = 0.5f;

    [Header("Components")]
    private Rigidbody2D rb;
    private Animator animator;

    [Header("Ground Check")]
    public Transform groundCheck;
    public float groundCheckRadius = 0.3f;
    public LayerMask groundLayer;
    private bool isGrounded;
    private bool isAttacking = false;
    private bool isSliding = false;
    private bool isEvading = false;
    private int originalLayer;
    private int targetOriginalLayer;

    [Header("Opponent")]
    public Transform opponent;
    [Header("Evade Settings")]
    public GameObject targetToIgnore;
    
    // Prefix for input string, e.g., "Joystick1" or empty for keyboard
    private string inputPrefix = ""; 

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
        originalLayer = gameObject.layer;
        if (targetToIgnore != null)
        {
            targetOriginalLayer = targetToIgnore.layer;
        }
        
        // Set the correct input prefix based on the public enum
        switch (inputType)
        {
            case PlayerInputType.Gamepad1:
                inputPrefix = "Joystick1";
                break;
            case PlayerInputType.Gamepad2:
                inputPrefix = "Joystick2";
                break;
            case PlayerInputType.Keyboard:
            default:
                inputPrefix = ""; // Keyboard uses unprefixed Input Manager entries
                break;
        }
    }

    void Update()
    {
        // Ground Check
        isGrounded = Physics2D.OverlapCircle(groundCheck.position, groundCheckRadius, groundLayer);
        animator.SetBool("IsGrounded", isGrounded);

        // 1. Slide (Fire3)
        if (GetButtonDown("Fire3") && isGrounded && !isSliding && !isAttacking && !isEvading)
        {
            StartCoroutine(Slide());
        }
        
        // 2. Evade (Hop) (Evade)
        if (GetButtonDown("Evade") && isGrounded && !isSliding && !isAttacking && !isEvading)
        {
            // Evading moves both this fighter and targetToIgnore to the "Evade" layer; both are
            // restored only by the EndEvade animation event.
            isEvading = true;
            animator.SetTrigger("Evade");
            gameObject.layer = LayerMask.NameToLayer("Evade"); // Změna na "Evade" layer
            if (targetToIgnore != null)
            {
                // The target's layer is re-read at each evade so EndEvade returns it to what it
                // was just before, unless the target's own evade has it on the Evade layer.
                if (targetToIgnore.layer != LayerMask.NameToLayer("Evade"))
                {
                    targetOriginalLayer = targetToIgnore.layer; // Uložení aktuální layer cíle
                }
                targetToIgnore.layer = LayerMask.NameToLayer("Evade");
            }
        }

        // 3. Attack Down (Fire2)
        if (GetButtonDown("Fire2") && !isAttacking && !isSliding && !isEvading)
        {
            isAttacking = true;
            animator.SetTrigger("AttackDown"); 
        }
        
        // 4. Attack (Fire1)
        if (GetButtonDown("Fire1") && !isAttacking && !isSliding && !isEvading)
        {
            isAttacking = true;
            animator.SetTrigger("Attack");
        }

        // Movement
        if (isAttacking)
        {
            rb.linearVelocity = new Vector2(0, rb.linearVelocity.y); // Zastavení při útoku
            animator.SetFloat("Speed", 0);
        }
        else if (!isSliding && !isEvading)
        {
            float move = GetAxisRaw("Horizontal");
            rb.linearVelocity = new Vector2(move * walkSpeed, rb.linearVelocity.y);
            
            animator.SetFloat("Speed", Mathf.Abs(move));

            // Jump
            if (GetButtonDown("Jump") && isGrounded)
            {
                // Jump sets vertical velocity directly, so jumpForce is a speed, not an impulse.
                rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpForce);
                animator.SetTrigger("Jump");
            }
        }

        // Orientation (Look at opponent)
        if (!isEvading)
        {
            FaceOpponent();
        }
    }
    
    // Funkce pro otočení postavy podle pozice oponenta.
    void FaceOpponent()
    {
        if (opponent == null) return;

        Vector3 newScale = transform.localScale;

        // Pokud je nepřítel vpravo, otočíme se doprava (kladné scale X)
        if (transform.position.x < opponent.position.x)
        {
            newScale.x = Mathf.Abs(newScale.x); // Může být i 1f
        }
        // Pokud je nepřítel vlevo, otočíme se doleva (záporné scale X)
        else
        {
            // Flipping via scale sign keeps the existing magnitude, so scaled sprites keep their
            // size.
            newScale.x = -Mathf.Abs(newScale.x); // Může být i -1f
        }

        // Aplikace nového scale, aby se otočil celý objekt a jeho děti (sprity, hitboxy)
        transform.localScale = newScale;
    }

    // Metoda pro kreslení v Editoru
    void OnDrawGizmosSelected()
    {
        // Zobrazení oblasti kontroly země
        if (groundCheck != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(groundCheck.position, groundCheckRadius);
        }
    }

    // Called by Animation Event at end of attack animation
    public void EndAttack()
    {
        isAttacking = false;
    }
    
    // Called by Animation Event at end of evade animation
    public void EndEvade()
    {
        isEvading = false;
        gameObject.layer = originalLayer; // Návrat layeru na originální
        if (targetToIgnore != null)
        {
            targetToIgnore.layer = targetOriginalLayer; // Návrat originální layer cíle
        }
    }

    IEnumerator Slide()
    {
        isSliding = true;
        animator.SetTrigger("Slide");
        
        // Force velocity in the current facing direction
        float moveInput = GetAxisRaw("Horizontal");
        // With no stick input the slide goes the way the fighter faces.
        float direction = moveInput != 0 ? Mathf.Sign(moveInput) : Mathf.Sign(transform.localScale.x);
        
        rb.linearVelocity = new Vector2(direction * slideSpeed, rb.linearVelocity.y);
        
        // Horizontal velocity is not reapplied during the wait; after slideDuration normal
        // movement overwrites it.
        yield return new WaitForSeconds(slideDuration);
        
        isSliding = false;
    }

    // Helper to get input with correct prefix
    bool GetButtonDown(string buttonName)
    {
        // Manually constructs the input string based on the selected prefix
        return Input.GetButtonDown(inputPrefix + buttonName);
    }

    float GetAxisRaw(string axisName)
    {
        // Manually constructs the input string based on the selected prefix
        return Input.GetAxisRaw(inputPrefix + axisName);
    }
}
