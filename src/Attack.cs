using UnityEngine;

/// <summary>
/// Fires the animator "attack" trigger when E is pressed.
/// </summary>
public class Attack : MonoBehaviour
{
    private Animator animator;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // Requires an Animator on the same object; without one _Attack throws.
        animator = gameObject.GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.E))
        {
            _Attack();
        }
    }

    void _Attack()
    {
        animator.SetTrigger("attack");
    }
}
