using UnityEngine;
using BansheeGz.BGSpline.Curve;

/// <summary>
/// Holds the track curve; items are placed by their distance along it.
/// </summary>
public class CurveManager : MonoBehaviour
{
    public static CurveManager Instance;

    public BGCurve Curve;

    private BGCurveBaseMath curveMath;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Made on first use, once the track's points are in place.
    /// </summary>
    BGCurveBaseMath CurveMath{
        get{
            if(curveMath == null){
                curveMath = new BGCurveBaseMath(Curve, new BGCurveBaseMath.Config(BGCurveBaseMath.Fields.PositionAndTangent));
            }
            return curveMath;
        }
    }

    public Vector3 CalcPositionByDistance(float distance){
        return CurveMath.CalcPositionByDistance(distance);
    }

    public Vector3 CalcTangentByDistance(float distance){
        return CurveMath.CalcTangentByDistance(distance);
    }

    /// <summary>
    /// Places an item as ObstacleBlock does: its z is read as a distance along the curve and its x
    /// as a sideways offset.
    /// </summary>
    public void PlaceOnCurve(Transform item){
        float z = item.position.z;
        float x = item.position.x;
        item.position = CalcPositionByDistance(z);
        item.forward = CalcTangentByDistance(z);
        item.position += item.right * x;
    }
}
