using UnityEngine;

/// <summary>
/// A group of pins, its children, spawned in one slot of a pin curve.
/// </summary>
public class PinGroup : MonoBehaviour
{
}
