/*
 * Requests a file listing: when started it calls PlatformRetrieveDirectoryInfo, which fills
 * DirectoryFileNames and sets the status. BaseDirectory holds the full path, and SubDirectory
 * keeps the name as the caller gave it.
 */
using System.Text;

namespace Reptile{
	public class DirectoryInfoTransaction : ATransaction{

		public string BaseDirectory => baseDirectory;
		public string[] DirectoryFileNames{
			get { return directoryFileNames; }
			set { directoryFileNames = value; }
		}
		public string SubDirectory => subDirectory;
		public bool IsSaveSlotTransaction => isSaveSlotTransaction;

		/// <summary>
		/// Stays null until the platform fills it, and ToString skips the list while it is null.
		/// </summary>
		private string[] directoryFileNames;
		private string baseDirectory = string.Empty;
		private string subDirectory = string.Empty;
		private bool isSaveSlotTransaction = false;

		public DirectoryInfoTransaction(string baseDirectory, string subDirectory){
			this.baseDirectory = baseDirectory;
			this.subDirectory = subDirectory;
		}

		public override void StartTransaction(AStorage storage){
			storage.PlatformRetrieveDirectoryInfo(this);
		}

		public override string ToString(){
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("DirectoryInfoTransaction for directory: " + baseDirectory);
			sb.AppendLine("DirectoryInfoTransaction for subdirectory: " +  subDirectory);
			if(directoryFileNames != null){
				for(int i = 0; i < directoryFileNames.Length; ++i){
					sb.AppendLine("Diretory File name: " +  directoryFileNames[i]);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// AStorage.GetSlotsInfoFromStorage sets this before queuing.
		/// </summary>
		public void SetSaveSlotTransaction(){
			isSaveSlotTransaction = true;
		}
	}
}
