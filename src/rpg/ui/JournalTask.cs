/*
 * Journal row for a task. It wraps a TaskSlot and a button, raises onSelect with itself on click,
 * and lets the owner read and set whether the button is interactable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class JournalTask : MonoBehaviour
    {
        [SerializeField]
        TaskSlot _TaskSlot;
        [SerializeField]
        Button _Button;

        public event System.Action<JournalTask> onSelect;

        public TaskSlot taskSlot
        {
            get { return _TaskSlot; }
        }

        public Selectable selectable
        {
            get { return _Button; }
        }

        public bool interactable
        {
            get { return _Button.interactable; }
        }

        public void UI_OnSelect()
        {
            if(onSelect != null)
            {
                onSelect(this);
            }
        }

        public void SetInteractable(bool interactable)
        {
            _Button.interactable = interactable;
        }
    }
}
