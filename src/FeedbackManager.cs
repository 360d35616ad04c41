using UnityEngine;

public class FeedbackManager : MonoBehaviour
{
    public static FeedbackManager Instance;

    public ParticleSystem ObstacleDestroyedParticles;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Plays the particles at the block, coloured with the block's material.
    /// </summary>
    public void PlayObstacleDestroyedParticles(Vector3 position, MeshRenderer renderer){
        ObstacleDestroyedParticles.transform.position = position;
        ObstacleDestroyedParticles.GetComponent<Renderer>().material = renderer.material;
        ObstacleDestroyedParticles.Play();
    }
}
