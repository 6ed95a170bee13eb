/*
 * Static selection helper over the current EventSystem. Select either selects at once or, when
 * delayed selection is on and no gamepad is present, clears the selection and parks the target.
 * Update then selects the parked target after a navigation or submit release. DoSelect also
 * remembers its target, so Update sets it again two frames later. Neither deferred step happens
 * unless Update is called.
 */
using rpg;
using pellavel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace rpg.ui
{
	public static class UI
	{
		private static int m_reselectFrame; 
		private static GameObject m_objectToSelect;
		private static GameObject m_objectToDelayedSelect;
		private static bool m_allowDelayedSelection = true;

		static private bool delayedSelection
		{
			get { return m_allowDelayedSelection && !GameInput.isGamepadPresent; }
		}

		public static Selectable selected
		{
			get
			{
				if (!EventSystem.current.currentSelectedGameObject)
					return null;

				return EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
			}
		}

		public static GameObject selectedGameObject
		{
			get { return EventSystem.current.currentSelectedGameObject; }
		}

		public static GameObject selectedOrDelayedGameObject
		{
			get { return EventSystem.current.currentSelectedGameObject ?? m_objectToDelayedSelect; }
		}

		public static IInputActions input { get; private set; }

		static public void AllowDelayedSelection(bool allow)
		{
			m_allowDelayedSelection = allow;
		}

		public static void SetInput(IInputActions input)
		{
			UI.input = input;
		}

		public static void Select(Selectable s)
		{
			Select(s ? s.gameObject : null);
		}

		public static void Select(Transform t)
		{
			Select(t ? t.gameObject : null);
		}

		/// <summary>
		/// With delayed selection, the target is only selected after Update sees a navigation or
		/// submit release; a null target then just leaves the selection cleared.
		/// </summary>
		public static void Select(GameObject go)
		{
			if (!delayedSelection)
				DoSelect(go);
			else
			{
				ClearSelection();
				m_objectToDelayedSelect = go;
			}
		}

		public static void ForceSelect(Selectable s)
		{
			DoSelect(s ? s.gameObject : null);
		}

		private static void DoSelect(GameObject go)
		{
			m_objectToDelayedSelect = null;
			if (EventSystem.current == null)
			{
				LOG.Error("UI.Select: current event system is null");
				return;
			}

			m_reselectFrame = Time.frameCount;
			// Clearing first forces a fresh selection even when go is already the selected object.
			EventSystem.current.SetSelectedGameObject(null);

			m_objectToSelect = go;
			if (go)
				EventSystem.current.SetSelectedGameObject(go);
		}

		public static void ClearSelection()
		{
			m_objectToSelect = null;
			m_objectToDelayedSelect = null;
			EventSystem.current.SetSelectedGameObject(null);
		}

		public static void Update()
		{
			if (m_objectToSelect)
			{
				// Sets the remembered selection once more after at least two frames, e.g. selected
				// on frame 10, set again on frame 12.
				if (m_reselectFrame + 1 < Time.frameCount)
				{
					EventSystem.current.SetSelectedGameObject(null);
					EventSystem.current.SetSelectedGameObject(m_objectToSelect);
					m_objectToSelect = null;
				}
			}
			else
			{
                // A parked target only waits while no reselect is pending and an input source has
                // been set.
                if (m_objectToDelayedSelect && input != null)
                {
                    if (input.uiNavigation.up || input.submit.up)
                    {
                        DoSelect(m_objectToDelayedSelect);
                        m_objectToDelayedSelect = null;
                    }
                }
			}
		}
	}
}
