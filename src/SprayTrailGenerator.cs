/*
 * Drops decals along the path of a moving object. Each frame, Update derives speed from the
 * distance moved since the previous frame. Once the object is at least spawnDistance from the last
 * decal and moving at minSpeedForTrail or more, GenerateTrailDecal places a decal with a random
 * offset, rotation and sprite. The decal is tinted with ProjectileColorBySpeed.CurrentColor and
 * handed to the first SprayTrailManager found. Start disables the component if the prefab or the
 * color source is missing.
 */
using UnityEngine;

public class SprayTrailGenerator : MonoBehaviour
{
    [Header("References")]
    public GameObject trailDecalPrefab;
    public ProjectileColorBySpeed sprayColor;

    [Header("Graffiti Settings")]
    public Sprite[] availableGraffitiSprites;

    [Header("Spawn Settings")]
    [Tooltip("Vzdálenost mezi jednotlivými stopami (v jednotkách Unity).")]
    public float spawnDistance = 0.2f;
    public float positionJitter = 0.1f;
    public float minSpeedForTrail = 1f;
    public float maxRandomRotation = 180f;

    private Vector3 lastSpawnPosition;
    private Vector3 lastFramePosition;

    void Start()
    {
        if (trailDecalPrefab == null)
        {
            Debug.LogError("TrailDecalPrefab chybí!");
            enabled = false;
            return;
        }

        // Pokud barva spreje není přiřazena, zkusíme ji najít na tomto objektu
        if (sprayColor == null)
        {
            sprayColor = GetComponent<ProjectileColorBySpeed>();
            if (sprayColor == null)
            {
                Debug.LogError("ProjectileColorBySpeed chybí!");
                enabled = false;
                return;
            }
        }

        lastSpawnPosition = transform.position;
        // Seeding both positions here makes the first frame measure movement from the start point.
        lastFramePosition = transform.position;
    }

    void Update()
    {
        Vector3 currentPosition = transform.position;

        // Rychlost pohybu od minulého snímku
        float currentSpeed = Vector3.Distance(currentPosition, lastFramePosition) / Time.deltaTime;

        // Nová stopa se vytvoří po urazení dané vzdálenosti při dostatečné rychlosti
        if (Vector3.Distance(currentPosition, lastSpawnPosition) >= spawnDistance && currentSpeed >= minSpeedForTrail)
        {
            GenerateTrailDecal();
            // Spacing is measured from the object's own position, not from the jittered decal
            // position.
            lastSpawnPosition = currentPosition;
        }

        lastFramePosition = currentPosition;
    }

    private void GenerateTrailDecal()
    {
        // Náhodný posun pozice stopy
        Vector3 jitter = Random.insideUnitCircle * positionJitter;
        // insideUnitCircle is two-dimensional, so the offset lies in the XY plane within radius
        // positionJitter.
        Vector3 spawnPosition = transform.position + jitter;

        GameObject decal = Instantiate(trailDecalPrefab, spawnPosition, Quaternion.identity);

        SpriteRenderer sr = decal.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.color = sprayColor.CurrentColor;

            // Náhodný výběr sprite graffiti
            if (availableGraffitiSprites != null && availableGraffitiSprites.Length > 0)
            {
                // The integer Random.Range excludes its upper bound, so the index stays inside the
                // array.
                sr.sprite = availableGraffitiSprites[Random.Range(0, availableGraffitiSprites.Length)];
            }
        }

        // Náhodná rotace stopy
        decal.transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(0f, maxRandomRotation));

        // Registrace stopy u správce, který hlídá jejich počet
        SprayTrailManager manager = FindFirstObjectByType<SprayTrailManager>();
        // Without a manager the decal is not registered, and nothing here removes it.
        if (manager != null)
        {
            manager.RegisterTrail(decal);
        }
    }
}
