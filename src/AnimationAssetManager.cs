/*
 * Loads baked animation data for each character type from the "characters" asset bundle and serves
 * it by type. For type indices 1 to 4, the loader fetches a binary text asset named after the
 * AnimationInstanceType value. It parses the asset in a fixed order: clip list, optional extra
 * bones, base bind poses, then bone textures. The results go into two parallel arrays indexed by
 * type, with slot 0 left empty. The synchronous and coroutine loaders share this one parsing path,
 * and both rebuild the arrays on every load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Reptile
{
	/// <summary>
	/// Carries no logic of its own; it only marks a GameObject through the IStaticMeshCombineTarget
	/// interface.
	/// </summary>
	public class StaticMeshCombineTarget : MonoBehaviour, IStaticMeshCombineTarget { }
	
	public class AnimationAssetManager : ASceneAssetLoader
	{
		public const string ANIMATION_BUNDLE_NAME = "characters";


		/// <summary>
		/// Looks the loader up from the assets registry on Core.Instance rather than keeping a
		/// static reference.
		/// </summary>
		public static AnimationAssetManager GetInstance()
		{
			return Core.Instance.Assets.GetAssetsLoader<AnimationAssetManager>();
		}
		
		// read from aniInfo
		private InstanceAnimationInstanceInfo[] animationInfos;
		/// <summary>
		/// Parallel to animationInfos: slot i holds the bone textures parsed from the same asset as
		/// animationInfos[i].
		/// </summary>
		internal AnimationTexture[]             animationTextures;

		public AnimationAssetManager(Assets assets) : base(assets) {}


		/// <summary>
		/// Returns null for type 0 without reading the array; any other value indexes it directly,
		/// so the array must be loaded and the value below 5.
		/// </summary>
		public InstanceAnimationInstanceInfo GetAnimationInfo(AnimationInstanceType type)
		{
			InstanceAnimationInstanceInfo animationInfo = null;
			if ((int) type != 0)
			{
				animationInfo = animationInfos[(int) type];
			}

			return animationInfo;
		}


		// read ainfo file
		private AnimationInstanceInfo[] ReadAnimationInfo(BinaryReader reader)
		{
			// Per clip the stream holds name, index, texture index, frame count, fps, root-motion
			// flag, wrap mode, per-frame motion if flagged, then events; reading out of this order
			// shifts every later value.
			int animationCount = reader.ReadInt32();
			AnimationInstanceInfo[] listAniInfo = new AnimationInstanceInfo[animationCount];
			for (int i = 0; i < animationCount; i++)
			{
				AnimationInstanceInfo animationInfo = new AnimationInstanceInfo();
				
				animationInfo.animationName     = reader.ReadString();
				// The hash is computed at load time from the name, not read from the stream.
				animationInfo.animationNameHash = animationInfo.animationName.GetHashCode();

				animationInfo.animationIndex = reader.ReadInt32();
				animationInfo.textureIndex   = reader.ReadInt32();

				animationInfo.totalFrame = reader.ReadInt32();
				animationInfo.fps        = reader.ReadInt32();

				animationInfo.rootMotion = reader.ReadBoolean();
				animationInfo.wrapMode   = (WrapMode) reader.ReadInt32();
				if (animationInfo.rootMotion)
				{
					// One velocity and one angular velocity per frame, so a 30-frame clip consumes
					// 30 × 6 = 180 floats.
					animationInfo.velocity        = new Vector3[animationInfo.totalFrame];
					animationInfo.angularVelocity = new Vector3[animationInfo.totalFrame];
					
					for (int j = 0; j < animationInfo.totalFrame; j++)
					{
						animationInfo.velocity[j].x = reader.ReadSingle();
						animationInfo.velocity[j].y = reader.ReadSingle();
						animationInfo.velocity[j].z = reader.ReadSingle();
						
						animationInfo.angularVelocity[j].x = reader.ReadSingle();
						animationInfo.angularVelocity[j].y = reader.ReadSingle();
						animationInfo.angularVelocity[j].z = reader.ReadSingle();
					}
				}
				
				int eventCount = reader.ReadInt32();
				// The list is created even when eventCount is 0, so a parsed clip never has a null
				// eventList.
				animationInfo.eventList = new List<AnimationInstanceEvent>();
				for (int j = 0; j < eventCount; j++)
				{
					AnimationInstanceEvent animationEvent = new AnimationInstanceEvent();
					animationEvent.function = reader.ReadString();

					animationEvent.floatParameter  = reader.ReadSingle();
					animationEvent.intParameter    = reader.ReadInt32();
					animationEvent.stringParameter = reader.ReadString();

					animationEvent.time = reader.ReadSingle();

					animationEvent.objectParameter = reader.ReadString();
					animationInfo.eventList.Add(animationEvent);
				}

				listAniInfo[i] = animationInfo;
			}

			// The returned array is ordered by name hash, not by stream order; animationIndex
			// still carries each clip's own index.
			Array.Sort(listAniInfo, new ComparerHash());
			return listAniInfo;
		}

		/// <summary>
		/// Reads a presence flag first; when it is false nothing more is consumed and the result is
		/// null rather than an empty ExtraBoneInfo.
		/// </summary>
		private ExtraBoneInfo ReadExtraBoneInfo(BinaryReader reader)
		{
			ExtraBoneInfo extraBoneInfo = null;
			
			bool existExtraBone = reader.ReadBoolean();
			if (existExtraBone)
			{
				int extraBoneCount = reader.ReadInt32();
				
				extraBoneInfo = new ExtraBoneInfo();
				extraBoneInfo.extraBone     = new string[extraBoneCount];
				extraBoneInfo.extraBindPose = new Matrix4x4[extraBoneCount];

				for (int i = 0; i < extraBoneCount; i++)
				{
					extraBoneInfo.extraBone[i] = reader.ReadString();
				}

				// All names come before all matrices; each matrix is 16 floats set through
				// Matrix4x4's single-index indexer, which Unity fills column by column.
				for (int i = 0; i < extraBoneCount; i++)
				{
					for (int j = 0; j < 16; j++)
					{
						extraBoneInfo.extraBindPose[i][j] = reader.ReadSingle();
					}
				}
			}

			return extraBoneInfo;
		}

		// read texture
		private void ReadAnimationTextures(BinaryReader reader, int typeIndex)
		{
			// RGBAHalf stores four 16-bit floats per texel, 8 bytes, so a 4×2 texture needs 64
			// bytes of raw data.
			TextureFormat textureFormat = TextureFormat.RGBAHalf;
			
			int textureCount = reader.ReadInt32();
			int blockWidth   = reader.ReadInt32();
			int blockHeight  = reader.ReadInt32();

			// allocate a animation texture
			AnimationTexture animationTexture = new AnimationTexture();
			animationTexture.boneTexture = new Texture2D[textureCount];
			animationTexture.type        = (AnimationInstanceType) typeIndex;

			animationTexture.blockWidth  = blockWidth;
			animationTexture.blockHeight = blockHeight;

			// The entry is stored in its slot before any image is read, so the slot is set even if
			// a later read throws.
			animationTextures[typeIndex] = animationTexture;

			for (int i = 0; i != textureCount; i++)
			{
				int width  = reader.ReadInt32();
				int height = reader.ReadInt32();

				int    dataLength = reader.ReadInt32();
				byte[] data       = new byte[dataLength];
				data = reader.ReadBytes(dataLength);

				Texture2D bakedTexture = new Texture2D(width, height, textureFormat, false);
				// set data
				bakedTexture.LoadRawTextureData(data);
				// Point filtering returns each texel's stored value exactly instead of blending it
				// with its neighbours.
				bakedTexture.filterMode = FilterMode.Point;
				// Apply uploads the raw data to the GPU; the texture has no mipmaps because the
				// constructor passed false.
				bakedTexture.Apply();
				animationTexture.boneTexture[i] = bakedTexture;
			}
		}
		
		
		
		/// <summary>
		/// Parses one asset in the fixed section order; when the asset is missing it logs and
		/// returns null.
		/// </summary>
		private InstanceAnimationInstanceInfo ReadOutAnimationInfo(TextAsset textAsset, int typeIndex)
		{
			InstanceAnimationInstanceInfo animationInfo = null;
			
			if (textAsset != null)
			{
				animationInfo = new InstanceAnimationInstanceInfo();

				byte[]       bytes        = textAsset.bytes;
				MemoryStream stream       = new MemoryStream(bytes);
				BinaryReader binaryReader = new BinaryReader(stream);
				
				animationInfo.listAniInfo = ReadAnimationInfo(binaryReader);

				animationInfo.extraBoneInfo = ReadExtraBoneInfo(binaryReader);

				// Base bind poses follow the extra-bone section, each again 16 floats.
				int bindPoseArrayCount = binaryReader.ReadInt32();
				animationInfo.baseBindPoses = new Matrix4x4[bindPoseArrayCount];

				for (int j = 0; j < bindPoseArrayCount; j++)
				{
					for (int k = 0; k < 16; k++)
					{
						animationInfo.baseBindPoses[j][k] = binaryReader.ReadSingle();
					}
				}

				// Textures come last in the stream and land in animationTextures[typeIndex] as a
				// side effect rather than in the returned object.
				ReadAnimationTextures(binaryReader, typeIndex);

				binaryReader.Close();
			}
			else
			{
				Debug.Log(String.Format("[AnimationAssetManager] Can't find animation info file for {0}.\n", (AnimationInstanceType) typeIndex)
				                       + "Make sure you added the animation info files to the correct asset bundle!");
			}

			return animationInfo;
		}

        /// <summary>
        /// Replaces both arrays with fresh five-slot arrays, dropping anything from an earlier
        /// load; slot 0 stays null for type 0.
        /// </summary>
        private void AllocateAnimationAssets()
        {
	        animationInfos    = new InstanceAnimationInstanceInfo[5];
	        animationInfos[0] = null;

	        animationTextures    = new AnimationTexture[5];
	        animationTextures[0] = null;
        }
		
		
		//-- ASceneAssetLoader start --
		public override void LoadAssets(AssetsToLoadData assetsToLoadData)
		{
			if (assetsToLoadData.loadCharacters)
			{
				AllocateAnimationAssets();
				
				// Starts at 1 because type 0 has no asset; each asset name is the enum member's
				// name.
				for (int i = 1; i < 5; i++)
				{
					string assetName = ((AnimationInstanceType) i).ToString();
					TextAsset textAsset = assets.LoadAssetFromBundle<TextAsset>(ANIMATION_BUNDLE_NAME, assetName);

					animationInfos[i] = ReadOutAnimationInfo(textAsset, i);
				}
			}
		}

		public override IEnumerator LoadAssetsASync(AssetsToLoadData assetsToLoadData)
		{
			if (assetsToLoadData.loadCharacters)
			{
				AllocateAnimationAssets();
				
				for (int typeIndex = 1; typeIndex < 5; typeIndex++)
				{
					string               assetName        = ((AnimationInstanceType) typeIndex).ToString();
					AssetBundleRequest   textAssetRequest = assets.LoadAssetFromBundleASync<TextAsset>(ANIMATION_BUNDLE_NAME, assetName);
					// Yielding the request suspends the coroutine until the bundle load completes.
					yield return textAssetRequest;
					
					// The as-cast gives null if the asset is missing or is not a TextAsset, and
					// ReadOutAnimationInfo then logs it.
					var textAsset = textAssetRequest.asset as TextAsset;
					animationInfos[typeIndex] = ReadOutAnimationInfo(textAsset, typeIndex);
				}
			}
		}
		
		/// <summary>
		/// Left empty, so editor loading fills no animation data.
		/// </summary>
		public override void LoadAssetsEditor(AssetsToLoadData assetsToLoadData)
		{
		}

		public override void UnloadAssets(AssetsToLoadData assetsToLoadData)
		{
			if (assetsToLoadData.loadCharacters)
			{
				// Only the info array is cleared; GetAnimationInfo with a non-zero type needs
				// another load before it is called.
				animationInfos = null;
			}
		}
		//-- ASceneAssetLoader end --
	}
	
}
