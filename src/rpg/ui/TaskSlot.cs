/*
 * An empty MonoBehaviour that declares no fields or behaviour of its own.
 */
using UnityEngine;

namespace rpg.ui
{
    public class TaskSlot : MonoBehaviour
    {
    }
}
