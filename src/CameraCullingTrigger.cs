using UnityEngine;
using System.Collections.Generic;

// Vyžaduje komponentu BoxCollider2D pro spolehlivé ovládání zóny kolize
[RequireComponent(typeof(BoxCollider2D))]
public class CameraCullingTrigger : MonoBehaviour
{
    private Camera cam;
    private BoxCollider2D cullingCollider;
    private readonly List<GameObject> culledObjects = new List<GameObject>();

    /// <summary>
    /// Needs a Camera and BoxCollider2D on the same object; without the camera the component
    /// disables itself.
    /// </summary>
    void Start()
    {
        // Kamera je vždy operativní dle hierarchie
        cam = GetComponent<Camera>();
        cullingCollider = GetComponent<BoxCollider2D>(); // Získáme BoxCollider2D

        if (cam == null)
        {
            Debug.LogError("Chyba: CameraCullingTrigger vyžaduje komponentu Camera.");
            enabled = false;
            return;
        }

        cullingCollider.isTrigger = true; // Zajištění, že komponenta je Trigger

        // Zajištění správné velikosti při startu
        ResizeColliderToCameraView();

        // Provedeme počáteční kontrolu, aby byly Cullable objekty skryty od začátku, pokud nejsou vidět.
        InitialCullingCheck();
    }

    /// <summary>
    /// Resized every frame so zoom or aspect changes keep the trigger matching the view.
    /// </summary>
    void Update()
    {
        // Synchronizace velikosti BoxCollider2D s view frustem kamery
        ResizeColliderToCameraView();

        // Inactive objects get no trigger events, so their return to the view is checked here.
        for (int i = culledObjects.Count - 1; i >= 0; i--)
        {
            GameObject culled = culledObjects[i];
            if (culled == null || culled.activeSelf)
            {
                culledObjects.RemoveAt(i);
                continue;
            }

            Vector2 viewPoint = cam.WorldToViewportPoint(culled.transform.position);
            if (viewPoint.x > 0f && viewPoint.x < 1f && viewPoint.y > 0f && viewPoint.y < 1f)
            {
                culled.SetActive(true);
                culledObjects.RemoveAt(i);
            }
        }
    }

    // --- LOGIKA DYNAMICKÉ VELIKOSTI COLLIDERU ---

    private void ResizeColliderToCameraView()
    {
        // Vypočítání velikosti pohledové oblasti (frustem) v jednotkách World Space
        float frustumHeight = cam.orthographicSize * 2f;

        // Vypočítání Šířky = Výška * Poměr stran
        float frustumWidth = frustumHeight * cam.aspect;

        // Nastavení BoxCollider2D
        cullingCollider.size = new Vector2(frustumWidth, frustumHeight);

        // Nastavení offsetu na (0, 0), takže collider je centrovaný s kamerou
        cullingCollider.offset = Vector2.zero;
    }

    // --- LOGIKA POČÁTEČNÍ KONTROLY ---

    private void InitialCullingCheck()
    {
        // Toto je kritické pro nastavení výchozího stavu objektů před prvním Update().

        CullableObjectMarker[] allCullables = Object.FindObjectsByType<CullableObjectMarker>(FindObjectsSortMode.None);

        foreach (CullableObjectMarker cullable in allCullables)
        {
            GameObject targetObject = cullable.gameObject;

            // Pokud je objekt aktivní
            if (targetObject.activeSelf)
            {
                // 1. Detekce viditelnosti
                Vector2 objectScreenPoint = cam.WorldToViewportPoint(targetObject.transform.position);

                // Uses the object's pivot with a 1% margin, so a large object whose pivot is just
                // off screen is still disabled.
                bool isObjectInView = (objectScreenPoint.x > 0.01f && objectScreenPoint.x < 0.99f &&
                                       objectScreenPoint.y > 0.01f && objectScreenPoint.y < 0.99f);

                // 2. Pokud je objekt MIMO VIEW, deaktivujeme celý GameObject
                if (!isObjectInView)
                {
                    targetObject.SetActive(false);
                    culledObjects.Add(targetObject);
                }
                else if (targetObject.GetComponent<Collider2D>() != null)
                {
                    // Reached only for objects already active, so this leaves their state
                    // unchanged.
                    targetObject.SetActive(true);
                }
            }
        }

        Debug.Log("Počáteční kontrola provedena. Cullable objekty mimo kameru deaktivovány.");
    }

    private bool IsCullable(Collider2D coll)
    {
        return coll.gameObject.GetComponent<CullableObjectMarker>() != null;
    }

    // --- LOGIKA SPRÁVY AKTIVACE GAMEOBJECTU ---

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Depends on Unity trigger callbacks, which need a Rigidbody2D on one of the pair.
        if (IsCullable(other))
        {
            // Aktivuje se celý GameObject.
            if (!other.gameObject.activeSelf)
            {
                other.gameObject.SetActive(true);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (IsCullable(other))
        {
            // Deaktivuje se celý GameObject.
            if (other.gameObject.activeSelf)
            {
                // Deactivating the object removes its collider, so its return to the view is
                // checked in Update instead of by this trigger's later contact.
                other.gameObject.SetActive(false);
                culledObjects.Add(other.gameObject);
            }
        }
    }
}
