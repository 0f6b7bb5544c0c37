using UnityEngine;

/// <summary>
/// Fades this sprite in as the player's walkSpeed grows, e.g. with thresholds 5 and 10 a speed of
/// 7.5 gives alpha 0.5.
/// </summary>
public class SpeedVFXController : MonoBehaviour
{
    [Header("Reference")]
    [Tooltip("Přiřaď sem hráče (objekt, který má skript PlayerMovement)")]
    public PlayerMovement playerScript;

    [Header("Nastavení viditelnosti dle Walk Speed")]
    [Tooltip("Při jaké hodnotě walkSpeed začne být efekt vidět")]
    public float minWalkSpeedThreshold = 5f;

    [Tooltip("Při jaké hodnotě walkSpeed bude efekt vidět naplno")]
    public float maxWalkSpeedThreshold = 10f;
    
    // Reference na komponentu SpriteRenderer
    private SpriteRenderer spriteRenderer;

    void Awake()
    {
        // Získání komponenty SpriteRenderer v Awake (spustí se před Start)
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Only alpha is overwritten each frame; the sprite's RGB stays as set elsewhere.
    /// </summary>
    void Update()
    {
        // 1. Kontrola existence komponent
        if (spriteRenderer == null || playerScript == null)
        {
            return;
        }

        // 2. Čtení hodnoty walkSpeed (která se mění v průběhu hry)
        float currentSpeed = playerScript.walkSpeed;
        
        // 3. Výpočet hodnoty Alpha pomocí InverseLerp
        // InverseLerp(min, max, value) vrací 0.0f, pokud value <= min
        // a 1.0f, pokud value >= max.
        // Mezi tím vrací lineární hodnotu mezi 0.0 a 1.0
        float alpha = Mathf.InverseLerp(minWalkSpeedThreshold, maxWalkSpeedThreshold, currentSpeed);
        
        // 4. Aplikace nové Alpha hodnoty na barvu sprite renderu
        Color newColor = spriteRenderer.color;
        newColor.a = alpha;
        spriteRenderer.color = newColor;
    }
}
