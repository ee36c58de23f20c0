// Stand-in for the Unity engine: EventSystem, which holds the UI selection and runs the input module.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Enabled systems join a static list, and the first entry is current; only that one does any
	/// work in Update. Update ticks every module, switches to the first supported module that
	/// should activate (or, with none current, to any supported one), and calls Process only on
	/// frames without a switch. SetSelectedGameObject sends deselect and then select, and
	/// alreadySelecting refuses a nested selection while those events run.
	/// </summary>
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

		private readonly List<BaseInputModule> m_SystemInputModules = new List<BaseInputModule>();
		private BaseInputModule m_CurrentInputModule;
		private GameObject m_CurrentSelected;
		private BaseEventData m_DummyData;

		[SerializeField] private GameObject m_FirstSelected;
		[SerializeField] private bool m_sendNavigationEvents = true;
		[SerializeField] private int m_DragThreshold = 10;

		/// <summary>The first enabled event system.</summary>
		public static EventSystem current
		{
			get { return m_EventSystems.Count > 0 ? m_EventSystems[0] : null; }
			set
			{
				int index = m_EventSystems.IndexOf(value);
				if (index > 0)
				{
					m_EventSystems.RemoveAt(index);
					m_EventSystems.Insert(0, value);
				}
			}
		}

		public bool sendNavigationEvents
		{
			get { return m_sendNavigationEvents; }
			set { m_sendNavigationEvents = value; }
		}

		public int pixelDragThreshold
		{
			get { return m_DragThreshold; }
			set { m_DragThreshold = value; }
		}

		public GameObject firstSelectedGameObject
		{
			get { return m_FirstSelected; }
			set { m_FirstSelected = value; }
		}

		public GameObject currentSelectedGameObject => m_CurrentSelected;

		public BaseInputModule currentInputModule => m_CurrentInputModule;

		/// <summary>True while a selection change is sending its deselect and select events.</summary>
		public bool alreadySelecting { get; private set; }

		private BaseEventData baseEventDataCache
		{
			get
			{
				if (m_DummyData == null)
				{
					m_DummyData = new BaseEventData(this);
				}
				return m_DummyData;
			}
		}

		/// <summary>Reads the enabled input modules on this object again.</summary>
		public void UpdateModules()
		{
			m_SystemInputModules.Clear();
			foreach (BaseInputModule module in GetComponents<BaseInputModule>())
			{
				if (module.IsActive())
				{
					m_SystemInputModules.Add(module);
				}
			}
		}

		/// <summary>Sends OnDeselect to the old selection's handlers, then OnSelect to the new one's.</summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (alreadySelecting)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}
			alreadySelecting = true;
			try
			{
				if (selected == m_CurrentSelected)
				{
					return;
				}
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
				m_CurrentSelected = selected;
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			}
			finally
			{
				alreadySelecting = false;
			}
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, baseEventDataCache);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_EventSystems.Add(this);
		}

		protected override void OnDisable()
		{
			if (m_CurrentInputModule != null)
			{
				m_CurrentInputModule.DeactivateModule();
				m_CurrentInputModule = null;
			}
			m_EventSystems.Remove(this);
			base.OnDisable();
		}

		/// <summary>Each frame: the current system ticks its modules, activates the one that should run and lets it process input.</summary>
		protected virtual void Update()
		{
			if (current != this)
			{
				return;
			}
			foreach (BaseInputModule module in m_SystemInputModules.ToArray())
			{
				if (module != null)
				{
					module.UpdateModule();
				}
			}

			bool changedModule = false;
			foreach (BaseInputModule module in m_SystemInputModules.ToArray())
			{
				if (module.IsModuleSupported() && module.ShouldActivateModule())
				{
					if (m_CurrentInputModule != module)
					{
						ChangeEventModule(module);
						changedModule = true;
					}
					break;
				}
			}
			if (m_CurrentInputModule == null)
			{
				foreach (BaseInputModule module in m_SystemInputModules.ToArray())
				{
					if (module.IsModuleSupported())
					{
						ChangeEventModule(module);
						changedModule = true;
						break;
					}
				}
			}
			if (!changedModule && m_CurrentInputModule != null)
			{
				m_CurrentInputModule.Process();
			}
		}

		private void ChangeEventModule(BaseInputModule module)
		{
			if (m_CurrentInputModule == module)
			{
				return;
			}
			if (m_CurrentInputModule != null)
			{
				m_CurrentInputModule.DeactivateModule();
			}
			if (module != null)
			{
				module.ActivateModule();
			}
			m_CurrentInputModule = module;
		}

		public override string ToString()
		{
			return "Selected: " + currentSelectedGameObject;
		}
	}
}
