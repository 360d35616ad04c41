/*
 * Lays a level chunk's contents onto the track. ApplyPatternToGeneratedCurve maps the trigger,
 * pins, bonuses, block groups and blocks from straight-line z and x coordinates onto the shared
 * curve, and it first builds pins along the chunk's own pin curve. Static fields carry the
 * previous pin curve's end and the pin on/off streak from one pattern to the next, so consecutive
 * patterns continue each other. SetTheme recolours pins, and ApplyPatternToCurve repeats the
 * mapping against a curve passed in.
 */
using System.Collections.Generic;
using UnityEngine;
using BansheeGz.BGSpline.Curve;

public class Pattern : MonoBehaviour
{
#region Static variables
    /// <summary>
    /// Vector3.zero means there is no earlier pin curve; otherwise the next pin curve starts 5
    /// units further along world z.
    /// </summary>
    public static Vector3 lastCurveEnd = Vector3.zero;
    public static float lastCurveEndAngle = 0f;

    /// <summary>
    /// Whether pins are currently being placed, and how many slots in a row have kept that state;
    /// both carry on from one pattern to the next.
    /// </summary>
    public static bool spawnState = false;
    public static int sameState = 0;
#endregion

#region Editor variables
    public int MinimumLevel;

    public GameObject trigger;

    private bool hasBeenTouched;
#endregion

#region Variables
    public int spawnedInLevel = -1;

    public List<Pin> pins = new List<Pin>();            //All the pins contained in the pattern
    public List<GameObject> blocks = new List<GameObject>();
#endregion

    //Variables used to generate the pattern
    public GameObject timerPowerup;

    public BGCurve PinCurve;        //Curve used to place pins according to the pattern

    void Start()
    {
        InitializeBlocks();

        float r = UnityEngine.Random.Range(0f, 100f);
        if(r < 50){
        }
    }

	void Update(){
    }

    public void InitializeBlocks(){
    }

    /// <summary>
    /// Rebuilds the pin list from children, then sets textures through Renderer.material, which
    /// gives each renderer its own material instance.
    /// </summary>
    public void SetTheme(LevelTheme t){
        pins.Clear();
        pins = new List<Pin>(GetComponentsInChildren<Pin>());

        foreach(Pin p in pins){
            if(p.PinBodyRenderer != null){
                p.PinBodyRenderer.material.mainTexture = t.PinColor;
            }

            if(p.PinBorderRenderer != null){
                p.PinBorderRenderer.material.mainTexture = t.PinStripeColor;
            }
        }
    }

    /// <summary>
    /// Groups are mapped before single blocks so that blocks inside a group are already marked and
    /// skip a second mapping. Pins spawned by SpawnPinsOnCurve are children by then, so the pin
    /// loop reaches them too.
    /// </summary>
    public void ApplyPatternToGeneratedCurve(){
        AdaptTriggerToCurve();
        SpawnPinsOnCurve();

        foreach(Pin p in GetComponentsInChildren<Pin>()){
            p.AdaptToCurve();
        }

        foreach(BonusPickable bp in GetComponentsInChildren<BonusPickable>()){
            bp.AdaptToCurve();
        }

        foreach(ObstacleBlockGroup obg in GetComponentsInChildren<ObstacleBlockGroup>()){
            obg.AdaptGroup();
        }

        foreach(ObstacleBlock ob in GetComponentsInChildren<ObstacleBlock>()){
            ob.AdaptToCurve();
        }
    }

    /// <summary>
    /// Maps pins and blocks against the given curve with the same z-as-distance and x-as-offset
    /// rule, without the one-shot flags.
    /// </summary>
    public void ApplyPatternToCurve(BGCurve curve){
        BGCurveBaseMath baseMath = new BGCurveBaseMath(curve, new BGCurveBaseMath.Config(BGCurveBaseMath.Fields.PositionAndTangent));

        foreach(Pin p in GetComponentsInChildren<Pin>()){
            float z = p.transform.position.z;
            // Gravity is turned off so a moved pin stays on the curve.
            p.GetComponent<Rigidbody>().useGravity = false;

            // Items past the curve's total length are logged and left where they were.
            if(z < baseMath.GetDistance(-1)){

                float x = p.transform.position.x;

                p.transform.position = baseMath.CalcPositionByDistance(z);

                p.transform.forward = baseMath.CalcByDistance(BGCurveBaseMath.Field.Tangent, z);

                p.transform.position += p.transform.right * x;
            }else{
                Debug.LogError("too far : " + z + " out of " + baseMath.GetDistance(-1));
            }
        }

        foreach(ObstacleBlock ob in GetComponentsInChildren<ObstacleBlock>()){
            float z = ob.transform.position.z;

            if(z < baseMath.GetDistance(-1)){

                float x = ob.transform.position.x;

                ob.transform.position = baseMath.CalcPositionByDistance(z);

                ob.transform.forward = baseMath.CalcByDistance(BGCurveBaseMath.Field.Tangent, z);

                ob.transform.position += ob.transform.right * x;
            }else{
                Debug.LogError("too far : " + z + " out of " + baseMath.GetDistance(-1));
            }
        }
    }

