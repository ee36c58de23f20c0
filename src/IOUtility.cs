/*
 * Path helpers: one returns the first component of a path, the other finds a free file name by
 * appending a number to the name.
 */
using System;
using System.IO;
using UnityEngine;

namespace Reptile
{
	public static class IOUtility
	{
		public static string GetRootDirectoryRelative(string directory)
		{
			// Both separator kinds are split on and empty entries dropped, so "/Assets/Foo" and
			// "Assets\Foo" both give "Assets"; an empty or separator-only path gives an empty
			// string.
			string[] pathParts = directory.Split(new char[]
			{
				Path.DirectorySeparatorChar,
				Path.AltDirectorySeparatorChar
			}, StringSplitOptions.RemoveEmptyEntries);
			if (pathParts.Length != 0)
			{
				return pathParts[0];
			}
			return string.Empty;
		}

		public static string GenerateUniqueNewFilePath(string currentFilePath, bool fileExists)
		{
			int suffix = 0;
			string candidatePath = currentFilePath;
			string directoryName = Path.GetDirectoryName(currentFilePath);
			string fileName = Path.GetFileNameWithoutExtension(currentFilePath);
			string extension = Path.GetExtension(currentFilePath);
			// Runs only while the caller reports a clash, trying name0, name1 and so on:
			// "save.dat" becomes "save0.dat" if that is free. With no clash the input path is
			// returned, and after suffix 999 the last candidate is returned even if it exists.
			while (fileExists && suffix < 1000)
			{
				candidatePath = Path.Combine(directoryName, fileName + suffix.ToString() + extension);
				fileExists = File.Exists(candidatePath);
				suffix++;
			}
			return candidatePath;
		}
	}
}
