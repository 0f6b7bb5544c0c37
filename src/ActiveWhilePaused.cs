/*
 * Rotates the object about its up axis by unscaled time, so the spinning and the Escape log
 * continue while Time.timeScale is zero.
 */
using UnityEngine;

public class ActiveWhilePaused : MonoBehaviour
{
    void Update()
    {
        // Příklad: Rotace objektu
        float rotationSpeed = 5f;
        transform.Rotate(Vector3.up, rotationSpeed * Time.unscaledDeltaTime);

        // Příklad: Vstup z klávesnice
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("Hra je stopnutá, ale já stále reaguji!");
        }
    }
}
