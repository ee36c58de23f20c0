// Stand-in for the Unity engine: Graphic and MaskableGraphic, the base of the UI's drawn elements (state only).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Material m_Material;
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }

		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

		private static Material s_DefaultGraphicMaterial;

		/// <summary>The material set, else the default UI material every graphic shares.</summary>
		public virtual Material material { get { return m_Material != null ? m_Material : defaultGraphicMaterial; } set { m_Material = value; } }

		public static Material defaultGraphicMaterial => s_DefaultGraphicMaterial ?? (s_DefaultGraphicMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" });

		public RectTransform rectTransform => transform as RectTransform;

		/// <summary>The nearest enabled Canvas on this object or above it.</summary>
		public Canvas canvas
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Canvas found = t.GetComponent<Canvas>();
					if (found != null && found.enabled)
					{
						return found;
					}
				}
				return null;
			}
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
		[SerializeField] private bool m_Maskable = true;

		public bool maskable { get { return m_Maskable; } set { m_Maskable = value; } }
	}
}
