using UnityEngine;
using System.Collections;
using System.Collections.Generic; // Potřeba pro slovník (Dictionary)
/// <summary>
/// Slows players inside the trigger and lowers their jump force. Each player is tracked so the
/// debuff is applied once and removed on exit.
/// </summary>
public class HazardZone : MonoBehaviour
{
    [Header("Debuff Settings")]
    [Tooltip("Rychlost chůze, na kterou se hráč omezí při vstupu do zóny.")]
    [SerializeField] private float slowSpeed = 2f;
    
    [Tooltip("Násobitel síly skoku (Jump Force). Např. 0.5f znamená, že hráč skáče s poloviční silou.")]
    [SerializeField][Range(0.1f, 1.0f)] private float jumpForceMultiplier = 0.5f;
    
    // Sledování hráčů, na které je aplikován debuff
    private Dictionary<PlayerMovement, Coroutine> activeDebuffs = new Dictionary<PlayerMovement, Coroutine>();

    // ----------------------------------------------------------------------
    // ZAČÁTEK HRY: KONTROLA KOMPONENT
    // ----------------------------------------------------------------------

    void Start()
    {
        // 1. Kontrola Collider2D
        Collider2D col = GetComponent<Collider2D>();
        // Without a collider the zone only logs an error. It stays enabled but never receives
        // trigger messages.
        if (col == null)
        {
            Debug.LogError("❌ CHYBA: Objekt '" + gameObject.name + "' nemá připojen Collider2D! HazardZone nebude fungovat.");
            return;
        }

        // 2. Kontrola nastavení 'Is Trigger'
        if (!col.isTrigger)
        {
            Debug.LogWarning("⚠️ UPOZORNĚNÍ: Collider na objektu '" + gameObject.name + "' není nastaven jako Is Trigger. Zóna může hráče blokovat.");
        }
    }

    // ----------------------------------------------------------------------
    // METODA KOLIZE: VSTUP DO ZÓNY (ON TRIGGER ENTER)
    // ----------------------------------------------------------------------

    // Tuto metodu Unity volá, když nějaký objekt s Rigidbody nebo Kinematic Rigidbody
    // vstoupí do oblasti trigger kolideru.
    void OnTriggerEnter2D(Collider2D other)
    {
        // Kontrola: Pokud TryGetComponent vrátí true, objekt 'other' je hráč a máme odkaz v targetMovement.
        if (other.TryGetComponent<PlayerMovement>(out PlayerMovement targetMovement))
        {
            // Pokud hráč ještě nemá aplikován debuff ze této zóny
            if (!activeDebuffs.ContainsKey(targetMovement))
            {
                // A player with several colliders gets one debuff, because the dictionary key is
                // the PlayerMovement, not the collider.
                Debug.Log("[SLOW ZONE] Hráč " + other.name + " vstoupil do zóny. Aplikuji zpomalení a snížení skoku.");

                // 1. Zpomalení chůze
                targetMovement.SetSpeedDebuff(slowSpeed);
                
                // 2. Snížení síly skoku
                float newJumpForce = targetMovement.jumpForce * jumpForceMultiplier;
                // The multiplier is applied to jumpForce as read now. Whether that value is the
                // base or an already-debuffed one depends on PlayerMovement.
                targetMovement.SetJumpForceDebuff(newJumpForce);
                
                // Spustíme Coroutinu, která bude kontrolovat, zda hráč stále existuje
                Coroutine debuffCoroutine = StartCoroutine(KeepDebuffActive(targetMovement));
                // The entry must exist before exit, since exit only removes debuffs it finds here.
                activeDebuffs.Add(targetMovement, debuffCoroutine);
            }
        }
    }

    // ----------------------------------------------------------------------
    // METODA KOLIZE: VÝSTUP ZE ZÓNY (ON TRIGGER EXIT)
    // ----------------------------------------------------------------------

    // Tuto metodu Unity volá, když nějaký objekt s Rigidbody nebo Kinematic Rigidbody
    // opustí trigger kolideru.
    void OnTriggerExit2D(Collider2D other)
    {
        // TryGetComponent only looks on the collider's own object. A PlayerMovement on a parent is
        // not detected on enter or exit.
        if (other.TryGetComponent<PlayerMovement>(out PlayerMovement targetMovement))
        {
            // Pokud hráč má aplikován debuff ze této zóny, odebereme ho
            if (activeDebuffs.TryGetValue(targetMovement, out Coroutine coroutine))
            {
                // Zastavíme kontrolu na trvání
                StopCoroutine(coroutine);

                // Odebereme debuff
                activeDebuffs.Remove(targetMovement);
                
                // 1. Odebrání zpomalení chůze
                targetMovement.RemoveSpeedDebuff();
                
                // 2. Odebrání snížení skoku
                targetMovement.RemoveJumpForceDebuff();

                Debug.Log("[SLOW ZONE] Hráč " + other.name + " opustil zónu. Odebírám zpomalení a skok.");
            }
        }
    }
    
    // ----------------------------------------------------------------------
    // COROUTINA: PROTI NULL REFERENCE PO RESTARTU LEVELU
    // ----------------------------------------------------------------------
    private IEnumerator KeepDebuffActive(PlayerMovement targetMovement)
    {
        // Čeká, dokud hráč existuje a je aktivní.
        while (targetMovement != null && targetMovement.isActiveAndEnabled)
        {
            // When the player is destroyed or disabled, the loop ends. The entry is then dropped
            // without calling the Remove methods.
            yield return null; // Čekat na další snímek
        }

        // Pokud hráč stále existuje, ale je neaktivní, odstraní se záznam z Dictionary.
        if (targetMovement != null && activeDebuffs.ContainsKey(targetMovement))
        {
             // A destroyed player compares equal to null here, so its entry is not removed by this
             // check.
             activeDebuffs.Remove(targetMovement);
        }
    }
}
