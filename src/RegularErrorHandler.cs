/*
 * Concrete AErrorHandler that builds each error type with the AStorage it was given and adds it to
 * the queue. Each method returns the new error only when the queue accepts it. It returns null
 * when an equal error is already waiting or an unfinished error of that type is running.
 */
using UnityEngine;

namespace Reptile
{
	public class RegularErrorHandler : AErrorHandler
	{
		public RegularErrorHandler(GameObject errorQueuePrefab, AStorage storage) : base(errorQueuePrefab)
		{
			this.storage = storage;
		}

		public override IError HandleNoDiskSpaceSaveError(ATransaction saveTransaction, Overlay overlay)
		{
			NoDiskSpaceSaveError noDiskSpaceSaveError = new NoDiskSpaceSaveError(saveTransaction, overlay);

			if (this.AddErrorToQueue(noDiskSpaceSaveError))
			{
				return noDiskSpaceSaveError;
			}

			return null;
		}

		public override IError HandleCorruptedDataLoadError(ATransaction loadTransaction, Overlay overlay, string dataObjectName, string customPopupMessage)
		{
			CorruptedDataLoadError corruptedDataLoadError = new CorruptedDataLoadError(overlay, loadTransaction, this.storage, dataObjectName, customPopupMessage);

			if (this.AddErrorToQueue(corruptedDataLoadError))
			{
				return corruptedDataLoadError;
			}

			return null;
		}

		public override IError HandleCorruptedSaveSlotLoadError(ATransaction loadTransaction, Overlay overlay, SaveManager saveManager)
		{
			// A save-slot load not typed as LoadTransaction<SaveSlotData> gets no error and null
			// is returned; the recovery reads the slot Data and FileName from that type.
			if (loadTransaction is LoadTransaction<SaveSlotData>)
			{
				return this.AddCorruptedSaveSlotLoadError(loadTransaction as LoadTransaction<SaveSlotData>, overlay, saveManager);
			}

			return null;
		}

		public override IError HandleCorruptedDataSaveError(ATransaction transaction, Overlay overlay)
		{
			CorruptedDataSaveError corruptedDataSaveError = new CorruptedDataSaveError(transaction, this.storage);

			if (this.AddErrorToQueue(corruptedDataSaveError))
			{
				return corruptedDataSaveError;
			}

			return null;
		}

		private IError AddCorruptedSaveSlotLoadError(LoadTransaction<SaveSlotData> loadTransaction, Overlay overlay, SaveManager saveManager)
		{
			// The localizer comes from Core.Instance, so Core must exist when this runs.
			CorruptedSaveSlotLoadError noDiskSpaceSaveError = new CorruptedSaveSlotLoadError(overlay, saveManager, loadTransaction, this.storage, Core.Instance.Localizer);

			if (this.AddErrorToQueue(noDiskSpaceSaveError))
			{
				return noDiskSpaceSaveError;
			}

			return null;
		}

		private AStorage storage;
	}
}
