using UnityEngine;

/// <summary>
/// Sits on a sword collider; one trigger contact either clashes with the other fighter's sword or
/// damages the owner's opponent and heals the owner.
/// </summary>
public class SwordHitbox : MonoBehaviour
{
    [Header("References")]
    public HealthSystem owner;

    [Header("Damage Settings")]
    public int damage = 1;
    public int selfHeal = 1;
    public float hitCooldown = 0.3f;
    private float lastHitTime = -999f;

    [Header("Clash Settings")]
    public float clashKnockbackForce = 6f;   // síla odhození obou hráčů
    public float clashKnockbackUpward = 2f;  // malý skok nahoru (nepovinné)
    public float clashStunDuration = 0.3f;   // doba, po kterou hráči nemohou útočit po srážce

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (owner == null || owner.opponent == null) return;

        // Kontrola, jestli narazil meč
        var otherSword = collision.GetComponent<SwordHitbox>();
        if (otherSword != null && otherSword.owner != null && otherSword.owner != owner)
        {
            Debug.Log($"⚔️ Meče {owner.name} a {otherSword.owner.name} se střetly!");

            // Oba hráči se odhodí dozadu a přeruší útok
            PlayerCombat ownerCombat = owner.GetComponent<PlayerCombat>();
            PlayerCombat otherCombat = otherSword.owner.GetComponent<PlayerCombat>();

            if (ownerCombat != null) ownerCombat.ForceStopCombat();
            if (otherCombat != null) otherCombat.ForceStopCombat();

            Rigidbody2D ownerRb = owner.GetComponent<Rigidbody2D>();
            Rigidbody2D otherRb = otherSword.owner.GetComponent<Rigidbody2D>();

            if (ownerRb != null && otherRb != null)
            {
                // Sign of the x gap pushes each fighter away from the other; with equal x
                // Mathf.Sign returns 1, so both still move opposite ways.
                float dir = Mathf.Sign(owner.transform.position.x - otherSword.owner.transform.position.x);

                // Velocities are zeroed first so the impulse sets the knockback speed regardless
                // of prior motion; with mass 1 the result is 6 sideways and 2 up.
                ownerRb.linearVelocity = Vector2.zero;
                otherRb.linearVelocity = Vector2.zero;

                ownerRb.AddForce(new Vector2(dir * clashKnockbackForce, clashKnockbackUpward), ForceMode2D.Impulse);
                otherRb.AddForce(new Vector2(-dir * clashKnockbackForce, clashKnockbackUpward), ForceMode2D.Impulse);

                TestPlayerControl ownerCtrl = owner.GetComponent<TestPlayerControl>();
                TestPlayerControl otherCtrl = otherSword.owner.GetComponent<TestPlayerControl>();

                // Both swords get this trigger, so each clash can start two stun coroutines per
                // fighter.
                if (ownerCtrl != null) ownerCtrl.StartCoroutine(KnockbackCoroutine(ownerCtrl, clashStunDuration));
                if (otherCtrl != null) otherCtrl.StartCoroutine(KnockbackCoroutine(otherCtrl, clashStunDuration));
            }

            // A clash never reaches the damage code, even if the sword also overlaps the opponent.
            return; // nepokračuj danou kontrolou, není to hit na hráče
        }

        // 🧠 Kontrola, že zasáhl skutečného soupeře
        if (collision.gameObject != owner.opponent.gameObject)
            return;

        // 🛡️ Cooldown kontrola — jen jeden úder za jednu animaci
        if (Time.time - lastHitTime < hitCooldown)
            return;

        // 🗡️ Udělit poškození soupeři
        owner.opponent.ModifyHealth(-damage, Vector2.zero, true);

        // 💚 Vlastní léčení za trefu
        owner.ModifyHealth(selfHeal, Vector2.zero, true);

        // The cooldown starts only after a landed hit; with 0.3 s, a second contact within that
        // window from this sword deals nothing.
        lastHitTime = Time.time;

        Debug.Log($"⚔️ {owner.name} trefil {owner.opponent.name} (-{damage} HP, +{selfHeal} HP pro útočníka)");
    }

    /// <summary>
    /// Runs on the fighter's own component, so stopping or disabling that fighter also stops the
    /// stun timer.
    /// </summary>
    private System.Collections.IEnumerator KnockbackCoroutine(TestPlayerControl player, float duration)
    {
        player.SetKnockbackState(true); // hráč nemůže udělat útok
        yield return new WaitForSeconds(duration);
        player.SetKnockbackState(false); // může opět útočit
    }
}
