/*
 * Shows a no-disk-space popup for a failed save. Its single button marks the error RESOLVED rather
 * than RETRY and finishes it, so the queue moves on when the player clicks.
 */
namespace Reptile
{
	public class NoDiskSpaceSaveError : ABaseError, ITransactionError
	{
        public NoDiskSpaceSaveError(ATransaction transaction, Overlay overlay) : base(AErrorHandler.ErrorType.NO_DISK_SPACE)
        {
            this.transaction = transaction;
            this.overlay = overlay;
        }

        public ATransaction Transaction
        {
            get
            {
                return this.transaction;
            }
        }

        public override void HandleError()
        {
            this.overlay.ShowPopup("ERROR_NO_DISK_SPACE", "BT_OK", new UIPopup.OnPopupButtonCallback(this.OnClickedButton), new string[0]);
        }

        private void OnClickedButton()
        {
            this.ChangeStatus(ErrorHandlingResult.RESOLVED);
            this.FinishErrorHandling();
        }

        private ATransaction transaction;
        private Overlay overlay;
	}
}
