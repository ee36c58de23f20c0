/*
 * Base for enemy animation tables; Init does nothing unless a subclass overrides it.
 */
using UnityEngine;

namespace Reptile;

[System.Serializable]
public class EnemyAnimInfos : MonoBehaviour
{
	public virtual void Init(EnemyAnimations target)
	{
	}
}
