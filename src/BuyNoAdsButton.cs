using UnityEngine;

/// <summary>
/// The button that buys no ads; MonetizationManager hides it once ads are removed.
/// </summary>
public class BuyNoAdsButton : MonoBehaviour
{
}
