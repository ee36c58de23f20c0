// Plain stand-in for Steam (Steamworks.NET): SteamRemoteStorage, the user's cloud as a folder under Application.persistentDataPath.
using System;
using System.IO;

namespace Steamworks
{
	/// <summary>
	/// The cloud is flat: files are keyed by file name only, in persistentDataPath/SteamCloud/(account id).
	/// </summary>
	public static class SteamRemoteStorage
	{
		/// <summary>The cloud space each user has for this app.</summary>
		private const ulong TotalQuotaBytes = 100UL * 1024 * 1024;

		private static readonly object sync = new object();

		/// <summary>Writes the file now; the RemoteStorageFileWriteAsyncComplete_t result follows on the next SteamAPI.RunCallbacks.</summary>
		public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData)
		{
			string path = PathOf(pchFile);
			var result = new RemoteStorageFileWriteAsyncComplete_t { m_eResult = EResult.k_EResultOK };
			if (path == null || pvData == null || cubData > pvData.Length)
				result.m_eResult = EResult.k_EResultInvalidParam;
			else
			{
				try
				{
					lock (sync)
					{
						Directory.CreateDirectory(Path.GetDirectoryName(path));
						using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
							stream.Write(pvData, 0, (int)cubData);
					}
				}
				catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
				{
					result.m_eResult = EResult.k_EResultIOFailure;
				}
			}
			return CallbackDispatcher.Complete(result, false);
		}

		/// <summary>Reads up to cubDataToRead bytes of the file into pvData; returns the count read (0 if there is no such file).</summary>
		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			string path = PathOf(pchFile);
			lock (sync)
			{
				if (path == null || !File.Exists(path))
					return 0;
				using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					int count = (int)Math.Min(stream.Length, Math.Min(cubDataToRead, pvData.Length));
					int read = 0;
					while (read < count)
					{
						int n = stream.Read(pvData, read, count - read);
						if (n == 0)
							break;
						read += n;
					}
					return read;
				}
			}
		}

		public static bool FileExists(string pchFile)
		{
			string path = PathOf(pchFile);
			lock (sync)
				return path != null && File.Exists(path);
		}

		public static bool FileDelete(string pchFile)
		{
			string path = PathOf(pchFile);
			lock (sync)
			{
				if (path == null || !File.Exists(path))
					return false;
				File.Delete(path);
				return true;
			}
		}

		public static int GetFileSize(string pchFile)
		{
			string path = PathOf(pchFile);
			lock (sync)
				return path != null && File.Exists(path) ? (int)new FileInfo(path).Length : 0;
		}

		public static int GetFileCount()
		{
			lock (sync)
				return Files().Length;
		}

		/// <summary>The name and size of the iFile-th file, in name order; an empty name past the end.</summary>
		public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes)
		{
			lock (sync)
			{
				string[] files = Files();
				if (iFile < 0 || iFile >= files.Length)
				{
					pnFileSizeInBytes = 0;
					return string.Empty;
				}
				pnFileSizeInBytes = (int)new FileInfo(files[iFile]).Length;
				return Path.GetFileName(files[iFile]);
			}
		}

		public static bool GetQuota(out ulong pnTotalBytes, out ulong puAvailableBytes)
		{
			ulong used = 0;
			lock (sync)
				foreach (string file in Files())
					used += (ulong)new FileInfo(file).Length;
			pnTotalBytes = TotalQuotaBytes;
			puAvailableBytes = used < TotalQuotaBytes ? TotalQuotaBytes - used : 0;
			return SteamSession.IsLoggedOn;
		}

		private static string Folder()
		{
			if (!SteamSession.IsLoggedOn)
				return null;
			return Path.Combine(UnityEngine.Application.persistentDataPath, "SteamCloud", SteamSession.AccountID.ToString());
		}

		/// <summary>The file's path in the cloud folder, or null when signed out or the name is not a plain file name.</summary>
		private static string PathOf(string fileName)
		{
			string folder = Folder();
			if (folder == null || string.IsNullOrEmpty(fileName) || Path.GetFileName(fileName) != fileName
				|| fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || fileName == "." || fileName == "..")
				return null;
			return Path.Combine(folder, fileName);
		}

		private static string[] Files()
		{
			string folder = Folder();
			if (folder == null || !Directory.Exists(folder))
				return Array.Empty<string>();
			string[] files = Directory.GetFiles(folder);
			Array.Sort(files, StringComparer.Ordinal);
			return files;
		}
	}
}
