/*
 * Journal row for a speech entry, with a caption and a text field that the owner sets separately.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class JournalSpeech : MonoBehaviour
    {
        [SerializeField]
        Text _Caption;
        [SerializeField]
        Text _Text;

        public void SetCaption(string text)
        {
            _Caption.text = text;
        }

        public void SetText(string text)
        {
            _Text.text = text;
        }
    }
}
