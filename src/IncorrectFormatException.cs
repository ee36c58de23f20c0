/*
 * Exception naming a file that could not be read and the DataSerializerFactory format type found
 * in it, both reported in its message.
 */
using System;

namespace Reptile
{
    public class IncorrectFormatException : Exception
    {
        private DataSerializerFactory.FormatType foundFormat;
        private string fileName = string.Empty;

        public IncorrectFormatException(string fileName, DataSerializerFactory.FormatType foundFormat) : base("Could not read file: " + fileName + ", unexpected format encountered: " + foundFormat.ToString())
        {
            this.fileName = fileName;
            this.foundFormat = foundFormat;
        }

        public override string ToString()
        {
            // Returns this text plus the stack trace instead of the default Exception output.
            return "Could not read file: " + this.fileName + ", unexpected format encountered: " + this.foundFormat.ToString() + "\n" + this.StackTrace;
        }
    }
}
