/*
 * Base for scene components whose state is saved per stage under a serialized uid. In Awake it
 * subscribes to the scene register's static event and registers itself when that event fires.
 * InitProgressable then either fetches the stored data for its uid and calls ReadFromData, or
 * calls SetDefaultData when the stage progress holds nothing for it. Subclasses supply all three
 * abstract hooks.
 */
namespace Reptile
{
    using UnityEngine;

    public abstract class AProgressable : MonoBehaviour 
    {
        public string Uid => uid;

        /// <summary>
        /// The same string is the key that InitProgressable looks up in StageProgress, so each
        /// instance needs its own value.
        /// </summary>
        [SerializeField] protected string uid = string.Empty;
        protected ProgressableData progressableData;
        protected ProgressableType progressableType;

        bool hasSaveData = false;

        public virtual void Awake()
        {
            SceneObjectsRegister.OnRegisterToSceneObjectsRegister += OnRegisterToSceneObjectsRegister;
        }

        public virtual void OnDestroy()
        {
            progressableData = null;
            // Removing the handler from the static event stops a destroyed component from being
            // called on a later registration.
            SceneObjectsRegister.OnRegisterToSceneObjectsRegister -= OnRegisterToSceneObjectsRegister;
        }

        public void InitProgressable(StageProgress stageProgress)
        {
            hasSaveData = stageProgress.HasProgressableData(uid);
            if (hasSaveData)
            {
                progressableData = stageProgress.GetProgressableData(uid);
                ReadFromData();
            }
            else
            {
                SetDefaultData(stageProgress);
            }
        }
        
        protected virtual void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
        {
            sceneObjectsRegister.RegisterProgressableObject(this);
        }
        
        public abstract void ReadFromData();
        public abstract void SetDefaultData(StageProgress stageProgress);
        public abstract void WriteToData();
    }
}
