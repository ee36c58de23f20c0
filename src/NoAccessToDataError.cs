/*
 * Tells the player that stored data could not be accessed. While the transaction has made fewer
 * than MAX_ATTEMPTS attempts, the popup offers retry (RETRY) or cancel (FAILED). Once attempts
 * reach 3, only an OK button is shown, and it fails the error. The error finishes as soon as a
 * button is pressed.
 */
namespace Reptile
{
	public class NoAccessToDataError : ABaseError, ITransactionError
	{
		private const int MAX_ATTEMPTS = 3;

		public NoAccessToDataError(ATransaction transaction, Overlay overlay) : base(AErrorHandler.ErrorType.NO_ACCESS)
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
			if(this.transaction.Attempts < MAX_ATTEMPTS)
			{
				this.ShowRetryPopup();
				return;
			}

			this.ShowStopPopup();
		}

		private void ShowRetryPopup()
		{
			// Both popups pass an empty argument array, so their texts take no inserted values.
			this.overlay.ShowPopup("ERROR_NO_ACCESS_EXT", "PROMPT_RETRY", "BT_CANCEL", new UIPopup.OnPopupButtonCallback(this.OnPressedTryAgainButton), new UIPopup.OnPopupButtonCallback(this.OnPressedCancelButton), new string[0]);
		}

		private void ShowStopPopup()
		{
			this.overlay.ShowPopup("ERROR_NO_ACCESS", "BT_OK", new UIPopup.OnPopupButtonCallback(this.OnPressedCancelButton), new string[0]);
		}

		private void OnPressedTryAgainButton()
		{
			this.ChangeStatus(ErrorHandlingResult.RETRY);
			this.FinishErrorHandling();
		}

		private void OnPressedCancelButton()
		{
			this.ChangeStatus(ErrorHandlingResult.FAILED);
			this.FinishErrorHandling();
		}

		private ATransaction transaction;
		private Overlay overlay;
	}
}
