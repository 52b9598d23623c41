/*
 * Drives a wanderer that alternates between standing idle and walking in a random horizontal
 * direction. Update turns it toward facingTarget and, once Time.time passes stateTimeOut,
 * GotoNextState chooses a new state, heading, speed and timeout. FixedUpdate moves the rigidbody
 * along facingTarget at movingTarget units per second.
 */
using UnityEngine;

public class scrAiSheep : MonoBehaviour
{

    public enum AiStates
    {
        IDLE,
        WALK,
        CHARGE,
        ATTACK,
        DIE,
        AFRAID,
        NONE
    }

    public float idleRangeMin, idleRangeMax;
    public float moveSpeedMin, moveSpeedMax;
    public float chargeSpeed;

    protected Vector3 facing;
    protected Vector3 facingTarget;

    protected float moving;
    protected float movingTarget;

    public float accel;

    protected float stateTimeOut;

    protected AiStates stateCurr;
    protected AiStates stateNext;

    // Use this for initialization
    void Awake()
    {

        stateCurr = AiStates.IDLE;
        stateNext = AiStates.NONE;
        // Timeout is uniform in the idle range; with min 2, max 5 and Random.value 0.4 it is 2 +
        // 0.4 * 3 = 3.2 seconds from now.
        stateTimeOut = Time.time + idleRangeMin + Random.value * (idleRangeMax - idleRangeMin);
        moving = 0;
        movingTarget = 0;


    }

    // Update is called once per frame
    void Update()
    {

        gameObject.transform.rotation = Quaternion.Slerp(gameObject.transform.rotation, Quaternion.LookRotation(facingTarget), Time.deltaTime * 5);

        if (CheckStateTime())
        {
            GotoNextState();
        }

    }

    void FixedUpdate()
    {
        // Speed scales with facingTarget's length, which is at most 1 because its y was zeroed.
        // For example, (0.6, 0.8, 0) becomes (0.6, 0, 0), giving 0.6 of movingTarget.
        rigidbody.MovePosition(rigidbody.position + (movingTarget * facingTarget * Time.deltaTime));
    }

    private bool CheckStateTime()
    {

        if (Time.time > stateTimeOut)
        {
            return true;
        }

        return false;
    }

    private void GotoNextState()
    {
        // A queued stateNext takes priority; this branch does not set a new timeout, heading or
        // speed.
        if (stateNext != AiStates.NONE)
        {
            stateCurr = stateNext;
        }
        else
        {
            if (stateCurr == AiStates.IDLE)
            {
                stateCurr = AiStates.WALK;
                // Walking time reuses the idle range, not a separate walk range.
                stateTimeOut = Time.time + idleRangeMin + Random.value * (idleRangeMax - idleRangeMin);

                facingTarget = Random.onUnitSphere;
                facingTarget.y = 0f;


                movingTarget = moveSpeedMin + Random.value * (moveSpeedMax - moveSpeedMin);

            }
            else if (stateCurr == AiStates.WALK)
            {
                stateCurr = AiStates.IDLE;
                stateTimeOut = Time.time + idleRangeMin + Random.value * (idleRangeMax - idleRangeMin);

                facingTarget = Random.onUnitSphere;
                facingTarget.y = 0f;

                movingTarget = 0;
            }


        }
    }
}
