/*
 * Each frame turns the player toward opponentGO by flipping the sign of localScale.x while keeping
 * its size. It skips this while either evade flag is set.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    private PlayerState state;
    private Animator playerAnimator;
    public GameObject opponentGO;

    private void Awake()
    {
        state = GetComponent<PlayerState>();
        playerAnimator = GetComponent<Animator>();
    }

    private void Update()
    {
        UpdateFacing();
    }

    private void UpdateFacing()
    {
        if (!opponentGO) return;

        // Přidáme kontrolu uhýbání, aby se nepřehazoval směr
        if (state.isEvading || state.isEvadingDown) return;

        Vector3 scale = transform.localScale;

        // With scale.x of 2, standing left of the opponent gives 2. Standing right or at the same
        // x gives -2.
        scale.x = transform.position.x < opponentGO.transform.position.x
            ? Mathf.Abs(scale.x)
            : -Mathf.Abs(scale.x);

        transform.localScale = scale;
    }
}
