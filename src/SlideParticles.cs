/*
 * Spawns a copy of the grass particle prefab at a given point and plays it, then destroys it after
 * the prefab's duration plus its longest start lifetime.
 */
using UnityEngine;

public class SlideParticles : MonoBehaviour
{
    [Tooltip("Prefab particle systému trávy")]
    public ParticleSystem grassParticles;
    
    public void PlaySlideEffect(Vector3 spawnPosition)
    {
        if (grassParticles != null)
        {
            ParticleSystem particles = Instantiate(grassParticles, spawnPosition, Quaternion.identity);
            particles.Play();
            Destroy(particles.gameObject, particles.main.duration + particles.main.startLifetime.constantMax);
        }
    }
}
