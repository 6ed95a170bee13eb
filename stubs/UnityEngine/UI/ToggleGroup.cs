// Stand-in for UnityEngine.UI.ToggleGroup: a toggle turned on turns the group's others off.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ToggleGroup : UIBehaviour
	{
		readonly List<Toggle> m_toggles = new List<Toggle>();

		public void RegisterToggle( Toggle toggle )
		{
			if ( m_toggles.Contains( toggle ) )
				return;
			m_toggles.Add( toggle );
			toggle.onValueChanged.AddListener( on =>
			{
				if ( !on )
					return;
				foreach ( Toggle t in m_toggles )
					if ( t != toggle )
						t.isOn = false;
			} );
		}
	}
}
