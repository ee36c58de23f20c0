/*
 * Load request that carries the target object a serializer reads into; StartTransaction hands the
 * transaction to the storage's platform load routine.
 */
namespace Reptile
{
    public class LoadTransaction<T> : AFileTransaction where T : class
    {
        private T data;

        public T Data => data;

        public LoadTransaction(T data, string fileName, string directoryName, bool isLocal, DataSerializerFactory.FormatType formatType) : base(
            fileName, directoryName, isLocal, formatType)
        {
            this.data = data;
        }

        public override void StartTransaction(AStorage storage)
        {
            storage.PlatformLoadData(this);
        }

        /// <summary>
        /// Prefixes the base text with the transaction kind.
        /// </summary>
        public override string ToString()
        {
            return "LoadTransaction\n" + base.ToString();
        }
    }
}
