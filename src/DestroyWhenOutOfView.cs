/*
 * Destroys its object on the first Core update where WorldHandler reports its position off screen,
 * unhooking from Core.OnUpdate first.
 */
using UnityEngine;

namespace Reptile;

public class DestroyWhenOutOfView : MonoBehaviour
{
	private Transform tf;

	private void Awake()
	{
		tf = base.transform;
		Core.OnUpdate += UpdateClass;
	}

	private void Start()
	{
	}

	private void OnDestroy()
	{
		Core.OnUpdate -= UpdateClass;
	}

	private void UpdateClass()
	{
		if (!WorldHandler.instance.IsReallyInScreen(tf.position))
		{
			Core.OnUpdate -= UpdateClass;
			Object.Destroy(base.gameObject);
		}
	}
}
