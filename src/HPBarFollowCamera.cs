using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pins each listed target to a point on the orthographic camera's visible edge, recomputed every
/// LateUpdate after cameras move.
/// </summary>
public class HPBarFollowCamera : MonoBehaviour
{
    public enum Anchor
    {
        TopLeft, TopCenter, TopRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        BottomLeft, BottomCenter, BottomRight
    }

    [System.Serializable]
    public class Item
    {
        // Transform objektu, který se má přichytit na plátno
        public Transform target;

        // Z-index objektu (použito pouze pokud není zaškrtnuto Keep Target Z)
        public float z = 0f;

        // Zda použít aktuální Z-index cílového objektu pro stabilní vrstvení
        public bool keepTargetZ = true;

        // Pivot zarovnání – určuje pozici na plátně
        public Anchor anchor = Anchor.TopCenter;

        // Posun od zarovnání na plátně (x = horizontální, y = vertikální)
        public Vector2 margin = Vector2.zero;
    }

    public List<Item> items = new List<Item>();

    private Camera cam;

    void Awake()
    {
        // Falls back to the main camera when this object has no Camera.
        cam = GetComponent<Camera>();
        if (!cam) cam = Camera.main;
    }

    void LateUpdate()
    {
        if (!cam) return;

        // Výpočet rozměrů viditelné části herní scény (orthographic kamera)
        float camHeight = cam.orthographicSize;
        float camWidth = camHeight * cam.aspect;

        // Pozice kamery jako výchozí počátek souřadnic
        Vector3 camPos = cam.transform.position;

        foreach (var it in items)
        {
            if (it == null || it.target == null) continue;

            Vector3 pos = camPos;

            // Výchozí anchor body v orthographic view: x in [-1,1], y in [-1,1]
            int xSign = 0;
            int ySign = 0;
            switch (it.anchor)
            {
                case Anchor.TopLeft: xSign = -1; ySign = 1; break;
                case Anchor.TopCenter: xSign = 0; ySign = 1; break;
                case Anchor.TopRight: xSign = 1; ySign = 1; break;
                case Anchor.MiddleLeft: xSign = -1; ySign = 0; break;
                case Anchor.MiddleCenter: xSign = 0; ySign = 0; break;
                case Anchor.MiddleRight: xSign = 1; ySign = 0; break;
                case Anchor.BottomLeft: xSign = -1; ySign = -1; break;
                case Anchor.BottomCenter: xSign = 0; ySign = -1; break;
                case Anchor.BottomRight: xSign = 1; ySign = -1; break;
            }

            // Umístění na základě horizontálního a vertikálního zarovnání
            pos.x += xSign * camWidth;
            pos.y += ySign * camHeight;

            // Offsety – pouze jediný vektor 'margin' pro jednoduchost
            pos.x += it.margin.x * (xSign == 1 ? -1 : 1);
            pos.y += it.margin.y * (ySign == 1 ? -1 : 1);

            // Keeping the target's own z preserves its sorting depth; otherwise the fixed z is
            // used.
            pos.z = it.keepTargetZ ? it.target.position.z : it.z;

            // Nastavení pozice cílovému objektu
            it.target.position = pos;
        }
    }
}
