/*
 * Marks a respawn point. It registers itself with the scene's object register, and once reached it
 * saves its position and rotation as the stage's respawn point.
 */
using UnityEngine;

namespace Reptile;

public class PlayerSpawner : MonoBehaviour
{
    public bool isDefaultSpawnPoint;

    public bool isRespawner;

    internal bool isReached;

    private SaveManager saveManager;

    public void Awake()
    {
        SceneObjectsRegister.OnRegisterToSceneObjectsRegister += OnRegisterToSceneObjectsRegister;
    }

    /// <summary>
    /// Needs saveManager, which is set only when the register event fires. The child collider's
    /// object is turned off, so reaching the spawner once is enough.
    /// </summary>
    public void SetReached()
    {
        isReached = true;
        if (GetComponentInChildren<Collider>() != null)
        {
            GetComponentInChildren<Collider>().gameObject.SetActive(value: false);
        }
        Transform spawnerTransform = base.transform;
        StageProgress stageProgress = saveManager.CurrentSaveSlot.GetCurrentStageProgress();
        stageProgress.respawnPos = spawnerTransform.position;
        stageProgress.respawnRot = spawnerTransform.rotation.eulerAngles;
        saveManager.SaveCurrentSaveSlot();
    }

    public void OnDestroy()
    {
        SceneObjectsRegister.OnRegisterToSceneObjectsRegister -= OnRegisterToSceneObjectsRegister;
    }

    public bool PositionInsideBounds(Vector3 position)
    {
        // Inactive children are included because SetReached may have turned the box's object off.
        BoxCollider boundsBox = GetComponentInChildren<BoxCollider>(includeInactive: true);
        return boundsBox != null && PositionIsInside(position, boundsBox);
    }

    private bool PositionIsInside(Vector3 p_Point, BoxCollider p_Box)
    {
        // The point is moved into the box's local space, where size is in local units, and checked
        // with strict bounds on all three axes, so a point exactly on a face counts as outside.
        p_Point = p_Box.transform.InverseTransformPoint(p_Point) - p_Box.center;
        float halfX = p_Box.size.x * 0.5f;
        float halfY = p_Box.size.y * 0.5f;
        float halfZ = p_Box.size.z * 0.5f;
        if (p_Point.x < halfX && p_Point.x > 0f - halfX && p_Point.y < halfY && p_Point.y > 0f - halfY && p_Point.z < halfZ)
        {
            return p_Point.z > 0f - halfZ;
        }
        return false;
    }

    private void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
    {
        sceneObjectsRegister.RegisterPlayerSpawner(this);
        saveManager = Core.Instance.SaveManager;
    }
}
