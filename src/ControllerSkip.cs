/*
 * Starts a skip only after the skip input is held for holdDuration seconds of real time, then
 * hands off to ControllerStatusMonitor.Instance.SkipAndResume. OnEnable hooks the action's started
 * and canceled events; a press starts HoldTimer and a release before the time runs out stops it,
 * so only an unbroken hold reaches ExecuteSkip.
 */
using UnityEngine;
using UnityEngine.InputSystem; // Nezbytné pro Input Action Reference

public class ControllerSkip : MonoBehaviour
{
    [Header("Nastavení vstupu")]
    [Tooltip("Zde vyberte akci z vašeho Input Action Assetu (např. Player/Skip)")]
    public InputActionReference skipActionRef; 

    public float holdDuration = 2f;
    private Coroutine holdCoroutine;

    void OnEnable()
    {
        if (skipActionRef == null) return;

        // Připojíme se k událostem akce referencované z Assetu
        skipActionRef.action.started += OnSkipStarted;
        skipActionRef.action.canceled += OnSkipCanceled;
        
        // Důležité: Ujistíme se, že akce je zapnutá
        skipActionRef.action.Enable();
    }

    void OnDisable()
    {
        if (skipActionRef == null) return;

        // Odpojime se od událostí
        skipActionRef.action.started -= OnSkipStarted;
        skipActionRef.action.canceled -= OnSkipCanceled;
        
        // Vypneme akci, aby nezatěžovala systém, když je skript neaktivní
        skipActionRef.action.Disable();
    }

    private void OnSkipStarted(InputAction.CallbackContext context)
    {
        // Stopping any earlier timer keeps a single hold timer, counted from the latest press.
        if (holdCoroutine != null) StopCoroutine(holdCoroutine);
        holdCoroutine = StartCoroutine(HoldTimer());
    }

    private void OnSkipCanceled(InputAction.CallbackContext context)
    {
        if (holdCoroutine != null)
        {
            StopCoroutine(holdCoroutine);
            holdCoroutine = null;
        }
    }

    System.Collections.IEnumerator HoldTimer()
    {
        // Real time is needed because the monitor sets Time.timeScale to 0 while controllers are
        // missing, so a scaled wait would not advance.
        yield return new WaitForSecondsRealtime(holdDuration);
        ExecuteSkip();
    }

    void ExecuteSkip()
    {
        if (ControllerStatusMonitor.Instance != null)
        {
            ControllerStatusMonitor.Instance.SkipAndResume();
            Debug.Log("Skip aktivován přes Input Action Reference.");
            // Disabling runs OnDisable, which unsubscribes and disables the action, so the skip
            // fires once; if Instance is null the component stays enabled and another hold
            // retries.
            this.enabled = false;
        }
    }
}
