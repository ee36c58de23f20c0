/*
 * Save request that carries the object to write; starting it passes the transaction to the
 * storage's platform save.
 */
namespace Reptile
{
    public class SaveTransaction<T> : AFileTransaction where T : class
    {
        private T data;
        /// <summary>
        /// False until SetTransactionAsBackup is called; nothing clears it again, so a transaction
        /// marked as a backup stays one.
        /// </summary>
        private bool isBackupTransaction;
        
        public SaveTransaction(T data, string fileName, string directoryName, bool isLocal, DataSerializerFactory.FormatType formatType) : base(
            fileName, directoryName, isLocal, formatType)
        {
            this.data = data;
        }

        public T Data => data;
        public bool IsBackupTransaction => isBackupTransaction;

        public override void StartTransaction(AStorage storage)
        {
            storage.PlatformSaveData(this);
        }

        public override string ToString()
        {
            return "SaveTransaction\n" + base.ToString();
        }

        public void SetTransactionAsBackup()
        {
            isBackupTransaction = true;
        }
    }
}
