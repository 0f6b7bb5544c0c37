/*
 * Runs every physics step. It finds non-trigger colliders on pushableLayers inside an axis-aligned
 * box at this object's position, skipping this object itself. Each one that has a Rigidbody2D is
 * moved pushStrength directly away from this object's position, unless its Animator's base layer
 * is in the "PostavaEvade" state.
 */
using UnityEngine;

public class UnstuckPush : MonoBehaviour
{
    [Header("Detekce a Síla")]
    public LayerMask pushableLayers;
    public float pushStrength = 0.1f;
    public Vector2 boxSize = new Vector2(1f, 1f);
    void FixedUpdate()
    {
        // detect what is inside hitbox
        Collider2D[] hits = Physics2D.OverlapBoxAll(
            transform.position,
            boxSize,
            0f,
            pushableLayers
        );

        foreach (Collider2D hit in hits)
        {
            // Ignore trigger colliders
            if (hit.isTrigger)
                continue;
            
            // Ignore self-collider
            if (hit.gameObject == gameObject)
                continue;
            
            Rigidbody2D hitRb = hit.GetComponent<Rigidbody2D>();
            Animator anim = hit.GetComponent<Animator>();
            
            // Ignore if no rigidbody
            if (hitRb == null)
                continue;
            
            //Ignore if enemy is in "PostavaEvade" state
            if (anim != null)
            {
                AnimatorStateInfo animatorState = anim.GetCurrentAnimatorStateInfo(0);
                
                if (animatorState.IsName("PostavaEvade"))
                    continue;
            }
            
            // Calc. push direction
            Vector2 movementDir = (hit.transform.position - transform.position).normalized;
            // The push is a fixed distance per physics step. For example, 0.1 at 50 steps per
            // second is 5 units per second. If the two centres coincide, the direction is zero and
            // the body does not move.
            Vector2 targetPos = hitRb.position + movementDir * pushStrength;
            hitRb.MovePosition(targetPos);
        }
    }
    
    //determine detect box
    void OnDrawGizmosSelected()
    {
        // The gizmo draws the same box used by the overlap query.
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position, boxSize);
    }
}
