/*
 * Applies a decaying shake to its own transform's position and rotation in LateUpdate. StartShake
 * picks one of four serialized profiles, copies its values and records the starting pose. SetTime
 * must be fed the elapsed shake time every frame, because both the decay and the position wave
 * read that time rather than advance it. StopShake ends the effect and, for a non-animated camera,
 * restores the recorded pose.
 */
using Kaj.SimpleEasing;
using UnityEngine;

namespace Reptile
{
	public class CameraShakeComponent : MonoBehaviour
	{
		private void Awake()
		{
			this.cameraT = base.transform;
		}

		public void StopShake()
		{
			this.shaking = false;
			if (!this.animatedCamera)
			{
				this.cameraT.position = this.screenShakeOriginPos;
				this.cameraT.localRotation = Quaternion.Euler(this.screenShakeLocalOriginRot);
			}
		}

		public void StartShake(ScreenShakeType shakeType, Vector3 dir, bool animatedCam, float duration)
		{
			this.shaking = true;
			this.curShakeType = shakeType;
			// A shake type with no case below keeps the light profile.
			GameplayCamera.ScreenShake screenShake = this.screenShakeProfileLight;
			this.animatedCamera = animatedCam;
			switch (this.curShakeType)
			{
			case ScreenShakeType.EXTRALIGHT:
				screenShake = this.screenShakeProfileExtraLight;
				break;
			case ScreenShakeType.LIGHT:
				screenShake = this.screenShakeProfileLight;
				break;
			case ScreenShakeType.MEDIUM:
				screenShake = this.screenShakeProfileMedium;
				break;
			case ScreenShakeType.HEAVY:
				screenShake = this.screenShakeProfileHeavy;
				break;
			}
			this.shakePosMagnitude = screenShake.shakePosMagnitude;
			this.shakeRotMagnitude = screenShake.shakeRotMagnitude;
			this.shakePosSpeed = screenShake.shakePosSpeed;
			this.shakeRotSpeed = screenShake.shakeRotSpeed;
			this.shakeDecayEase = screenShake.shakeDecayEase;
			// Covers a call that arrives before Awake has cached the transform.
			if (this.cameraT == null)
			{
				this.cameraT = base.transform;
			}
			this.screenShakeOriginPos = this.cameraT.position;
			this.screenShakeLocalOriginRot = this.cameraT.localEulerAngles;
			this.screenShakeDir = dir;
			this.screenShakeDuration = duration;
		}

		public void SetTime(float time)
		{
			this.screenShakeTime = time;
		}

		private void LateUpdate()
		{
			if (!this.shaking)
			{
				return;
			}
			// Eases from 1 down to 0 over the duration; with the linear ease, time 0.5 in a 1
			// second shake gives 0.5.
			float decay = SimpleEasing.SimpleEase(this.shakeDecayEase, this.screenShakeTime, 1f, -1f, this.screenShakeDuration);
			// The roll swings within ±15 degrees about the z axis; it rotates the shake direction
			// after Reflect has flipped that direction's y part.
			float roll = 15f * Mathf.Sin(Time.time * (this.shakePosSpeed * 0.45f));
			Matrix4x4 rollMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(new Vector3(0f, 0f, roll)), Vector3.one);
			Vector3 shakeOffset = rollMatrix.MultiplyPoint(Vector3.Reflect(this.screenShakeDir, Vector3.up)) * this.shakePosMagnitude * (Mathf.Cos(this.screenShakeTime * this.shakePosSpeed) * decay);
			// The counter cycles 0, 1, 2; on 0 the stored offset is reused, so every third frame
			// repeats the previous position.
			if (this.screenShakeFrameCounter == 0)
			{
				shakeOffset = this.lastScreenShakeLocalPos;
			}
			else
			{
				this.lastScreenShakeLocalPos = shakeOffset;
			}
			this.screenShakeFrameCounter++;
			if (this.screenShakeFrameCounter >= 3)
			{
				this.screenShakeFrameCounter = 0;
			}
			// PerlinNoise returns roughly 0 to 1, so each angle stays within about ±half the
			// magnitude before decay, e.g. ±1 degree for a magnitude of 2; noise rows 6 and 7 keep
			// x and y apart.
			Vector3 shakeRotation = new Vector3
			{
				x = (this.shakeRotMagnitude * -0.5f + Mathf.PerlinNoise(Time.time * this.shakeRotSpeed, 6f) * this.shakeRotMagnitude) * decay,
				y = (this.shakeRotMagnitude * -0.5f + Mathf.PerlinNoise(Time.time * this.shakeRotSpeed, 7f) * this.shakeRotMagnitude) * decay,
				z = 0f
			};
			// An animated camera has its pose written by animation, so the shake is added to the
			// current pose; otherwise it is applied around the pose cached in StartShake.
			if (this.animatedCamera)
			{
				this.cameraT.position += this.cameraT.TransformVector(shakeOffset);
				this.cameraT.localRotation = Quaternion.Euler(this.cameraT.localEulerAngles + shakeRotation);
				return;
			}
			this.cameraT.position = this.screenShakeOriginPos + this.cameraT.TransformVector(shakeOffset);
			this.cameraT.localRotation = Quaternion.Euler(this.screenShakeLocalOriginRot + shakeRotation);
		}

		public GameplayCamera.ScreenShake screenShakeProfileExtraLight;

		public GameplayCamera.ScreenShake screenShakeProfileLight;

		public GameplayCamera.ScreenShake screenShakeProfileMedium;

		public GameplayCamera.ScreenShake screenShakeProfileHeavy;

		private Vector3 screenShakeDir = Vector3.right;

		private float shakePosMagnitude = 0.08f;

		private float shakeRotMagnitude = 2f;

		private float shakePosSpeed = 150f;

		private float shakeRotSpeed = 27.5f;

		private SimpleEasing.EaseType shakeDecayEase = SimpleEasing.EaseType.EaseLinear;

		private bool shaking;

		private float screenShakeTime;

		private float screenShakeDuration;

		private int screenShakeFrameCounter;

		private Vector3 lastScreenShakeLocalPos;

		private Vector3 screenShakeOriginPos;

		private Vector3 screenShakeLocalOriginRot;

		private ScreenShakeType curShakeType;

		private bool animatedCamera;

		private Transform cameraT;
	}
}
