using UnityEngine;
using UnityEngine.InputSystem; // Nutno pro zpracování inputů

/// <summary>
/// Places and rotates an arrow child on a circle of debugCircleRadius, pointing along the last
/// stick direction.
/// </summary>
public class DirectionIndicator : MonoBehaviour
{
    // NASTAVENÍ
    [Header("Debug Circle Settings")]
    public float debugCircleRadius = 1.0f;
    public Color debugCircleColor = Color.yellow;
    public bool showDebugCircle = true;
    
    [Header("Arrow Settings")]
    public float minStickThreshold = 0.2f;
    
    // REFERENCE
    [Header("References")]
    public SpriteRenderer arrowRenderer;
    
    // Stav
    private Vector2 lookDirection;
    /// <summary>
    /// Set only by OnLookDirection. It is cleared on cancel, below the threshold, or while the
    /// override is on.
    /// </summary>
    private bool isIndicatorActive = false;
    
    // PUBLICKÝ STAV PRO PROJEKTIL
    private bool isIndicatorOverrideActive = false;

    // Veřejné vlastnosti
    public bool IsIndicatorVisible => isIndicatorActive && !isIndicatorOverrideActive;
    public bool IsIndicatorOverrideActive
    {
        get { return isIndicatorOverrideActive; }
        set 
        {
            isIndicatorOverrideActive = value;
            // Okamžitě zakážeme vykreslování
            if (isIndicatorOverrideActive)
            {
                // Setting the override assumes arrowRenderer is assigned, because unlike Update
                // this setter has no null check.
                arrowRenderer.enabled = false;
            }
        }
    }
    
    private float originalScaleX = 1f; // Pro uložení výchozí scale hodnoty
    
    // ----------------------------------------------------------------------

    // Okamžité vypnutí rendereru
    void Awake()
    {
        if (arrowRenderer != null)
        {
            arrowRenderer.enabled = false; 
            // Uložit výchozí Scale hodnotu
            originalScaleX = Mathf.Abs(arrowRenderer.transform.localScale.x);
        }
    }
    
    // Vrací poslední směr natočení
    public Vector2 GetGlobalLookDirection()
    {
        return lookDirection;
    }
    
    // UPDATE
    void Update()
    {
        if (arrowRenderer == null) return;
        
        // Pokud je aktivní Projektil, šipka je vypnutá, bez dalšího zpracování
        if (isIndicatorOverrideActive)
        {
            arrowRenderer.enabled = false;
            return; 
        }
        
        // --- 1. Indikátor je AKTIVNÍ (joystick se pohybuje) ---
        if (isIndicatorActive)
        {
            arrowRenderer.enabled = true; // Zapnout
            
            // Nastavíme relativní scale podle flipu rodiče:
            
            float relativeXScale = Mathf.Sign(transform.lossyScale.x);
            // When the parent is mirrored on X, negating x cancels the mirror, so the arrow still
            // points along the world stick direction.
            Vector2 localAngleVector = lookDirection;
            
            // Pokud je X flipnuta, Child musí flipnout to, co dělá Parent
            localAngleVector.x *= relativeXScale; 
            
            // Aplikuj flip na scale šipky
            float finalScaleX = relativeXScale * originalScaleX;
            arrowRenderer.transform.localScale = new Vector3(finalScaleX, originalScaleX, arrowRenderer.transform.localScale.z);
            
            // Korekce směru šipky podle lokální "flip" škály
            float preciseLocalAngle = Mathf.Atan2(localAngleVector.y, localAngleVector.x) * Mathf.Rad2Deg - 90;
            
            // Finální rotace a pozice (násobíme lokálním směrem)
            arrowRenderer.transform.localEulerAngles = new Vector3(0, 0, preciseLocalAngle);
            arrowRenderer.transform.localPosition = localAngleVector.normalized * debugCircleRadius;
        }
        // --- 2. Indikátor je NEAKTIVNÍ (idle) ---
        else
        {
            arrowRenderer.enabled = false;
        }
    }
    
    // Callback pro vstup směru
    public void OnLookDirection(InputAction.CallbackContext context)
    {
        // The value is stored even when ignored, so GetGlobalLookDirection also returns stick
        // input read during the override.
        lookDirection = context.ReadValue<Vector2>();

        if (IsIndicatorOverrideActive)
        {
            // Pokud je projektil aktivní, nic neměníme, jen ignorujeme vstup.
            isIndicatorActive = false;
            return;
        }
        
        // Pokud se zruší stav (pustil se analog) nebo je výchylka nízká
        if (context.canceled || lookDirection.magnitude < minStickThreshold)
        {
            isIndicatorActive = false;
        }
        else
        {
            // The threshold uses raw magnitude. With 0.2, a stick at (0.1, 0.1), whose magnitude
            // is about 0.14, keeps the arrow hidden.
            isIndicatorActive = true;
        }
    }
    
    // Vizualizuje kruh (zůstává konstantní), ignoruje inaktivitu a ostatní věci.
    void OnDrawGizmos()
    {
        if (!showDebugCircle)
        {
            return;
        }

        Gizmos.color = debugCircleColor;
        // Vykreslí kruh, po jehož obvodu se šipka pohybuje
        Gizmos.DrawWireSphere(transform.position, debugCircleRadius);
    }
}
