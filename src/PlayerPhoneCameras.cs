/*
 * Drives the phone's rear and front cameras, which both render into one shared render texture. The
 * most recent instance to wake becomes the static Instance. It deactivates the earlier instance
 * and takes over its active state, then passes the texture to the camera app on the current
 * player's phone. Core pause and unpause events turn both cameras off and later restore them from
 * the stored active flag and current camera.
 */
using UnityEngine;
using System.Collections.Generic;
using Reptile.Phone;
using UnityEngine.Rendering.PostProcessing;


namespace Reptile
{
    public class PlayerPhoneCameras : MonoBehaviour
    {
        public enum PhoneCam
        {
            REAR, FRONT
        }
        
        /// <summary>
        /// Points at the most recently woken instance. OnDestroy clears it only if it still points
        /// at this object.
        /// </summary>
        public static PlayerPhoneCameras Instance;

        public RenderTexture CameraTexture { get; private set; }
        public Dictionary<PhoneCam, Camera> Cameras { get; private set; }

        [SerializeField] 
        private Vector2Int m_TextureSize;

        [SerializeField] 
        private PostProcessVolume m_PostProcessVolume;
        
        private bool m_IsActive;

        private PhoneCam m_CurrentCamera;
        public PhoneCam CurrentCamera => m_CurrentCamera;
        public Vector2Int TextureSize => m_TextureSize;
        public bool GetActive => m_IsActive;

        private void Awake()
        {
            bool wasActive = false;
            // An earlier instance's active state carries over, and that instance is deactivated so
            // its cameras stop rendering.
            if(Instance != null)
            {
                if (Instance.GetActive)
                {
                    wasActive = true;
                    m_CurrentCamera = Instance.CurrentCamera;
                }
                
                Instance.SetActive(false);
            }
            Instance = this;

            m_CurrentCamera = PhoneCam.REAR;
            Cameras = new Dictionary<PhoneCam, Camera>();
            // Expects child objects named rearCamera and frontCamera that carry Camera components.
            Cameras.Add(PhoneCam.REAR, transform.Find("rearCamera").GetComponent<Camera>());
            Cameras.Add(PhoneCam.FRONT, transform.Find("frontCamera").GetComponent<Camera>());
            
            // Builds the texture at the serialized size with a 32-bit depth buffer before any
            // camera targets it.
            if (CameraTexture == null || !CameraTexture.IsCreated())
            {
                CameraTexture = new RenderTexture(m_TextureSize.x, m_TextureSize.y, 32, RenderTextureFormat.ARGB32);
                CameraTexture.name = "CameraRenderTexture";
                CameraTexture.enableRandomWrite = true;
                
                // The texture needs to be created in order to have valid pointer before we pass it into the cameras
                CameraTexture.Create();
            }

            foreach (var phonecam in Cameras)
            {
                phonecam.Value.targetTexture = CameraTexture;
            }
            // Both cameras take the gameplay culling mask, so the phone sees the same layers as
            // the main view.
            Cameras[PhoneCam.REAR].cullingMask = WorldHandler.GetGameplayCameraCullingMask();
            Cameras[PhoneCam.FRONT].cullingMask = WorldHandler.GetGameplayCameraCullingMask();
            // Both start off; the SetActive call at the end of Awake turns on the right one.
            Cameras[PhoneCam.REAR].enabled = false;
            Cameras[PhoneCam.FRONT].enabled = false;
            
            WorldHandler worldHandler = WorldHandler.instance;

            if (worldHandler != null)
            {
                Player playerInstance = worldHandler.GetCurrentPlayer();
                
                if (playerInstance != null)
                {
                    Phone.Phone phone = playerInstance.phone;
                    
                    if (phone != null)
                    {
                        phone.GetAppInstance<AppCamera>().SetCameraTexture(CameraTexture);
                        
                        // The active flag is also set when the camera app is currently open on the
                        // phone.
                        wasActive |= phone.IsCurrentAppAndOpen(typeof(AppCamera));
                    }
                }
                
            }

            // Runs after the texture and culling setup, so either source of an active state turns
            // on the current camera.
            SetActive(wasActive);
            
            // OnDestroy removes these handlers so the static events stop calling a destroyed
            // object.
            Core.OnCoreUpdatePaused += Core_OnCoreUpdatePaused;
            Core.OnCoreUpdateUnPaused += Core_OnCoreUpdateUnPaused;
        }

        private void Core_OnCoreUpdateUnPaused()
        {
            // Restores what SetActive last set: only the current camera comes back, and only if
            // the cameras are active.
            Cameras[PhoneCam.REAR].enabled = m_IsActive && m_CurrentCamera == PhoneCam.REAR;
            Cameras[PhoneCam.FRONT].enabled = m_IsActive && m_CurrentCamera == PhoneCam.FRONT;
        }

        private void Core_OnCoreUpdatePaused()
        {
            Cameras[PhoneCam.REAR].enabled = false;
            Cameras[PhoneCam.FRONT].enabled = false;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
            
            Core.OnCoreUpdatePaused -= Core_OnCoreUpdatePaused;
            Core.OnCoreUpdateUnPaused -= Core_OnCoreUpdateUnPaused;
        }

        /// <summary>
        /// Stores the flag so unpausing can restore it, and enables only the camera that matches
        /// m_CurrentCamera.
        /// </summary>
        public void SetActive(bool IsActive)
        {
            m_IsActive = IsActive;
            Cameras[PhoneCam.REAR].enabled = IsActive && m_CurrentCamera == PhoneCam.REAR;
            Cameras[PhoneCam.FRONT].enabled = IsActive && m_CurrentCamera == PhoneCam.FRONT;
        }

        public void SwapCamera()
        {
            // Cycles the two enum values: REAR (0) becomes 1, which is FRONT, and FRONT (1)
            // becomes 2 % 2 = 0, which is REAR.
            PhoneCam newCam = (PhoneCam) (((int) m_CurrentCamera + 1) % 2);
            SetCamera(newCam);
        }

        public void SetCamera(PhoneCam newCam)
        {
            // Turns the old camera off before turning the new one on, so if newCam is already
            // current it ends up enabled. This path enables the camera whatever m_IsActive holds.
            Cameras[m_CurrentCamera].enabled = false;
            Cameras[newCam].enabled = true;
            m_CurrentCamera = newCam;
        }

        public Camera GetCurrentCamera()
        {
            return Cameras[m_CurrentCamera];
        }

        public void ApplyFilter(PostProcessProfile filterProfile)
        {
            // Swaps the whole profile on the serialized volume rather than editing its settings.
            m_PostProcessVolume.profile = filterProfile;
        }
    }
}
