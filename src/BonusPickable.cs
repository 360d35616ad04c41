using UnityEngine;

public class BonusPickable : MonoBehaviour
{
    private bool adaptedToCurve;

    /// <summary>
    /// Placed on the track once, like ObstacleBlock.
    /// </summary>
    public void AdaptToCurve(){
        if(adaptedToCurve)return;

        adaptedToCurve = true;
        CurveManager.Instance.PlaceOnCurve(transform);
    }
}
