/*
 * Start and Update are empty, so attaching this component does nothing.
 */
using UnityEngine;

public class NewMonoBehaviourScript : MonoBehaviour
{
    void Start()
    {
        
    }
    
    
    void Update()
    {
        
    }
}
