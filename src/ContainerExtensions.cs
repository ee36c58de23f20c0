/*
 * Finds a list index with a caller predicate or, when none is given, by Equals against the sought
 * object.
 */
using System;
using System.Collections.Generic;

namespace Reptile
{
	public static class ContainerExtensions
	{
		public static int FindIndexOf<T>(this List<T> list, T objectToFind, Predicate<T> match = null)
		{
			// Returns -1 when nothing matches.
			return list.FindIndex((match != null) ? match : ((T objectInList) => objectInList.Equals(objectToFind)));
		}
	}
}
