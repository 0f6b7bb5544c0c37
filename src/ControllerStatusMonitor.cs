using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Pauses play, through timeScale, until at least two gamepads are connected or a skip is
/// triggered.
/// </summary>
public class ControllerStatusMonitor : MonoBehaviour
{
    /// <summary>
    /// The first instance to run Awake claims this field. A duplicate destroys its whole
    /// GameObject, not just this component.
    /// </summary>
    public static ControllerStatusMonitor Instance;

    [Header("UI Objekty")]
    [Tooltip("Zobrazí se, když není připojen vůbec žádný ovladač")]
    public GameObject missingP1Object; 
    [Tooltip("Zobrazí se, když chybí druhý ovladač")]
    public GameObject missingP2Object; 
    [Tooltip("Objekt s textem 'Podrž tlačítko pro přeskočení' - aktivuje se jen při 1 ovladači")]
    public GameObject skipMessageObject; 

    private bool isSkipped = false;

    void Awake()
    {
        // Vytvoření singletonu, aby skript běžel pouze jednou
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Pokud by existovala dvě instance, smaže se duplikát
            Destroy(gameObject);
        }
    }

    void OnEnable()
    {
        // Přihlášení k událostem, kdy se zapojí nebo odpojí zařízení
        InputSystem.onDeviceChange += OnDeviceChange;
        // Checking once on enable covers gamepads connected before the subscription existed.
        UpdateControllerStatus();
    }

    void OnDisable()
    {
        InputSystem.onDeviceChange -= OnDeviceChange;
        
        // Pokud skript skončí (například změnou scény), obnovíme normální hru
        Time.timeScale = 1f; 
    }

    private void OnDeviceChange(InputDevice device, InputDeviceChange change)
    {
        // Reagujeme na všechny typy gamepadů (PS, Xbox, atd.)
        if (device is Gamepad)
        {
            UpdateControllerStatus();
        }
    }

    public void UpdateControllerStatus()
    {
        // After a skip, device changes no longer pause the game or show prompts.
        if (isSkipped) return;

        int count = Gamepad.all.Count;

        if (count == 0)
        {
            if (missingP1Object != null) missingP1Object.SetActive(true);
            if (missingP2Object != null) missingP2Object.SetActive(true);
            if (skipMessageObject != null) skipMessageObject.SetActive(false);
            // The pause halts scaled time only. Input callbacks and realtime waits keep running,
            // which lets the skip hold work.
            Time.timeScale = 0f; 
        }
        else if (count == 1)
        {
            if (missingP1Object != null) missingP1Object.SetActive(false);
            if (missingP2Object != null) missingP2Object.SetActive(true);
            if (skipMessageObject != null) skipMessageObject.SetActive(true);
            Time.timeScale = 0f;
        }
        else // 2 nebo více
        {
            if (missingP1Object != null) missingP1Object.SetActive(false);
            if (missingP2Object != null) missingP2Object.SetActive(false);
            if (skipMessageObject != null) skipMessageObject.SetActive(false);
            Time.timeScale = 1f;
        }
    }

    /// <summary>
    /// Tato metoda je volána po podržení tlačítka pro přeskočení.
    /// </summary>
    public void SkipAndResume()
    {
        isSkipped = true;
        Time.timeScale = 1f;
        
        // Vypneme UI, i kdyby gamepad nebyl stále připojen
        if (missingP1Object != null) missingP1Object.SetActive(false);
        if (missingP2Object != null) missingP2Object.SetActive(false);
        if (skipMessageObject != null) skipMessageObject.SetActive(false);
        
        Debug.Log("Monitorování přeskočeno. Hra spuštěna.");
        // Disabling triggers OnDisable, which unsubscribes and forces timeScale back to 1.
        this.enabled = false; // Vypnutí tohoto skriptu
    }
}
