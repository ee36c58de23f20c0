/*
 * Advances a BinaryReader past stage and object progress records without keeping their values.
 * Each record is one boolean, so exactly one byte is consumed and later reads stay aligned.
 */
using System.IO;
using UnityEngine;

namespace Reptile
{
	public static class SaveDataUtility
	{
		public static void ConsumeStageProgressVersionThree(BinaryReader reader)
		{
			SaveDataUtility.ConsumeObjectProgressVersionOne(reader);
		}

		public static void ConsumeObjectProgressVersionOne(BinaryReader reader)
		{
			reader.ReadBoolean();
		}
	}
}
