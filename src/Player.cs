/*
 * Holds the run's phase flags, with Awake publishing the newest instance as Instance.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player Instance;

    public bool launchingPhase;
    public bool cruisePhase;

    void Awake()
    {
        Instance = this;
    }
}
