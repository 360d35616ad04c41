using UnityEngine;

public class Pin : MonoBehaviour
{
    public Renderer PinBodyRenderer;
    public Renderer PinBorderRenderer;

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
