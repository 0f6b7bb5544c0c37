using UnityEngine;

public class SwordSparkleController : MonoBehaviour
{
    [Header("Sparkle Effect")]
    [SerializeField] private GameObject sparkle;           // the visual effect to toggle
    [SerializeField] private float sparkleDuration = 0.2f; // how long it stays on

    /// <summary>
    /// Mirrors the sparkle's visibility so blockers can check if a swing is live.
    /// </summary>
    private bool active = false;

    /// <summary>
    /// Turns on the sparkle and schedules its turn-off after sparkleDuration seconds.
    /// </summary>
    public void TriggerSparkle()
    {
        if (sparkle == null) return;
        sparkle.SetActive(true);
        active = true;

        // cancel any previous turn-off, then schedule a new one
        CancelInvoke(nameof(HideSparkle));
        // Restarting the timer keeps rapid triggers lit for a full duration after the last one.
        Invoke(nameof(HideSparkle), sparkleDuration);
    }

    /// <summary>
    /// Turns off the sparkle immediately.
    /// </summary>
    public void HideSparkle()
    {
        if (sparkle == null) return;
        sparkle.SetActive(false);
        active = false;
    }

    /// <summary>
    /// Is the sparkle currently on?
    /// </summary>
    public bool IsActive()
    {
        return active;
    }
}
