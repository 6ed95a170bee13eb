// Stand-in for UnityEngine.EventSystems: the UI base behaviour, the current selection, pointer data and raycast results.
namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
	}

	/// <summary>The one event system; made on first use and kept across scenes.</summary>
	public class EventSystem : UIBehaviour
	{
		private static EventSystem s_current;
		private GameObject m_selected;

		public static EventSystem current
		{
			get
			{
				if ( !s_current )
				{
					var go = new GameObject( "EventSystem" );
					DontDestroyOnLoad( go );
					s_current = go.AddComponent<EventSystem>();
				}
				return s_current;
			}
			set { s_current = value; }
		}

		public GameObject currentSelectedGameObject => m_selected ? m_selected : null;

		public void SetSelectedGameObject( GameObject selected )
		{
			m_selected = selected;
		}
	}

	public class BaseEventData
	{
		public BaseEventData( EventSystem eventSystem )
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData( EventSystem eventSystem ) : base( eventSystem )
		{
		}

		public Vector2 position { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}
}
