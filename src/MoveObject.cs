/*
 * Moves an object back and forth along its enabled axes with LeanTween once the player is in the
 * launch or cruise phase. Update starts the motion at most once, recording the starting world
 * position. Move then tweens each enabled axis out and back, pausing PauseBetweenLoops seconds
 * before every leg, and each axis's return restarts only that axis.
 */
using UnityEngine;

public class MoveObject : MonoBehaviour
{
    public bool activateOnStart;
    public bool moveX;
	public float xTargetPosition;
	public float xSpeed;
	public bool moveY;
	public float yTargetPosition;
	public float ySpeed;
	public bool moveZ;
	public float zTargetPosition;
	public float zSpeed;
    public float PauseBetweenLoops;

    /// <summary>
    /// Holds transform.position, a world position, taken when the motion starts; every leg returns
    /// here.
    /// </summary>
    private Vector3 defaultLocalPosition;

    private bool started;

    void Start(){}

    void Update(){
        // Checked every frame until started; nothing in this class starts the motion when
        // activateOnStart is off.
        if(!started && activateOnStart){
            if(Player.Instance.launchingPhase || Player.Instance.cruisePhase){
                defaultLocalPosition = transform.position;
                started = true;
                Move();
            }
        }
    }

    /// <summary>
    /// The axis flags let each completion restart only its own axis, and the default call starts
    /// every enabled axis. The speed values are passed as LeanTween durations in seconds, so larger
    /// values move slower.
    /// </summary>
    public void Move(bool xAxis = true, bool yAxis = true, bool zAxis = true){
        if(moveX && xAxis){
            // Goes out twice the target offset along the object's right, returns, then Move
            // repeats the cycle of that axis alone. Each axis loops on its own timing.
            LeanTween.move(this.gameObject, defaultLocalPosition + xTargetPosition * 2 * transform.right, xSpeed).setDelay(PauseBetweenLoops).setOnComplete((object x) => {
                LeanTween.move(this.gameObject, defaultLocalPosition, xSpeed).setDelay(PauseBetweenLoops).setOnComplete(() => Move(true, false, false));
            });
        }
        if(moveY && yAxis){
            // Y goes twice yTargetPosition above the start and back: a start y of 1 with target 2
            // reaches 5, then returns to 1.
            LeanTween.moveY(this.gameObject, defaultLocalPosition.y + yTargetPosition * 2, ySpeed).setDelay(PauseBetweenLoops).setOnComplete((object x) => {
                LeanTween.moveY(this.gameObject, defaultLocalPosition.y, ySpeed).setDelay(PauseBetweenLoops).setOnComplete(() => Move(false, true, false));
            });
        }
        if(moveZ && zAxis){
            LeanTween.moveZ(this.gameObject, defaultLocalPosition.z + zTargetPosition * 2, zSpeed).setDelay(PauseBetweenLoops).setOnComplete((object x) => {
                LeanTween.moveZ(this.gameObject, defaultLocalPosition.z, zSpeed).setDelay(PauseBetweenLoops).setOnComplete(() => Move(false, false, true));
            });
        }
    }
}
