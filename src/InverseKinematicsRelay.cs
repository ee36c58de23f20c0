/*
 * Passes Unity's OnAnimatorIK callback for each layer to the CharacterVisual on this object or one
 * of its parents, which is cached in Awake.
 */
using UnityEngine;

namespace Reptile;

public class InverseKinematicsRelay : MonoBehaviour
{
	protected CharacterVisual characterVisual;

	private void Awake()
	{
		characterVisual = GetComponentInParent<CharacterVisual>();
	}

	private void OnAnimatorIK(int layerIndex)
	{
		characterVisual.InverseKinematics(layerIndex);
	}
}
