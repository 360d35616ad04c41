/*
 * Exposes the ambient AudioSource through the static Instance that Awake sets.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;

    public AudioSource AmbiantSound;

    void Awake()
    {
        Instance = this;
    }
}
