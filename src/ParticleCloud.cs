/*
 * An empty MonoBehaviour whose Start and Update callbacks do nothing.
 */
using UnityEngine;

public class ParticleCloud : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
