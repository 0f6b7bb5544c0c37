using UnityEngine;

/// <summary>
/// Skript pro kontrolu viditelnosti Sprite Masky na základě Raycastu.
/// Tento skript je připojen k GameObjektu, který represenuje cíl Raycastu.
/// </summary>
public class ConditionalImageRenderer : MonoBehaviour
{
    [Header("Cílové nastavení")]
    [Tooltip("Tag, který musí mít objekt před kamerou, aby se aktivovala maska.")]
    public string requiredTag = "Wall"; // Např. tag pro zeď

    [Tooltip("Vzdálenost, na kterou Raycast kontroluje.")]
    public float raycastDistance = 10f; 

    [Tooltip("Při 2D Raycastu se ignoruje Z-hloubka.")]
    public bool is2DGame = true;

    [Header("Odkazy")]
    [Tooltip("Transform objektu, který 'vysílá' paprsek (obvykle Main Camera).")]
    public Transform raycastOrigin; // Reference na objekt, ze kterého paprsek vychází

    private SpriteMask spriteMask; // Komponenta, kterou budeme řídit

    /// <summary>
    /// The mask is shown only while a 2D ray from the origin toward this object hits this object
    /// first. requiredTag and is2DGame are not read anywhere in this class.
    /// </summary>
    void Start()
    {
        // Získání komponenty Sprite Mask, která musí být připojena k tomuto GameObjektu
        spriteMask = GetComponent<SpriteMask>();

        if (spriteMask == null)
        {
            Debug.LogError("SpriteMask nebyla nalezena. Ujistěte se, že skript je na objektu s Sprite Mask komponentou.");
            // Disabling stops Update, so Update never reads a missing mask or origin.
            enabled = false;
            return;
        }

        // Pokud není specifický origin nastaven, použijeme Hlavní kameru.
        if (raycastOrigin == null)
        {
            if (Camera.main != null)
            {
                raycastOrigin = Camera.main.transform;
            }
            else
            {
                Debug.LogError("Nenalezena Hlavní kamera. Nastavte výchozí bod pro Raycast.");
                enabled = false;
                return;
            }
        }

        // Výchozí stav: maska je vypnutá
        spriteMask.enabled = false;
    }

    void Update()
    {
        bool hitSuccessful = false; // Indikuje, zda byl nalezen cíl

        // 1. Raycast z pozice raycastOrigin ke GameObjektu 'B'
        // POZNÁMKA: Místo transform.position (A) používáme raycastOrigin.position (Kamera/Hráč).
        Vector3 startPosition = raycastOrigin.position;
        // If the origin sits exactly on this object, the direction normalizes to zero and the mask
        // stays off.
        Vector3 direction = (transform.position - startPosition).normalized;

        // No layer mask is given, so any collider between the origin and this object blocks the
        // ray. An origin that starts inside a collider returns that collider.
        RaycastHit2D hit = Physics2D.Raycast(startPosition, direction, raycastDistance);

        // Pokud paprsek zasáhl něco (a není to prázdné místo)
        if (hit.collider != null)
        {
            // 2. Kontrola, zda zasáhnutý objekt je GameObjekt 'B' (je to ten, na kterém je skript)
            if (hit.collider.gameObject == this.gameObject)
            {
                // Nothing is hit if this object has no Collider2D or lies beyond raycastDistance.
                hitSuccessful = true;
                // Vizualizace: Paprsek dosáhl cíle (B)
                Debug.DrawRay(startPosition, direction * hit.distance, Color.blue);
            }
            else
            {
                // Vizualizace: Paprsek zasáhl něco jiného než B
                Debug.DrawRay(startPosition, direction * raycastDistance, Color.red);
            }
        }
        else
        {
            // Vizualizace: Paprsek nezasáhl nic
             Debug.DrawRay(startPosition, direction * raycastDistance, Color.red);
        }

        // 3. Nastavení viditelnosti masky (spriteMask) podle toho, zda byl cíl zasažen
        spriteMask.enabled = hitSuccessful;
    }
}
