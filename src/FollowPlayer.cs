using UnityEngine;

/// <summary>
/// LateUpdate runs after the target's Update movement in the same frame, which avoids a one-frame
/// lag.
/// </summary>
public class FollowPlayer : MonoBehaviour
{
    public Transform target; // Sem přetáhni svého hráče (Square)
    public Vector3 offset = Vector3.zero; // Pokud chceš, aby šipka byla třeba napravo a ne přesně na hráči

    void LateUpdate()
    {
        if (target != null)
        {
            transform.position = target.position + offset;
        }
    }
}
