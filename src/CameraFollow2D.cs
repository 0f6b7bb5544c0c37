using UnityEngine;
using System.Collections;

/// <summary>
/// The camera sits at its starting position plus Perlin noise drift, with a random circular jolt
/// added while a shake is running.
/// </summary>
public class CameraFollow2D : MonoBehaviour
{
    [Header("Pevná velikost kamery")]
    public float cameraSize = 5f; 

    [Header("Handheld Effect Settings")]
    [Tooltip("Intenzita horizontálního (X) posunu kamery.")]
    public float handheldAmplitudeX = 0.04f; 
    [Tooltip("Intenzita vertikálního (Y) posunu kamery.")]
    public float handheldAmplitudeY = 0.05f; 
    [Tooltip("Rychlost, jakou se mění hluk kamery (ovlivňuje 'frekvenci' otřesu).")]
    public float handheldFrequency = 1.0f; 

    [Header("Camera Shake Settings")]
    public float shakeDuration = 0.2f;
    public float shakeMagnitude = 0.3f;

    private Camera cam;
    private float shakeTimer = 0f;
    private Coroutine activeShake;
    private float originalMagnitude;
    
    // Ukládání finální pozice objektu po handheld efektu
    private Vector3 originalPosition; 

    // Parametry pro Perlinův šum
    private float noiseTimeOffsetX;
    private float noiseTimeOffsetY;
    private static readonly System.Random rng = new System.Random();

    void Start()
    {
        cam = Camera.main; 
        
        if (cam != null)
        {
            cam.orthographicSize = cameraSize;
        }
        
        // Uložení počátečního bodu, ke kterému se přičítá handheld efekt
        originalPosition = transform.position;
        
        // Generování náhodných počátečních hodnot pro šum
        noiseTimeOffsetX = Random.Range(0f, 100f); 
        noiseTimeOffsetY = Random.Range(0f, 100f); 
    }

    void LateUpdate()
    {
        // 1. Vypočítá a aplikuje jemný handheld posun na základě šumu
        Vector3 newPosition = CalculateHandheldOffset();
        
        // 2. Zpracování otřesu kamery
        if (shakeTimer > 0)
        {
            // Při aktivním otřesu se otřes přičítá k pozici s handheld efektem
            transform.position = newPosition;

            // Vygenerování úhlu pro kruhový otřes
            float angle = (float)(rng.NextDouble() * Mathf.PI * 2);
            
            // Vektor otřesu
            Vector2 shakeVector = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * shakeMagnitude;
            
            // Aplikace otřesu na finální pozici
            transform.position += new Vector3(shakeVector.x, shakeVector.y, 0); 
            shakeTimer -= Time.deltaTime;
        }
        else
        {
            // Pokud není otřes, aplikuje se pouze handheld efekt
            transform.position = newPosition;
        }
    }
    
    private Vector3 CalculateHandheldOffset()
    {
        // Posun časové proměnné pro Perlinův šum
        float timeDelta = Time.deltaTime * handheldFrequency;
        noiseTimeOffsetX += timeDelta;
        noiseTimeOffsetY += timeDelta;

        // Výpočet šumu pro každou osu (hodnoty 0.0 až 1.0, použito Mathf.PerlinNoise)
        float noiseX = Mathf.PerlinNoise(noiseTimeOffsetX, 0) - 0.5f; // Zajišťujeme, aby byl střed (0)
        float noiseY = Mathf.PerlinNoise(0, noiseTimeOffsetY) - 0.5f; // Zajišťujeme, aby byl střed (0)

        // Aplikace amplitudy na šum
        float offsetX = noiseX * handheldAmplitudeX;
        float offsetY = noiseY * handheldAmplitudeY;
        
        Vector3 handheldVector = new Vector3(offsetX, offsetY, 0f);

        // Vrátí finální pozici
        return originalPosition + handheldVector;
    }

    public void Shake(float intensityMultiplier = 1f)
    {
        // Pokud již běží otřes, zastavíme aktivní korutinu
        if (activeShake != null)
        {
            // A stopped coroutine never restores the magnitude, so the base it saved is put back
            // here before the new shake takes it as its base.
            StopCoroutine(activeShake);
            shakeMagnitude = originalMagnitude;
        }

        // Restarting resets the timer and the temporary magnitude, so overlapping shakes do not
        // stack.
        shakeTimer = shakeDuration;
        // Spustí novou korutinu pro dočasné zesílení otřesu
        activeShake = StartCoroutine(DoShake(intensityMultiplier));
    }

    IEnumerator DoShake(float intensityMultiplier)
    {
        // Dočasné zesílení otřesu
        originalMagnitude = shakeMagnitude;
        shakeMagnitude = originalMagnitude * intensityMultiplier;
        
        yield return new WaitForSeconds(shakeDuration);
        
        // Vrácení původní síly
        shakeMagnitude = originalMagnitude;
        activeShake = null;
    }
}
