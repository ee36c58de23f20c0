// Stand-in for the DynamicBone asset (hair and cloth bone physics): the component keeps its settings; nothing moves.
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
	public Transform m_Root;
	public float m_Damping = 0.1f;
	public float m_Elasticity = 0.1f;
	public float m_Stiffness = 0.1f;
	public float m_Inert;
}
