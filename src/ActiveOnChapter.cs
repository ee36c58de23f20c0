/*
 * Shows or hides its game object whenever a stage finishes initializing, keeping it active only
 * when the current objective's chapter appears in the chapters list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	public class ActiveOnChapter : MonoBehaviour
	{
		private void Awake()
		{
			StageManager.OnStageInitialized += new StageManager.OnStageInitializedDelegate(OnStageInitialized);
		}

		public void OnStageInitialized()
		{
			base.gameObject.SetActive(chapters.Contains(Story.GetCurrentObjectiveInfo().chapter));
		}

		public void OnDestroy()
		{
			StageManager.OnStageInitialized -= new StageManager.OnStageInitializedDelegate(OnStageInitialized);
		}

		public List<Story.Chapter> chapters;
	}
}
