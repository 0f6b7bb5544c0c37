using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Fixes "EventBuf" errors in New Input System by increasing the event buffer size.
/// Attach this script to any GameObject in your LoadingScene.
/// </summary>
[DefaultExecutionOrder(-1000)] // Run BEFORE everything else
public class InputSystemFix : MonoBehaviour
{
    [Tooltip("Maximum event bytes per update. 0 = no limit.")]
    public int maxEventBytesPerUpdate = 0;

    void Awake()
    {
        // Increase event buffer to prevent "EventBuf" errors
        InputSystem.settings.maxEventBytesPerUpdate = maxEventBytesPerUpdate;
        Debug.Log($"✅ InputSystemFix aktivní: Limit nastaven na {maxEventBytesPerUpdate} bytes/update");
    }
}
