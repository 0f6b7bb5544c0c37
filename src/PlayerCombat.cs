/*
 * Turns Input System callbacks into combat actions. Each handler runs only in the performed phase
 * and checks the shared PlayerState flags. It then sets its flag, fires the matching Animator
 * trigger and, unless the inspector toggle allows movement, zeroes horizontal velocity. EndAttack,
 * EndFeint or ForceStopCombat clear the flags again.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class PlayerCombat : MonoBehaviour
{
    [Header("Combat Settings")]
    [Tooltip("Pokud je vypnuto, hrac se pri utoku zastavi.")]
    public bool canMoveDuringAttack = false;

    [Tooltip("Pokud je vypnuto, hrac se pri feintu zastavi.")]
    public bool canMoveDuringFeint = false;

    [Header("References")]
    public SetBoxCollider swordColliderControl;

    private Animator animator;
    private PlayerState state;
    private Rigidbody2D rb;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        state = GetComponent<PlayerState>();
        rb = GetComponent<Rigidbody2D>();

        // If the inspector reference is left empty, the first SetBoxCollider found on this object
        // or its children is used.
        if (swordColliderControl == null)
        {
            swordColliderControl = GetComponentInChildren<SetBoxCollider>();
        }
    }

    public void Attack(InputAction.CallbackContext ctx)
    {
        // A new attack is refused while one is running or during a slide.
        if (ctx.performed && !state.isAttacking && !state.isSliding)
        {
            state.isAttacking = true;
            animator.SetTrigger("Attack");

            if (!canMoveDuringAttack && rb != null)
            {
                // Only x is zeroed, so an airborne attack keeps falling or rising.
                rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
            }
        }
    }

    public void AttackDown(InputAction.CallbackContext ctx)
    {
        if (ctx.performed && !state.isAttacking && !state.isSliding)
        {
            state.isAttacking = true;
            animator.SetTrigger("AttackDown");

            if (!canMoveDuringAttack && rb != null)
            {
                rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
            }
        }
    }

    public void Feint(InputAction.CallbackContext ctx)
    {
        // A feint is blocked only by attacking. It ignores sliding and an ongoing feint, so
        // pressing again retriggers it.
        if (ctx.performed && !state.isAttacking)
        {
            state.isFeinting = true;
            animator.SetTrigger("Feint");

            if (!canMoveDuringFeint && rb != null)
            {
                rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
            }
        }
    }

    public void FeintDown(InputAction.CallbackContext ctx)
    {
        if (ctx.performed && !state.isAttacking)
        {
            state.isFeinting = true;
            animator.SetTrigger("FeintDown");

            if (!canMoveDuringFeint && rb != null)
            {
                rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
            }
        }
    }

    /// <summary>
    /// Nothing in this file calls these. Until one runs, isAttacking stays true and every later
    /// attack and jump is refused.
    /// </summary>
    public void EndAttack() => state.isAttacking = false;
    public void EndFeint() => state.isFeinting = false;

    /// <summary>
    /// Clears both flags at once without touching the Animator.
    /// </summary>
    public void ForceStopCombat()
    {
        state.isAttacking = false;
        state.isFeinting = false;

        if (swordColliderControl != null)
        {
            swordColliderControl.DisableCollider();
        }
        else
        {
            Debug.LogError("Chybí odkaz na SwordColliderControl ve skriptu PlayerCombat!");
        }
    }
}
