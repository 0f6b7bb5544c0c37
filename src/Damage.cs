using UnityEngine;

/// <summary>
/// Holds a target and damage amount for other scripts to read; it does nothing by itself.
/// </summary>
public class Damage : MonoBehaviour
{
    public GameObject enemy;
    public int damage = 20;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }
}
