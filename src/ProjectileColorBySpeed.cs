/*
 * Each frame, reads the speed of ProjectileBounce.velocity and maps it to a colour between
 * startColor and endColor. That colour goes to the sprite, to CurrentColor and to one attached
 * light. Awake picks the light, a URP Light2D first and otherwise a standard Light, and stores its
 * Inspector intensity and radius as the values used while moving. At or below idleThreshold,
 * intensity and radius pulse instead.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class ProjectileColorBySpeed : MonoBehaviour
{
    [Header("References")]
    public ProjectileBounce projectileBounce;
    public GameObject lightGameObject; 

    // Aktuální barva pro ostatní skripty
    public Color CurrentColor { get; private set; }

    [Header("Color Settings (Rychlost)")]
    public float minSpeed = 0.1f;
    public float maxSpeed = 20f;
    public Color startColor = Color.white;
    public Color endColor = Color.red;

    [Header("Pulse Settings (Při zastavení)")]
    [Tooltip("Prahová rychlost, pod kterou začne světlo pulzovat.")]
    public float idleThreshold = 0.5f; 
    [Tooltip("Rychlost pulzování (frekvence).")]
    public float pulseSpeed = 5f;
    
    [Space]
    public float minPulseIntensity = 0.2f;
    public float maxPulseIntensity = 1.5f; 
    
    [Space]
    public float minPulseRadius = 0.8f;
    public float maxPulseRadius = 2f;   
    
    // Privátní reference na komponenty Světla
    private SpriteRenderer spriteRenderer;
    private Light standardLight;
    private Light2D urpLight;

    // Proměnné pro ukládání výchozích hodnot z Inspectora
    private float defaultIntensity;
    private float defaultRadius;
    
    void Awake()
    {
        if (projectileBounce == null)
        {
            projectileBounce = GetComponent<ProjectileBounce>();
        }
        
        spriteRenderer = GetComponent<SpriteRenderer>();

        if (lightGameObject != null)
        {
            urpLight = lightGameObject.GetComponent<Light2D>();
            // A standard Light is looked up only when no Light2D exists, so if both are present
            // only the Light2D is driven.
            if (urpLight == null)
            {
                standardLight = lightGameObject.GetComponent<Light>();
            }

            // Uložit výchozí hodnoty, které jsou nastaveny v Unity Inspectoru
            if (urpLight != null)
            {
                defaultIntensity = urpLight.intensity;
                // For Light2D the radius means pointLightOuterRadius; for a standard Light it
                // means range.
                defaultRadius = urpLight.pointLightOuterRadius;
            }
            else if (standardLight != null)
            {
                defaultIntensity = standardLight.intensity;
                defaultRadius = standardLight.range;
            }
        }
    }
    
    void Update()
    {
        float currentSpeed = 0f;
        // A missing or disabled projectile counts as speed 0, which lands in the idle pulse
        // branch.
        if (projectileBounce != null && projectileBounce.enabled) 
        {
            currentSpeed = projectileBounce.velocity.magnitude; 
        }

        // 1. Výpočet barvy na základě rychlosti
        float lerpT = Mathf.InverseLerp(minSpeed, maxSpeed, currentSpeed); 
        // InverseLerp clamps to 0..1; with defaults 0.1 and 20, speed 10 gives (10 - 0.1) / 19.9 ≈
        // 0.5, halfway from white to red.
        Color finalColor = Color.Lerp(startColor, endColor, lerpT);
        
        // Aplikujeme barvu na Sprite
        if (spriteRenderer != null)
        {
            spriteRenderer.color = finalColor;
        }

        // Set even without a sprite, so other scripts can read the colour.
        CurrentColor = finalColor;

        float finalIntensity;
        float finalRadius;

        // 2. Výpočet Intenzity a Poloměru na základě Pulzování nebo výchozích hodnot
        if (currentSpeed <= idleThreshold)
        {
            // A) STAV STÁNÍ (IDLE): Proměnná Intenzita a Poloměr
            float control = (Mathf.Sin(Time.time * pulseSpeed) + 1f) / 2f;
            
            // control runs 0..1 on a sine; with pulseSpeed 5 one cycle takes 2π/5 ≈ 1.26 s, and
            // Time.time is scaled, so the pulse freezes at timeScale 0.
            finalIntensity = Mathf.Lerp(minPulseIntensity, maxPulseIntensity, control);
            finalRadius = Mathf.Lerp(minPulseRadius, maxPulseRadius, control);
        }
        else
        {
            // B) STAV POHYBU: Aplikuj výchozí hodnoty z Inspectoru
            finalIntensity = defaultIntensity;
            // These are the values stored in Awake; with no light they stay 0, but ApplyToLight
            // then changes nothing.
            finalRadius = defaultRadius;
        }
        
        // 3. Aplikujeme barvu, Intenzitu A Poloměr
        ApplyToLight(finalColor, finalIntensity, finalRadius);
    }
    
    // Pomocná metoda pro unifikaci aplikace světla
    private void ApplyToLight(Color c, float intensity, float radius)
    {
        // The Light2D-first order matches Awake, so the same light that supplied the defaults
        // receives them.
        if (urpLight != null)
        {
            urpLight.color = c;
            urpLight.intensity = intensity;
            urpLight.pointLightOuterRadius = radius;
        }
        else if (standardLight != null)
        {
            standardLight.color = c;
            standardLight.intensity = intensity;
            standardLight.range = radius;
        }
    }
}
