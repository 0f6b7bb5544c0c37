using UnityEngine;

/// <summary>
/// Tilts this platform toward whichever end both players crowd. The target is recomputed every
/// frame, and the rotation eases toward it rather than snapping.
/// </summary>
public class ArenaTiltController : MonoBehaviour
{
    // NASTAVENÍ
    [Header("Nastavenia Hráčov")]
    public Transform player1; // Transform hráče 1
    public Transform player2; // Transform hráče 2
    
    [Header("Hranice Arény (X-Os)")]
    public float minArenaX = -10f; // Minimální X souřadnice arény (levá hranice)
    public float maxArenaX = 10f;  // Maximální X souřadnice arény (pravá hranice)
    
    [Header("Nastavenia Rotácie")]
    public float tiltAngle = 5f; // Úhel, o který se plošina nakloní (ve stupních)
    public float tiltZoneWidth = 3f; // Šířka zóny (v jednotkách Unity), kde se aktivuje náklon
    public float rotationSpeed = 5f; // Rychlost, kterou se plošina natáčí

    // SOUKROMÉ PROMĚNNÉ
    private Quaternion targetRotation;

    // Metoda Update se volá jednou za herní snímek
    void Update()
    {
        // 1. Získání pozic hráčů
        // Kontrola, zda jsou hráči přiřazeni
        if (player1 == null || player2 == null)
        {
            Debug.LogError("Chýba referencia na jedného alebo oboch hráčov!");
            // Skipping the frame leaves the platform at its current rotation until both references
            // are assigned.
            return;
        }

        // Průměrná X pozice obou hráčů
        float avgX = (player1.position.x + player2.position.x) / 2f;
        
        // 2. Logika natáčení podle pozice
        
        // A. Zóna náklonu (levý konec arény)
        if (avgX < minArenaX + tiltZoneWidth)
        {
            // Náklon nastane jen tehdy, když jsou oba hráči blíže levé stěně
            // než hranice minArenaX + 1,5násobek šířky zóny.
            bool p1NearLeftEdge = player1.position.x < minArenaX + tiltZoneWidth * 1.5f;
            // The per-player bound is wider than the zone the average must enter. With min -10 and
            // width 3, the average must be below -7, while each player only needs to be below
            // -5.5.
            bool p2NearLeftEdge = player2.position.x < minArenaX + tiltZoneWidth * 1.5f;
            
            // One player far out can still pull the average into the zone. Requiring both players
            // near the edge stops that case from tilting the platform.
            if (p1NearLeftEdge && p2NearLeftEdge)
            {
                // Oba hráči jsou u levé stěny: naklonit
                targetRotation = Quaternion.Euler(0f, 0f, tiltAngle); 
            }
            else
            {
                // Jeden z hráčů je mimo zónu, vyrovnáme
                targetRotation = Quaternion.identity; 
            }
        }
        // B. Zóna náklonu (pravý konec arény)
        else if (avgX > maxArenaX - tiltZoneWidth)
        {
            // Ověření, zda jsou oba hráči blíže pravé stěně maxArenaX.
            bool p1NearRightEdge = player1.position.x > maxArenaX - tiltZoneWidth * 1.5f;
            // This mirrors the left check. With max 10 and width 3, the average must exceed 7 and
            // each player must exceed 5.5.
            bool p2NearRightEdge = player2.position.x > maxArenaX - tiltZoneWidth * 1.5f;

            if (p1NearRightEdge && p2NearRightEdge)
            {
                // Oba hráči jsou u pravé stěny: naklonit opačně
                targetRotation = Quaternion.Euler(0f, 0f, -tiltAngle); 
            }
            else
            {
                // Jeden z hráčů je mimo zónu, vyrovnáme
                targetRotation = Quaternion.identity;
            }
        }
        // C. Neutrální pozice (prostřední zóna)
        else
        {
            // The ease uses deltaTime times rotationSpeed as the fraction. When that product
            // reaches 1 or more, the rotation jumps straight to the target. It also stops moving
            // while timeScale is 0.
            targetRotation = Quaternion.identity; // Vyrovná plochu
        }
        
        // 3. Plynulý pohyb plochy
        transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * rotationSpeed);
    }
}
