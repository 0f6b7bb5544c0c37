using UnityEngine;

/// <summary>
/// Keeps a wall glued to the left or right screen edge of an orthographic main camera.
/// </summary>
[ExecuteAlways] // aby šla zóna spravovat i v editoru
public class WallFollowCameraEdge : MonoBehaviour
{
    public enum Side { Left, Right } // levá nebo pravá zeď
    public Side wallSide;

    [Tooltip("Zarovnat výšku stěny podle kamery")]
    public bool autoResizeHeight = true;

    private Camera cam;

    private void Update()
    {
        if (cam == null)
            cam = Camera.main;

        if (cam == null || !cam.orthographic) return;

        // Pozice a velikost kamery
        Vector3 camPos = cam.transform.position;
        float camHeight = cam.orthographicSize * 2f;        // celá výška kamery
        float camWidth = camHeight * cam.aspect;            // celá šířka
        // Example: size 5 and 16:9 aspect give height 10, width about 17.78, so the wall sits 8.89
        // from camera x.
        float halfWidth = camWidth / 2f;

        // Výpočet X pozice podle strany
        float x = wallSide == Side.Left
            ? camPos.x - halfWidth
            : camPos.x + halfWidth;

        transform.position = new Vector3(x, transform.position.y, transform.position.z);

        if (autoResizeHeight)
        {
            Vector3 scale = transform.localScale;
            // Sets scale rather than size, so the wall sprite or collider must be one unit tall
            // for the height to match.
            scale.y = camHeight;
            transform.localScale = scale;
        }
    }
}
