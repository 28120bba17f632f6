/*
 * Empty Unity component whose Start and Update hooks do nothing.
 */
using Mirror;
using UnityEngine;

public class GameState : MonoBehaviour
{

    void Start()
    {

    }
    void Update()
    {
        
    }
}
