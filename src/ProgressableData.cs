using System.IO;

/*
    This class is used in order to save specific data to the save file. Note that this data
    will be serializable. This class is meant as a very simple data container with no
    complex behaviour or the ability for functions to be invoked or pass functions as parameters.
*/
namespace Reptile
{
    /// <summary>
    /// Base for the per-object save records. Each subclass sets progressableType in its
    /// constructor, matching the type the factory maps to that subclass.
    /// </summary>
    public abstract class ProgressableData : ISaveable
    {
        public string Uid
        {
            get => uid; 
            set => uid = value;
        }

        public ProgressableType ProgressableType => progressableType;

        protected string uid = string.Empty;
        protected ProgressableType progressableType;
        
        public abstract void Write(BinaryWriter writer);
        public abstract void Read(BinaryReader reader);
    }
}
