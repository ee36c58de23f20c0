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

    public void SetReached()
    {
        isReached = true;
        // The trigger collider is disabled so the checkpoint cannot fire again.
        if (GetComponentInChildren<Collider>() != null)
        {
            GetComponentInChildren<Collider>().gameObject.SetActive(value: false);
        }
        Transform transform = base.transform;
        // saveManager is set only by the register callback, so this must run after registration.
        StageProgress stageProgress = saveManager.CurrentSaveSlot.GetCurrentStageProgress();
        stageProgress.respawnPos = transform.position;
        stageProgress.respawnRot = transform.rotation.eulerAngles;
        saveManager.SaveCurrentSaveSlot();
    }

    public void OnDestroy()
    {
        SceneObjectsRegister.OnRegisterToSceneObjectsRegister -= OnRegisterToSceneObjectsRegister;
    }

    public bool PositionInsideBounds(Vector3 position)
    {
        // Inactive colliders are included, because reaching the checkpoint deactivates its
        // collider.
        BoxCollider componentInChildren = GetComponentInChildren<BoxCollider>(includeInactive: true);
        return componentInChildren != null && PositionIsInside(position, componentInChildren);
    }

    private bool PositionIsInside(Vector3 p_Point, BoxCollider p_Box)
    {
        // Converting to box-local space accounts for rotation and scale. Comparisons are strict,
        // so a point on a face counts as outside.
        p_Point = p_Box.transform.InverseTransformPoint(p_Point) - p_Box.center;
        float num = p_Box.size.x * 0.5f;
        float num2 = p_Box.size.y * 0.5f;
        float num3 = p_Box.size.z * 0.5f;
        if (p_Point.x < num && p_Point.x > 0f - num && p_Point.y < num2 && p_Point.y > 0f - num2 && p_Point.z < num3)
        {
            return p_Point.z > 0f - num3;
        }
        return false;
    }

    private void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
    {
        sceneObjectsRegister.RegisterPlayerSpawner(this);
        saveManager = Core.Instance.SaveManager;
    }
}
