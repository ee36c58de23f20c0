/*
 * Each frame it spins a disc and copies the base module's loading progress onto a slider. The
 * slider resets to zero whenever the object is enabled, so a new load never shows the previous
 * value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
	public class LoadingScreenUI : MonoBehaviour
	{
		[SerializeField]
		private RectTransform discRectTransform;
		[SerializeField]
		private Slider loadingBarSlider;

		private float discRotateSpeed = 360f * 500f; // 500 full rotations per sec
		
		private BaseModule baseModule;

		private void Awake()
		{
			baseModule = Core.Instance.BaseModule;
		}

		private void OnEnable()
		{
			loadingBarSlider.value = 0f;
		}

		private void Update()
		{
			UpdateDiskSpinning();
			
			UpdateLoadingBar();
		}

		private void UpdateDiskSpinning()
		{
			discRectTransform.Rotate(0f, 0f, discRotateSpeed * Time.deltaTime);
		}

		private void UpdateLoadingBar()
		{
			loadingBarSlider.value = baseModule.GetCurrentLoadingProgress();
		}
	}
}
