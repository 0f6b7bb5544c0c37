/*
 * Holds the action flags that PlayerCombat, PlayerController and PlayerMovement read and set
 * directly.
 */
using UnityEngine;

public class PlayerState : MonoBehaviour
{
    [HideInInspector]
    public bool isAttacking;
    [HideInInspector]
    public bool isSliding;
    [HideInInspector]
    public bool isEvading;
    [HideInInspector]
    public bool isEvadingDown;
    [HideInInspector]
    public bool isFeinting;
    [HideInInspector]
    public bool isKnockedBack;
    [HideInInspector]
    public bool isBlocking;

    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Clears every flag except isBlocking and fires the Idle trigger. It needs Awake to have run
    /// first.
    /// </summary>
    public void ResetAll()
    {
        isAttacking = false;
        isSliding = false;
        isEvading = false;
        isEvadingDown = false;
        isFeinting = false;
        isKnockedBack = false;

        animator.SetTrigger("Idle");
    }
}
