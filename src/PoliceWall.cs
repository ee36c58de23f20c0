/*
 * Raises a wall out of the ground while the player is wanted and lowers it again when the wanted
 * status ends, using a four-state machine that UpdateWall ticks from Core.OnUpdate. Awake
 * subscribes to the scene register event so the wall registers itself. InitSceneObject, the
 * IInitializableSceneObject entry point, starts the per-frame update and works out the down and up
 * positions from where the wall is placed in the scene. StateSwitch applies each state's entry
 * effects, such as snapping the wall, playing sounds and raising OnMovingDown, while UpdateWall
 * animates the moving states and picks the transitions.
 */
using DG.Tweening;
using Reptile.Phone;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace Reptile
{
    public class PoliceWall : MonoBehaviour, IInitializableSceneObject
    {
        public void Awake()
        {
            SceneObjectsRegister.OnRegisterToSceneObjectsRegister += OnRegisterToSceneObjectsRegister;
        }

        public void OnDestroy()
        {
            // Removes both handlers; UpdateWall is only added in InitSceneObject, and removing a
            // handler that was never added does nothing to a C# event.
            SceneObjectsRegister.OnRegisterToSceneObjectsRegister -= OnRegisterToSceneObjectsRegister;
            Core.OnUpdate -= UpdateWall;
        }

        public virtual void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
        {
            sceneObjectsRegister.RegisterSceneObject(this);
        }

        public void InitSceneObject()
        {
            Core.OnUpdate += UpdateWall;
            // Down keeps the wall's x and z but takes the edge's height. With the wall placed at y
            // 5 and the edge at y 1, down is y 1, wallHeight is 4 and up is y 5 again, so the up
            // position is where the wall was placed.
            downPosition = new Vector3(moveableWall.position.x, edge.position.y, moveableWall.position.z);
            wallHeight = moveableWall.position.y - downPosition.y;
            upPosition = new Vector3(downPosition.x, downPosition.y + wallHeight, downPosition.z);
            // Applies the starting state's entry effects; state defaults to down, the enum's first
            // member, so the wall snaps to its down position.
            StateSwitch(state);
        }

        private void StateSwitch(PoliceWall.State newState)
        {
            // Resetting stateTime is what makes the interpolation in each moving state start again
            // from 0.
            stateTime = 0f;
            state = newState;
            switch (state)
            {
                case State.down:
                    moveableWall.position = downPosition;
                    return;
                case State.movingUp:
                    Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.EnvironmentSfx, AudioClipID.policeWallUp, audioSource, 0f);
                    return;
                case State.up:
                    moveableWall.position = upPosition;
                    return;
                case State.movingDown:
                    Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.EnvironmentSfx, AudioClipID.policeWallDown, audioSource, 0f);
                    // The event fires only while the player still has some health.
                    if (WorldHandler.instance.GetCurrentPlayer().GetNormalizedHP() > 0)
                        OnMovingDown.Invoke();
                    return;
            }
        }

        private void UpdateWall()
        {
            if (WantedManager.instance.Wanted)
            {
                timeOutOfSight += Core.dt;
            }
            else
            {
                timeOutOfSight = 0;
            }
            stateTime += Core.dt;
            switch (state)
            {
                case State.down:
                    if (WantedManager.instance.Wanted)
                    {
                        StateSwitch(State.movingUp);
                        return;
                    }
                    break;
                case State.movingUp:
                    // Lerp clamps its fraction at 1, so after 1.2 seconds the wall sits exactly at
                    // upPosition and the Approximately check ends the rise. A wanted status that
                    // ends mid-rise is only acted on once the wall reaches the up state.
                    moveableWall.position = Vector3.Lerp(downPosition, upPosition, stateTime / 1.2f);
                    if (Mathf.Approximately(moveableWall.position.y, upPosition.y))
                    {
                        StateSwitch(State.up);
                        return;
                    }
                    break;
                case State.up:
                    if (!WantedManager.instance.Wanted)
                    {
                        StateSwitch(State.movingDown);
                        return;
                    }
                    break;
                case State.movingDown:
                    moveableWall.position = Vector3.Lerp(upPosition, downPosition, stateTime / 1.2f);
                    if (Mathf.Approximately(moveableWall.position.y, downPosition.y))
                    {
                        StateSwitch(State.down);
                        return;
                    }
                    break;
                default:
                    return;
            }
        }

        [SerializeField]
        private Transform moveableWall;

        [SerializeField]
        private Transform edge;

        private const float transitionSpeed = 5f;

        private PoliceWall.State state;

        private float wallHeight;

        private float stateTime;

        private Vector3 downPosition;

        private Vector3 upPosition;

        public AudioSource audioSource;

        public UnityEvent OnMovingDown;

        private float timeOutOfSight;

        private enum State
        {
            down,
            movingUp,
            up,
            movingDown
        }
    }
}
