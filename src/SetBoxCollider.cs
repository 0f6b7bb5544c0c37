/*
 * Switches off the BoxCollider2D on boxColliderObject during Awake and offers public calls to
 * switch it on and off. If either the reference or the component is missing, every call does
 * nothing.
 */
using UnityEngine;

public class SetBoxCollider : MonoBehaviour
{
    [Header("Reference")]
    public GameObject boxColliderObject;

    private BoxCollider2D boxCollider;

    void Awake()
    {
        if (boxColliderObject != null)
        {
            boxCollider = boxColliderObject.GetComponent<BoxCollider2D>();
        }

        if (boxCollider != null)
        {
            boxCollider.enabled = false;
        }
    }

    public void EnableCollider()
    {
        if (boxCollider != null)
        {
            boxCollider.enabled = true;
            Debug.Log(name + ": Collider ON");
        }
    }

    public void DisableCollider()
    {
        if (boxCollider != null)
        {
            boxCollider.enabled = false;
            Debug.Log(name + ": Collider OFF");
        }
    }
}
