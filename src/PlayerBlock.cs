/*
 * Starts a block from the Block input action when no other action flag in the shared PlayerState
 * is set, and enables the block collider for it. The block ends only when EndBlock is called.
 * While blocking, a trigger contact with an active sword ends the opponent's attack and sets its
 * Slide trigger.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerBlock : MonoBehaviour
{
    [Header("References")]
    public Animator animator;
    public PlayerState state;      // drag your PlayerState component here
    public Collider2D blockCollider; // collider for block, initially disabled

    void Awake()
    {
        // Auto-get components if not set
        if (animator == null)
            animator = GetComponent<Animator>();
        if (state == null)
            state = GetComponent<PlayerState>();
        // The block collider stays off except between Block and EndBlock.
        if (blockCollider != null)
            blockCollider.enabled = false;
    }
    
    public void Block(InputAction.CallbackContext ctx)
    {
        if (ctx.performed 
            && !state.isBlocking 
            && !state.isAttacking 
            && !state.isSliding 
            && !state.isEvading)
        {
            state.isBlocking = true;
            animator.SetTrigger("Block");
            if (blockCollider != null)
                blockCollider.enabled = true;
        }
    }
    
    /// <summary>
    /// Within this class, this is the only place that clears isBlocking and turns the block
    /// collider back off.
    /// </summary>
    public void EndBlock()
    {
        state.isBlocking = false;
        if (blockCollider != null)
            blockCollider.enabled = false;
        animator.ResetTrigger("Block");
        Debug.Log($"{name}: Blokování ukončeno Animation Eventem. Akce ODEMČENY.");
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Tato metoda slouží jako finální pojistka, pokud se animační event opozdí.
        if (!state.isBlocking) return;

        var sword     = other.GetComponentInChildren<SwordSparkleController>();
        var enemyCombat = other.GetComponentInParent<PlayerCombat>();

        // IsActive is true only between TriggerSparkle and HideSparkle, which by default is within
        // 0.2 s of the sparkle starting.
        if (sword != null && sword.IsActive() && enemyCombat != null)
        {
            Debug.Log($"{name} zablokoval útok {other.name}");

            var enemyAnim = enemyCombat.GetComponent<Animator>();
            if (enemyAnim != null)
                enemyAnim.SetTrigger("Slide");

            // Ends the opponent's attack after its Slide trigger has been set.
            enemyCombat.EndAttack();
        }
    }
}