    /// <summary>
    /// Maps the trigger with the same rule; it has no guard, so each call moves it again.
    /// </summary>
    private void AdaptTriggerToCurve(){
        float z = trigger.transform.position.z;
        float x = trigger.transform.position.x;

        trigger.transform.position = CurveManager.Instance.CalcPositionByDistance(z);

        trigger.transform.forward = CurveManager.Instance.CalcTangentByDistance(z);

        trigger.transform.position += trigger.transform.right * x;
    }

    public void SpawnPinsOnCurve(){
        if(PinCurve == null){
            return;
        }
        Debug.Log("Points : " + PinCurve.PointsCount);

        // Chains to the previous pattern by starting 5 units ahead of the last end; on the first
        // pattern the start gets a random x between -5 and 5 instead.
        if(lastCurveEnd != Vector3.zero){
            PinCurve.Points[0].PositionWorld = lastCurveEnd + Vector3.forward * 5f;
            PinCurve.Points[1].PointTransform.localEulerAngles = new Vector3(0f, lastCurveEndAngle, 0f);
        }else{
            Vector3 temp = PinCurve.Points[0].PositionLocal;
            temp.x = UnityEngine.Random.Range(-5f,5f);
            PinCurve.Points[0].PositionLocal = temp;
        }
        // The end point's yaw is then randomized within ±15 degrees, and that value is what the
        // next pattern reads.
        PinCurve.Points[1].PointTransform.localEulerAngles = new Vector3(0f, UnityEngine.Random.Range(-15f, 15f), 0f);

        lastCurveEnd = PinCurve.Points[1].PositionWorld;
        lastCurveEndAngle = PinCurve.Points[1].PointTransform.localEulerAngles.y;

        BGCurveBaseMath pinBaseMath = new BGCurveBaseMath(PinCurve, new BGCurveBaseMath.Config(BGCurveBaseMath.Fields.PositionAndTangent));

        // Slots sit evenly along the pin curve at i × length / PinsPerCurve; a length of 50 with
        // 10 pins gives distances 0, 5, … 45.
        for(int i = 0; i < SpawnManager.Instance.PinsPerCurve; i++){

            // Random.Range(0,100) gives 0–99, so the state flips with a 26% chance, but only once
            // the current run has lasted more than 2 slots.
            if(UnityEngine.Random.Range(0,100) <= 25 && sameState > 2){
                spawnState = !spawnState;
                sameState = 0;
            }else{
                sameState++;
            }

            if(spawnState){
                // A group may replace a pin only in slots 2 to PinsPerCurve-2, which is 2–8 for 10
                // pins, and placing one ends the run.
                if(UnityEngine.Random.Range(0, 100) < SpawnManager.Instance.PinGroupPercentage && i >= 2 && i <= SpawnManager.Instance.PinsPerCurve-2){
                    PinGroup pg = Instantiate(SpawnManager.Instance.PinGroupGO, transform);
                    pg.gameObject.SetActive(true);
                    pg.transform.position = pinBaseMath.CalcPositionByDistance(i * pinBaseMath.GetDistance(-1) / SpawnManager.Instance.PinsPerCurve);

                    pg.transform.forward = pinBaseMath.CalcTangentByDistance(i * pinBaseMath.GetDistance(-1) / SpawnManager.Instance.PinsPerCurve);

                    spawnState = false;
                    sameState = 0;
                }else{
                    // Single pins get a position but keep their prefab rotation here.
                    Pin p = Instantiate(SpawnManager.Instance.PinModelGO, transform);
                    p.gameObject.SetActive(true);
                    p.transform.position = pinBaseMath.CalcPositionByDistance(i * pinBaseMath.GetDistance(-1) / SpawnManager.Instance.PinsPerCurve);
                }
            }
        }
    }
}
