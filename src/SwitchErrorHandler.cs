/*
 * Error handler that turns storage failures into queued error objects, handing its storage to the
 * errors that may delete files. Each Handle method builds its error and returns it only if
 * AddErrorToQueue accepts it, otherwise null.
 */
using UnityEngine;

namespace Reptile
{
    public class SwitchErrorHandler : AErrorHandler
	{
		private AStorage storage;

        public SwitchErrorHandler(GameObject errorQueuePrefab, AStorage storage) : base (errorQueuePrefab)
		{
			this.storage = storage;
		}

        public override IError HandleCorruptedDataLoadError(ATransaction loadTransaction, Overlay overlay,
            string dataObjectName, string customPopupMessage)
		{
			SwitchCorruptedDataLoadError error = new SwitchCorruptedDataLoadError(loadTransaction, overlay,
                storage, dataObjectName, customPopupMessage);

			if (AddErrorToQueue(error))
            {
				return error;
            }

            return null;
        }

		public override IError HandleCorruptedDataSaveError(ATransaction saveTransaction, Overlay overlay)
		{
			SwitchCorruptedDataSaveError error = new SwitchCorruptedDataSaveError(saveTransaction);

			if (AddErrorToQueue(error))
			{
				return error;
			}

			return null;
        }

        public override IError HandleCorruptedSaveSlotLoadError(ATransaction loadTransaction, Overlay overlay,
            SaveManager saveManager)
		{
            // Only a LoadTransaction<SaveSlotData> can be recovered from a backup; other
            // transaction types get null, and nothing is queued.
            if (loadTransaction is LoadTransaction<SaveSlotData>)
            {
                return AddCorruptedSaveSlotLoadError(loadTransaction as LoadTransaction<SaveSlotData>,
                    overlay, saveManager);
            }

            return null;
        }

		/// <summary>
		/// No-disk-space errors use NoDiskSpaceSaveError with the overlay and are queued the same
		/// way.
		/// </summary>
		public override IError HandleNoDiskSpaceSaveError(ATransaction saveTransaction, Overlay overlay)
		{
			NoDiskSpaceSaveError error = new NoDiskSpaceSaveError(saveTransaction, overlay);

			if (AddErrorToQueue(error))
			{
				return error;
			}

			return null;
		}

		private IError AddCorruptedSaveSlotLoadError(LoadTransaction<SaveSlotData> loadTransaction,
			Overlay overlay, SaveManager saveManager)
		{
			SwitchCorruptedSaveSlotLoadError error = new SwitchCorruptedSaveSlotLoadError(overlay,
                saveManager, loadTransaction, storage);

			if (AddErrorToQueue(error))
			{
				return error;
			}

            return null;
        }
	}
}
