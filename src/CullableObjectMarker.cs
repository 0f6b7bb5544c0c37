using UnityEngine;

/// <summary>
/// Prázdný značkovací skript.
/// Jeho úkolem je existovat na GameObjektu jako komponenta,
/// podle které jej lze rozpoznat.
/// </summary>
public class CullableObjectMarker : MonoBehaviour
{
    // Tato třída nemusí nic dělat, stačí že je na objektu pověšena.
}
