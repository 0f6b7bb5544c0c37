using UnityEngine;
using UnityEngine.InputSystem; // Nutné pro nový Input System
using UnityEngine.SceneManagement; // Nutné pro otevření scény Menu

public class GameController : MonoBehaviour
{
    private bool isPaused = false;

    // Musí být public, aby fungovaly odkazy v Input Action
    public void OnRestart(InputAction.CallbackContext context)
    {
        // Reagujeme jen na tlačítko (performed)
        if (context.performed)
        {
            Debug.Log("Vracím se do scény: Menu");
            Time.timeScale = 1f; // Vraceno do Menu vždy obnovit plynulý chod času
            // The time scale is reset before loading because timeScale persists across scene loads
            // and would leave the menu frozen.
            SceneManager.LoadScene("Menu");
        }
    }

    public void OnPause(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            // This toggle is independent of ControllerStatusMonitor. Either script can overwrite
            // the timeScale the other set.
            isPaused = !isPaused;

            if (isPaused)
            {
                Debug.Log("Hra zastavena");
                Time.timeScale = 0f; // ZMRAZÍ FYZIKU A ANIMACE
            }
            else
            {
                Debug.Log("Hra běží");
                Time.timeScale = 1f; // SPUSTÍ FYZIKU A ANIMACE
            }
        }
    }
}
