/*
 * Drives the phone minimap: a dedicated camera renders a spawned map prefab into a render texture,
 * with a player marker and pins on top. InitController must run first, to cache the camera
 * transform and assign the default texture. InitMap then replaces any previous map, switches to
 * widget mode and starts a coroutine. At each end of frame that coroutine moves the marker, places
 * the camera for the current mode and refreshes the pins. Each mode method sets a follow point,
 * yaw, pitch and distance, and CalcCamPos and CalcCamRot turn these into an orbiting pose that
 * looks at the point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	public class Mapcontroller : MonoBehaviour
	{
		public enum CameraModes
		{
			Manual,
			Widget,
			FollowPlayerFixedRotation,
			FollowPlayerFreeRotation,
			FollowPlayerPauseScreen
		}

		/// <summary>
		/// Set in Awake and cleared in OnDestroy; if several instances exist, the last one to wake
		/// wins.
		/// </summary>
		public static Mapcontroller Instance;

		/// <summary>
		/// Set to 20 by CreatePins and used as the upper bound when UpdateStoryObjectivePins
		/// disables unused pins.
		/// </summary>
		private int activeStoryPins;

		/// <summary>
		/// Cached so the update coroutine reuses one yield object instead of allocating a new one
		/// every frame.
		/// </summary>
		private WaitForEndOfFrame waitForEndOfFrame;

		private StoryManager storyManager;

		private List<MapPin> m_MapPins;

		private Player m_Player;

		private Transform cameraTransform;

		private Coroutine mapUpdateCoroutine;

		/// <summary>
		/// Prefab for each pin type, filled in Awake. CreatePin throws for a type missing from it.
		/// </summary>
		private Dictionary<MapPin.PinType, GameObject> m_PinPrefabs;

		/// <summary>
		/// Material of the current map, set by InitMap. SetMapGradient and
		/// RestoreDefaultMapControllerState write to it, so they need InitMap to have run.
		/// </summary>
		private Material mapMaterial;

		[SerializeField]
		private Transform m_MapAnchor;

		[SerializeField]
		private Transform m_PlayerIndicator;

		[SerializeField]
		private Camera m_Camera;

		[SerializeField]
		private Transform m_PinsGroup;

		private float cameraZoom = 2f;

		[Space(5f)]
		[SerializeField]
		private GameObject m_GraffitiPinPrefab;

		[SerializeField]
		private GameObject m_StoryObjectivePin;

		[SerializeField]
		private GameObject m_TaxiPin;

		[SerializeField]
		private GameObject m_ToiletPin;

		[SerializeField]
		private GameObject m_CypherPin;

		/// <summary>
		/// Pool of 20 story pins, created hidden by CreatePins. It holds at most 20, so an
		/// objective count above 20 indexes past its end.
		/// </summary>
		private MapPin[] storyObjectivePins = new MapPin[20];

		[SerializeField]
		private Map preludeMap;

		[SerializeField]
		private Map hideOutMap;

		[SerializeField]
		private Map downHillMap;

		[SerializeField]
		private Map squareMap;

		[SerializeField]
		private Map mallMap;

		[SerializeField]
		private Map towerMap;

		[SerializeField]
		private Map pyramidMap;

		[SerializeField]
		private Map osakaMap;

		[SerializeField]
		private Map DEMO_hideOutMap;

		[SerializeField]
		private RenderTexture defaultRenderTexture;

		[SerializeField]
		private Color defaultCameraBackgroundColor = Color.blue;

		[SerializeField]
		private Color defaultMapLowColor = Color.red;

		[SerializeField]
		private Color defaultMapHighColor = Color.yellow;

		/// <summary>
		/// Distance from the follow point to the camera. Together with the two angles below, it
		/// places the camera on a sphere around that point.
		/// </summary>
		public float CameraDistance
		{
			get;
			set;
		}

		/// <summary>
		/// Yaw in degrees. A yaw of 0 puts the camera on the negative z side of the follow point,
		/// looking toward positive z.
		/// </summary>
		public float CameraViewAngle
		{
			get;
			set;
		}

		/// <summary>
		/// Pitch in degrees above the follow point's horizontal plane.
		/// </summary>
		public float CameraHeightAngle
		{
			get;
			set;
		}

		/// <summary>
		/// Yaw kept for pause-screen mode. It is seeded from the game camera and wrapped into the 0
		/// to 360 range.
		/// </summary>
		public float CameraRotateYOffset
		{
			get;
			set;
		}

		/// <summary>
		/// Pitch kept for pause-screen mode, clamped to the 5 to 60 range whenever it is read.
		/// </summary>
		public float CameraRotateXOffset
		{
			get;
			set;
		}

		public float CameraZoom
		{
			get
			{
				return cameraZoom;
			}
			set
			{
				cameraZoom = Mathf.Clamp(value, 0.25f, 2f);
			}
		}

		/// <summary>
		/// Local camera position from the last UpdateCamera. CalcCamRot reads it, so it must be set
		/// before the rotation is computed.
		/// </summary>
		public Vector3 CameraPos
		{
			get;
			private set;
		}

		/// <summary>
		/// Point the camera orbits and looks at. Every mode except Manual overwrites it each frame,
		/// so only Manual keeps a value set from outside.
		/// </summary>
		public Vector3 CameraFollowLocation
		{
			get;
			set;
		}

		public Vector3 PlayerPosition => m_Player.transform.position;

		public Quaternion CameraRot
		{
			get;
			private set;
		}

		public CameraModes CurrentCameraMode
		{
			get;
			set;
		}

		public Camera Camera => m_Camera;

		public void InitController()
		{
			// cameraTransform is set only here, so GetCameraTransform returns null until this has
			// run.
			cameraTransform = m_Camera.transform;
			SetCameraRenderTexture(defaultRenderTexture);
		}

		public void InitMap(Map map, Player player, StoryManager storyManager)
		{
			m_Player = player;
			this.storyManager = storyManager;
			if (m_MapAnchor.childCount != 0)
			{
				// Removes every child of the anchor so only one map is kept. Destroy is deferred
				// to the end of the frame, so the old children briefly coexist with the new map.
				Transform[] allChildren = m_MapAnchor.GetAllChildren();
				foreach (Transform child in allChildren)
				{
					UnityEngine.Object.Destroy(child.gameObject);
				}
			}
			GameObject mapObject = UnityEngine.Object.Instantiate(map.MapObject, m_MapAnchor);
			// Only the root object is moved to layer 27; its children keep their own layers.
			mapObject.layer = 27;
			// Offsets are local to the anchor, and the position offset is applied as stored, with
			// no scaling here.
			mapObject.transform.localPosition = map.PositionOffset;
			mapObject.transform.localEulerAngles = map.EulerOffset;
			// A fresh list means pins from an earlier map no longer receive updates. CreatePins
			// must follow to fill it.
			m_MapPins = new List<MapPin>();
			CurrentCameraMode = CameraModes.Widget;
			// The handle is kept so StopMapUpdate can end the loop.
			mapUpdateCoroutine = StartCoroutine(MapUpdate());
			mapMaterial = map.MapMaterial;
		}

		public void DisposeMap()
		{
			// Detaching the texture goes through SetCameraRenderTexture, which releases the
			// texture first.
			if (m_Camera != null && m_Camera.targetTexture != null)
			{
				SetCameraRenderTexture(null);
			}
			StopMapUpdate();
		}

		public void StopMapUpdate()
		{
			if (mapUpdateCoroutine != null)
			{
				StopCoroutine(mapUpdateCoroutine);
			}
		}

		public Transform GetCameraTransform()
		{
			return cameraTransform;
		}

		/// <summary>
		/// Resets the texture, background color, gradient and mode to the inspector defaults.
		/// </summary>
		public void RestoreDefaultMapControllerState()
		{
			SetCameraRenderTexture(defaultRenderTexture);
			SetMapCameraBackgroundColor(defaultCameraBackgroundColor);
			SetMapGradient(defaultMapLowColor, defaultMapHighColor);
			CurrentCameraMode = CameraModes.Widget;
		}

		public void SetMapCameraBackgroundColor(Color color)
		{
			m_Camera.backgroundColor = color;
		}

		public void SetCameraRenderTexture(RenderTexture renderTexture)
		{
			if (m_Camera.targetTexture != null)
			{
				// Frees the old texture's GPU memory before the swap. Unity recreates it the next
				// time it is rendered to, so the asset stays usable; passing the current texture
				// simply releases it and reassigns it.
				m_Camera.targetTexture.Release();
			}
			m_Camera.targetTexture = renderTexture;
		}

		public void SetMapGradient(Color lowColor, Color highColor)
		{
			mapMaterial.SetVector("_ColorLow", lowColor);
			mapMaterial.SetVector("_ColorHigh", highColor);
		}

		public void CreatePins()
		{
			GraffitiSpot[] grafSpots = WorldHandler.instance.SceneObjectsRegister.grafSpots.ToArray();
			foreach (GraffitiSpot graffitiSpot in grafSpots)
			{
				MapPin graffitiPin = CreatePin(MapPin.PinType.GraffitiPin);
				graffitiPin.AssignGraffitiSpot(graffitiSpot);
				graffitiPin.InitMapPin(MapPin.PinType.GraffitiPin);
				// Finds the nearest enclosing chapter and progress objects, including inactive
				// parents, and stores them on the pin.
				ActiveOnChapter activeOnChapter = graffitiSpot.GetComponentInParent<ActiveOnChapter>(true);
				if (activeOnChapter != null)
				{
					graffitiPin.containingChapterObject = activeOnChapter.gameObject;
				}
				ProgressObject progressObject = graffitiSpot.GetComponentInParent<ProgressObject>(true);
				if (progressObject != null)
				{
					graffitiPin.containingProgressObject = progressObject.gameObject;
				}
				graffitiPin.OnPinEnable();
			}
			// Builds exactly 20 story pins to fill storyObjectivePins. They start inactive because
			// CreatePin deactivates this type.
			activeStoryPins = 20;
			for (int j = 0; j < activeStoryPins; j++)
			{
				MapPin storyPin = CreatePin(MapPin.PinType.StoryObjectivePin);
				storyPin.InitMapPin(MapPin.PinType.StoryObjectivePin);
				storyObjectivePins[j] = storyPin;
			}
			// FindObjectsOfType returns only active objects, so taxis, toilets and cypher spots
			// that are inactive at this point get no pin.
			foreach (Taxi item in UnityEngine.Object.FindObjectsOfType<Taxi>())
			{
				MapPin taxiPin = CreatePin(MapPin.PinType.TaxiPin);
				taxiPin.InitMapPin(MapPin.PinType.TaxiPin);
				taxiPin.AssignTaxi(item.gameObject);
			}
			PublicToilet[] toilets = UnityEngine.Object.FindObjectsOfType<PublicToilet>();
			foreach (PublicToilet publicToilet in toilets)
			{
				MapPin toiletPin = CreatePin(MapPin.PinType.ToiletPin);
				toiletPin.InitMapPin(MapPin.PinType.ToiletPin);
				toiletPin.AssignToilet(publicToilet);
			}
			CharacterSelectSpot[] cypherSpots = UnityEngine.Object.FindObjectsOfType<CharacterSelectSpot>();
			foreach (CharacterSelectSpot characterSelectSpot in cypherSpots)
			{
				MapPin cypherPin = CreatePin(MapPin.PinType.CypherPin);
				cypherPin.InitMapPin(MapPin.PinType.CypherPin);
				cypherPin.AssignCypher(characterSelectSpot);
			}
		}

		public void UpdateObjectivePins()
		{
			// Runs every frame through UpdatePins: it refreshes the story manager's objectives,
			// then shows the first amountOfObjects objects on the story pins.
			storyManager.UpdateObjectives();
			int amountOfObjects = 0;
			GameObject[] currentObjectivesObjects = storyManager.GetCurrentObjectivesObjects(out amountOfObjects);
			UpdateStoryObjectivePins(currentObjectivesObjects, amountOfObjects);
		}

		public void EnableMapCamera()
		{
			m_Camera.enabled = true;
		}

		public void DisableMapCamera()
		{
			m_Camera.enabled = false;
		}

		public Map GetMap(Stage stage)
		{
			switch (stage)
			{
				case Stage.Prelude:
					return preludeMap;
				case Stage.hideout:
					return hideOutMap;
				case Stage.downhill:
					return downHillMap;
				case Stage.square:
					return squareMap;
				case Stage.tower:
					return towerMap;
				case Stage.Mall:
					return mallMap;
				case Stage.osaka:
					return osakaMap;
				case Stage.pyramid:
					return pyramidMap;
				case Stage.DEMO_hideout:
					return DEMO_hideOutMap;
				// Stages without an entry fall back to the pyramid map.
				default:
					return pyramidMap;
			}
		}

		public void SetMapCameraToInGameCamera()
		{
			// Copies the game camera's yaw and pitch into both the live angles and the
			// pause-screen offsets, so pause mode opens matching the game view.
			CameraViewAngle = (CameraRotateYOffset = m_Player.cam.transform.eulerAngles.y);
			if (CameraViewAngle > 360f)
			{
				// Out-of-range values are reset, not wrapped by modulo: 370 becomes 0, not 10.
				CameraViewAngle = (CameraRotateYOffset = 0f);
			}
			if (CameraViewAngle < 0f)
			{
				CameraViewAngle = (CameraRotateYOffset = 360f);
			}
			// Euler x reads as 0 to 360, so looking slightly upward gives about 350, which clamps
			// to 60.
			float heightAngle = Mathf.Clamp(m_Player.cam.transform.eulerAngles.x, 5f, 60f);
			CameraHeightAngle = (CameraRotateXOffset = heightAngle);
		}

		private void Awake()
		{
			Instance = this;
			waitForEndOfFrame = new WaitForEndOfFrame();
			// Pin maps to null, so creating a plain Pin would pass null to Instantiate.
			m_PinPrefabs = new Dictionary<MapPin.PinType, GameObject>
		{
			{
				MapPin.PinType.Pin,
				null
			},
			{
				MapPin.PinType.GraffitiPin,
				m_GraffitiPinPrefab
			},
			{
				MapPin.PinType.StoryObjectivePin,
				m_StoryObjectivePin
			},
			{
				MapPin.PinType.TaxiPin,
				m_TaxiPin
			},
			{
				MapPin.PinType.ToiletPin,
				m_ToiletPin
			},
			{
				MapPin.PinType.CypherPin,
				m_CypherPin
			}
		};
		}

		private void OnDestroy()
		{
			StopMapUpdate();
			Instance = null;
		}

		private IEnumerator MapUpdate()
		{
			while (true)
			{
				// With the camera disabled, the loop waits one extra frame end and still does the
				// work, so updates run every other frame.
				if (!m_Camera.enabled)
				{
					yield return waitForEndOfFrame;
				}
				// The player's world position is written as the marker's local position, so the
				// marker's parent space has to line up with world space.
				UpdatePlayer(m_Player.transform.position, m_Player.transform.eulerAngles.y);
				UpdateCamera();
				UpdatePins();
				yield return waitForEndOfFrame;
			}
		}

		private void UpdatePlayer(Vector3 location, float angle)
		{
			m_PlayerIndicator.localPosition = location;
			m_PlayerIndicator.localEulerAngles = new Vector3(0f, angle, 0f);
		}

		private void UpdateCamera()
		{
			switch (CurrentCameraMode)
			{
				case CameraModes.Widget:
					{
						WidgetDisplayUpdate();
						break;
					}
				case CameraModes.FollowPlayerFixedRotation:
					{
						FollowPlayerFixedRotationUpdate();
						break;
					}
				case CameraModes.FollowPlayerFreeRotation:
					{
						FollowPlayerFreeRotationUpdate();
						break;
					}
				case CameraModes.FollowPlayerPauseScreen:
					{
						FollowPlayerPauseScreen();
						break;
					}
			}
			// The mode method sets the inputs first. Position is then computed before rotation,
			// because CalcCamRot reads CameraPos.
			CameraPos = CalcCamPos();
			CameraRot = CalcCamRot();
			m_Camera.transform.localPosition = CameraPos;
			m_Camera.transform.localRotation = CameraRot;
		}

		private void UpdatePins()
		{
			foreach (MapPin mMapPin in m_MapPins)
			{
				// Every pin, the 20 story pins included, updates before the objectives are
				// reassigned.
				mMapPin.PinUpdate();
			}
			UpdateObjectivePins();
		}

		private MapPin CreatePin(MapPin.PinType pinType)
		{
			// Parented under the pins group and given this object's layer.
			GameObject pinObject = UnityEngine.Object.Instantiate(m_PinPrefabs[pinType], m_PinsGroup.transform);
			pinObject.layer = base.gameObject.layer;
			MapPin pin = pinObject.GetComponent<MapPin>();
			if (pinType == MapPin.PinType.StoryObjectivePin)
			{
				pin.gameObject.SetActive(value: false);
			}
			pin.SetMapController(this);
			m_MapPins.Add(pin);
			return pin;
		}

		private void UpdateStoryObjectivePins(GameObject[] objectiveObjects, int amountOfObjects)
		{
			// Disables pins from the top down to the count, then enables and reassigns the first
			// count. For example, with 3 objectives pins 19 to 3 are disabled and pins 0 to 2 show
			// objects 0 to 2.
			for (int pinIndex = activeStoryPins - 1; pinIndex >= amountOfObjects; pinIndex--)
			{
				storyObjectivePins[pinIndex].DisablePin();
			}
			for (int i = 0; i < amountOfObjects; i++)
			{
				storyObjectivePins[i].EnablePin();
				storyObjectivePins[i].AssignGameplayEvent(objectiveObjects[i]);
			}
		}

		private Vector3 CalcCamPos()
		{
			// Spherical to Cartesian, with yaw shifted 180 degrees. For example, with the follow
			// point at the origin, yaw 0, pitch 45 and distance 250: x = 0, y = 176.8 and z =
			// -176.8, so the camera sits behind and above the point.
			return new Vector3
			{
				x = CameraFollowLocation.x + Mathf.Sin((CameraViewAngle - 180f) * ((float)Math.PI / 180f)) * (Mathf.Cos(CameraHeightAngle * ((float)Math.PI / 180f)) * CameraDistance),
				y = CameraFollowLocation.y + Mathf.Sin(CameraHeightAngle * ((float)Math.PI / 180f)) * CameraDistance,
				z = CameraFollowLocation.z + Mathf.Cos((CameraViewAngle - 180f) * ((float)Math.PI / 180f)) * (Mathf.Cos(CameraHeightAngle * ((float)Math.PI / 180f)) * CameraDistance)
			};
		}

		private Quaternion CalcCamRot()
		{
			// Looks from CameraPos toward the follow point with world up. The modes keep pitch at
			// 45 or within 5 to 60, so the view is never straight down.
			return Quaternion.LookRotation(CameraFollowLocation - CameraPos);
		}

		private void FollowPlayerFixedRotationUpdate()
		{
			CameraFollowLocation = m_Player.transform.position;
			// Yaw stays 0, so the map keeps a fixed heading regardless of the game camera.
			CameraViewAngle = 0f;
			CameraHeightAngle = 45f;
			CameraDistance = 250f;
		}

		private void FollowPlayerFreeRotationUpdate()
		{
			CameraFollowLocation = m_Player.transform.position;
			// Yaw follows the game camera, so the map turns with the view.
			CameraViewAngle = m_Player.cam.transform.eulerAngles.y;
			CameraHeightAngle = 45f;
			CameraDistance = 250f;
		}

		private void FollowPlayerPauseScreen()
		{
			CameraFollowLocation = m_Player.transform.position;
			// Yaw and pitch come from the public offsets, so outside changes to them take effect
			// on the next frame.
			CameraViewAngle = CameraRotateYOffset;
			if (CameraViewAngle > 360f)
			{
				CameraViewAngle = (CameraRotateYOffset = 0f);
			}
			if (CameraViewAngle < 0f)
			{
				CameraViewAngle = (CameraRotateYOffset = 360f);
			}
			float heightAngle = Mathf.Clamp(CameraRotateXOffset, 5f, 60f);
			CameraHeightAngle = (CameraRotateXOffset = heightAngle);
			// Zoom spans 0.25 to 2, giving distances from 75 to 600.
			CameraDistance = 300f * CameraZoom;
		}

		private void WidgetDisplayUpdate()
		{
			CameraFollowLocation = m_Player.transform.position;
			// Same inputs as free rotation: the game camera's yaw, a fixed pitch of 45 and a
			// distance of 250.
			CameraViewAngle = m_Player.cam.transform.eulerAngles.y;
			CameraHeightAngle = 45f;
			CameraDistance = 250f;
		}
	}
}
