/*
 * Shows the next localized tip each time it starts, stores that number in App.game.lastTipNumber
 * and wraps back to tip 1 after the last one.
 */
using UnityEngine;
using UnityEngine.UI;
using pellavel;

namespace rpg.ui
{
	public class Tip : MonoBehaviour
	{
		[SerializeField]
		private Text _Text;

		private static int m_tipCount;
		private static bool m_initialized;

		void Start()
		{
			if (App.game == null)
				return;

			Init();
			if (m_tipCount == 0)
				return;

			int tipNumber = App.game.lastTipNumber + 1;
			if (tipNumber > m_tipCount)
				tipNumber = 1;

			var tip = GetTip(tipNumber);
			if (tip == null)
				return;

			_Text.text = tip;
			App.game.lastTipNumber = tipNumber;
		}

		private void Init()
		{
			if (m_initialized)
				return;

			m_tipCount = 0;
			// Counts the keys tip_1, tip_2 and so on until the first missing one, capped at 99, so
			// a gap in the numbering ends the count.
			for (int i=1; i<100; ++i)
			{
				if (GetTip(i) == null)
					break;

				++m_tipCount;
			}

			m_initialized = true;
		}

		private string GetTip(int tipNumber)
		{
			string tip = null;
			if (!Localization.GetUIText("tip_" + tipNumber, out tip))
				return null;

			return tip;
		}
	}
}
