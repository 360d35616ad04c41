/*
 * An obstacle block that is placed onto the track curve at most once and can be blown up, hiding
 * its model while particles play.
 */
using UnityEngine;

public class ObstacleBlock : MonoBehaviour
{
    public GameObject BlockModelGO;
    public ParticleSystem ExplosionParticles;

    private bool adaptedToCurve;

    void Start(){}

    void Update(){}

    /// <summary>
    /// Called by ObstacleBlockGroup so that a block inside an already placed group is not placed
    /// again on its own.
    /// </summary>
    public void SetAdapted(){
        adaptedToCurve = true;
    }

    public void AdaptToCurve(){
        if(adaptedToCurve)return;

        adaptedToCurve = true;

        // The authored z is read as distance along the curve and x as a sideways offset along the
        // curve's right, and the curve supplies the height. For example, z 40 and x 2 put the
        // block 40 units along the curve and 2 units to its right.
        float z = transform.position.z;
        float x = transform.position.x;

        transform.position = CurveManager.Instance.CalcPositionByDistance(z);

        transform.forward = CurveManager.Instance.CalcTangentByDistance(z);

        transform.position += transform.right * x;
    }

    public void Explode(){
        // The shared feedback particles use the block's first child MeshRenderer.
        FeedbackManager.Instance.PlayObstacleDestroyedParticles(transform.position, GetComponentInChildren<MeshRenderer>());
        BlockModelGO.SetActive(false);
        if(ExplosionParticles != null){ExplosionParticles.Play();}
    }
}
