/*
 * Journal row for a dialog: shows a caption, raises onSelect with itself when its button is
 * clicked, and exposes the button as a Selectable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class JournalDialog : MonoBehaviour
    {
        [SerializeField]
        Text _Caption;
        [SerializeField]
        Button _Button;

        public event System.Action<JournalDialog> onSelect;

        public Selectable selectable
        {
            get { return _Button; }
        }

        public void SetCaption(string text)
        {
            _Caption.text = text;
        }

        public void UI_OnSelect()
        {
            if(onSelect != null)
            {
                onSelect(this);
            }
        }
    }
}
