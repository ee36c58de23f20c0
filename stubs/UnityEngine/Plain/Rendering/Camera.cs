// Stand-in for the Unity engine: Camera and GeometryUtility; plain: settings are kept and the projection is computed, nothing is rendered.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        /// <summary>Called by the engine after a camera renders; no camera ever renders here.</summary>
        public static CameraCallback onPostRender;

        // Runtime only, as in the engine: a clone starts without command buffers and with the automatic aspect.
        [NonSerialized]
        private readonly Dictionary<CameraEvent, List<CommandBuffer>> commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();
        [NonSerialized]
        private float? aspectValue;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        /// <summary>
        /// The stub models no viewport rect, so this is the whole target's width. In Unity it is
        /// the width of the camera's rect within the target, and screen points are offset by that
        /// rect.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>Width over height of what the camera draws to, unless set.</summary>
        public float aspect
        {
            get => aspectValue ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => aspectValue = value;
        }

        public int commandBufferCount
        {
            get
            {
                int count = 0;
                foreach (List<CommandBuffer> list in commandBuffers.Values)
                {
                    count += list.Count;
                }
                return count;
            }
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!commandBuffers.TryGetValue(evt, out List<CommandBuffer> list))
            {
                list = new List<CommandBuffer>();
                commandBuffers.Add(evt, list);
            }
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (commandBuffers.TryGetValue(evt, out List<CommandBuffer> list))
            {
                list.Remove(buffer);
            }
        }

        public CommandBuffer[] GetCommandBuffers(CameraEvent evt)
        {
            return commandBuffers.TryGetValue(evt, out List<CommandBuffer> list) ? list.ToArray() : new CommandBuffer[0];
        }

        /// <summary>Nothing is rendered.</summary>
        public void RenderWithShader(Shader shader, string replacementTag)
        {
        }

        /// <summary>x and y from 0 to 1 across the view, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            HalfExtents(1f, out float halfWidth, out float halfHeight);
            float depth = orthographic ? 1f : local.z;
            return new Vector3(0.5f + 0.5f * local.x / (depth * halfWidth), 0.5f + 0.5f * local.y / (depth * halfHeight), local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            HalfExtents(1f, out float halfWidth, out float halfHeight);
            float depth = orthographic ? 1f : position.z;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfWidth * depth, (position.y - 0.5f) * 2f * halfHeight * depth, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        /// <summary>Half the view's width and height at the given distance (for an orthographic camera, at any distance).</summary>
        internal void HalfExtents(float distance, out float halfWidth, out float halfHeight)
        {
            halfHeight = orthographic ? orthographicSize : distance * MathF.Tan(fieldOfView * 0.5f * MathF.PI / 180f);
            halfWidth = halfHeight * aspect;
        }
    }

    public static class GeometryUtility
    {
        /// <summary>The view's planes, normals inward, in the order left, right, bottom, top, near, far.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Plane[] planes = new Plane[6];
            CalculateFrustumPlanes(camera, planes);
            return planes;
        }

        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            if (planes == null || planes.Length != 6)
            {
                throw new ArgumentException("Planes array must be of length 6.", nameof(planes));
            }
            Transform view = camera.transform;
            Vector3 origin = view.position;
            Quaternion rotation = view.rotation;
            camera.HalfExtents(1f, out float w, out float h);
            if (camera.orthographic)
            {
                planes[0] = new Plane(rotation * new Vector3(1f, 0f, 0f), origin + rotation * new Vector3(-w, 0f, 0f));
                planes[1] = new Plane(rotation * new Vector3(-1f, 0f, 0f), origin + rotation * new Vector3(w, 0f, 0f));
                planes[2] = new Plane(rotation * new Vector3(0f, 1f, 0f), origin + rotation * new Vector3(0f, -h, 0f));
                planes[3] = new Plane(rotation * new Vector3(0f, -1f, 0f), origin + rotation * new Vector3(0f, h, 0f));
            }
            else
            {
                planes[0] = new Plane(rotation * new Vector3(1f, 0f, w).normalized, origin);
                planes[1] = new Plane(rotation * new Vector3(-1f, 0f, w).normalized, origin);
                planes[2] = new Plane(rotation * new Vector3(0f, 1f, h).normalized, origin);
                planes[3] = new Plane(rotation * new Vector3(0f, -1f, h).normalized, origin);
            }
            Vector3 forward = rotation * new Vector3(0f, 0f, 1f);
            planes[4] = new Plane(forward, origin + forward * camera.nearClipPlane);
            planes[5] = new Plane(-forward, origin + forward * camera.farClipPlane);
        }
    }
}
