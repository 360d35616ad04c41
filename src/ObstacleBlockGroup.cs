/*
 * Places a group of blocks onto the track curve as one unit and explodes all of its blocks, each
 * action happening at most once.
 */
using UnityEngine;

public class ObstacleBlockGroup : MonoBehaviour
{
    private bool exploded;
    private bool adaptedToCurve;

    void Start(){}

    void Update(){}

    public void AdaptGroup(){
        if(adaptedToCurve)return;

        adaptedToCurve = true;

        // z becomes distance along the curve and x the sideways offset, so child blocks keep their
        // layout relative to the group and turn with it.
        float z = transform.position.z;
        float x = transform.position.x;
        float y = transform.position.y;

        transform.position = CurveManager.Instance.CalcPositionByDistance(z);

        transform.forward = CurveManager.Instance.CalcTangentByDistance(z);

        transform.position += transform.right * x;

        // Marking the children stops Pattern's later per-block pass from mapping them again in
        // curve space.
        foreach(ObstacleBlock ob in GetComponentsInChildren<ObstacleBlock>()){
            ob.SetAdapted();
        }
    }

    public void ExplodeGroup(){
        // The flag makes repeat calls do nothing, so each block's Explode runs once per group.
        if(exploded)return;

        exploded = true;

        foreach(ObstacleBlock ob in GetComponentsInChildren<ObstacleBlock>()){
            ob.Explode();
        }
    }
}
