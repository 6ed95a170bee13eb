/*
 * Window subclass with a serialized report button; Awake just calls the base.
 */
using UnityEngine;
using rpg;
using UnityEngine.UI;

namespace rpg.ui
{
	public class GalreNexWindow : Window {

		[SerializeField]
		private Button _ButtonReport;

		protected override void Awake()
		{
			base.Awake();
		}
	}
}
