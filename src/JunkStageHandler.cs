/*
 * Gathers every Junk component under this object into one JunkBehaviour, restores them all in
 * Start, and then advances them on each core update with Core.dt until destroyed.
 */
using UnityEngine;

namespace Reptile
{
	public class JunkStageHandler : MonoBehaviour
	{
		private void Awake()
		{
			Junk[] componentsInChildren = base.GetComponentsInChildren<Junk>();
			junkBehaviour = new JunkBehaviour();
			junkBehaviour.Init(componentsInChildren);
			Core.OnUpdate += new Core.OnUpdateHandler(OnCoreUpdate);
		}

		private void OnCoreUpdate()
		{
			JunkBehaviour.JunkUpdate(junkBehaviour, Core.dt);
		}

		private void Start()
		{
			JunkBehaviour.RestoreAll(junkBehaviour);
		}

		private void OnDestroy()
		{
			Core.OnUpdate -= new Core.OnUpdateHandler(OnCoreUpdate);
		}

		private JunkBehaviour junkBehaviour;
	}
}
