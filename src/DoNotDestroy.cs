/*
 * Keeps this game object alive across scene loads until something destroys it explicitly.
 */
using UnityEngine;

public class DoNotDestroy : MonoBehaviour 
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
