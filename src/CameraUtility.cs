/*
 * Renders a camera with a replacement shader, matched by its RenderType tag, while a static UI
 * callback field read by reflection is cleared, so canvas render events stay quiet.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
	public static class CameraUtility
	{
		public static void RenderCameraWithShaderWithoutUIEvents(Camera camera, Shader shader, FieldInfo canvasWillRenderFieldInfo)
		{
			// The field is static, so null stands for the instance; its prior value is kept and
			// written back right after rendering.
			object obj = canvasWillRenderFieldInfo.GetValue(null);
			canvasWillRenderFieldInfo.SetValue(null, null);
			camera.RenderWithShader(shader, "RenderType");
			canvasWillRenderFieldInfo.SetValue(null, obj);
		}
	}
}
