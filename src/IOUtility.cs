using System;
using System.IO;
using UnityEngine;

namespace Reptile
{
	public static class IOUtility
	{
		public static string GetRootDirectoryRelative(string directory)
		{
			string[] array = directory.Split(new char[]
			{
				Path.DirectorySeparatorChar,
				Path.AltDirectorySeparatorChar
			}, StringSplitOptions.RemoveEmptyEntries);
			if (array.Length != 0)
			{
				return array[0];
			}
			return string.Empty;
		}

		public static string GenerateUniqueNewFilePath(string currentFilePath, bool fileExists)
		{
			int num = 0;
			string text = currentFilePath;
			string directoryName = Path.GetDirectoryName(currentFilePath);
			string text2 = Path.GetFileNameWithoutExtension(currentFilePath);
			string extension = Path.GetExtension(currentFilePath);
			while (fileExists && num < 1000)
			{
				text = Path.Combine(directoryName, text2 + num.ToString() + extension);
				fileExists = File.Exists(text);
				num++;
			}
			return text;
		}
	}
}
