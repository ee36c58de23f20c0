/*
 * Holds a directory path and a local flag for creating a directory. When started it calls
 * PlatformCreateDirectory, which sets the final status.
 */
using System.Text;

namespace Reptile{
	public class DirectoryCreateTransaction : ATransaction{

		public string DirectoryName => directoryName;
		public bool IsLocal => isLocal;

		private bool isLocal;
		private string directoryName = string.Empty;


		public DirectoryCreateTransaction(string directoryName, bool isLocal){
			// Paths built by AStorage arrive already combined with its storage root.
			this.directoryName = directoryName;
			this.isLocal = isLocal;
		}

		public override void StartTransaction(AStorage storage){
			storage.PlatformCreateDirectory(this);
		}

		public override string ToString(){
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("DirectoryCreateTransaction for directory: " + directoryName);

			return sb.ToString();
		}
	}
}
