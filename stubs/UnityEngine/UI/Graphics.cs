// Stand-in for UnityEngine.UI's graphics (Graphic, Text, Image), ScrollRect and GraphicRaycaster: they keep their values and draw nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		[SerializeField] private Color m_Color = Color.white;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}
	}

	public class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] private string m_Text = "";

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private bool m_PreserveAspect;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public bool preserveAspect
		{
			get { return m_PreserveAspect; }
			set { m_PreserveAspect = value; }
		}
	}

	public class ScrollRect : UIBehaviour
	{
		[SerializeField] private RectTransform m_Content;
		[SerializeField] private float m_ScrollSensitivity = 1f;
		/// <summary>
		/// This is only a stored pair, starting at top-left (y 1). Unity computes it from the
		/// content's position in the viewport and moves the content when it is set.
		/// </summary>
		[SerializeField] private Vector2 m_NormalizedPosition = new Vector2( 0f, 1f );

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public float scrollSensitivity
		{
			get { return m_ScrollSensitivity; }
			set { m_ScrollSensitivity = value; }
		}

		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			set { m_NormalizedPosition = value; }
		}

		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
			set { m_NormalizedPosition.y = value; }
		}
	}

	/// <summary>Nothing is drawn headless, so a raycast hits nothing.</summary>
	public class GraphicRaycaster : UIBehaviour
	{
		public void Raycast( PointerEventData eventData, List<RaycastResult> resultAppendList )
		{
		}
	}
}
