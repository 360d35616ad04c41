/*
 * Holds pin spawn settings and inactive pin and pin-group templates, reachable through the static
 * Instance that Awake sets.
 */
using UnityEngine;

public class SpawnManager : MonoBehaviour
{
    public static SpawnManager Instance;

    public int PinsPerCurve = 10;
    public int PinGroupPercentage;       //Chance, out of 100, that a pin slot gets a group instead

    //Templates, kept inactive
    public PinGroup PinGroupGO;
    public Pin PinModelGO;

    void Awake()
    {
        Instance = this;
    }
}
