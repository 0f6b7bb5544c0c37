using UnityEngine;

/// <summary>
/// Per-arena data: camera position and the two spawn points, one per player.
/// </summary>
[System.Serializable]
public class ArenaConfig
{
    // Pozice kamery pro danou arénu
    public Vector3 cameraPosition;

    // Body, na kterých se hráči v aréně objeví
    public Transform[] arenaSpawnPoints = new Transform[2];
}
