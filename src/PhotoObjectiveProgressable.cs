/*
 * Stores in stage progress whether this object has been photographed. ReadFromData and WriteToData
 * move the flag between the component and its PhotoObjectProgress record, and SetDefaultData
 * creates that record with the flag false.
 */
using UnityEngine;

namespace Reptile
{
    public class PhotoObjectiveProgressable : AProgressable
    {
        private bool hasPhotographedObject;
        public bool HasPhotoGraphedObject
        {
            get { return hasPhotographedObject; }
        }

        public void MadePhotograph()
        {
            hasPhotographedObject = true;
            // Writing also saves the current save slot immediately, so the photo persists without
            // waiting for another save.
            WriteToData();
        }

        public override void ReadFromData()
        {
            PhotoObjectProgress photoObjectProgress = (PhotoObjectProgress)progressableData;
            hasPhotographedObject = photoObjectProgress.hasPhotographedObject;
        }

        public override void SetDefaultData(StageProgress stageProgress)
        {
            progressableData = stageProgress.CreateProgressableData(uid, ProgressableType.PHOTO_PROGRESS);

            ((PhotoObjectProgress)progressableData).hasPhotographedObject = false;
        }

        public override void WriteToData()
        {
            ((PhotoObjectProgress)progressableData).hasPhotographedObject = hasPhotographedObject;

            Core.Instance.SaveManager.SaveCurrentSaveSlot();
        }
    }
}
