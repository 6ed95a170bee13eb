/*
 * A MonoBehaviour with no members of its own.
 */
using UnityEngine;

namespace pellavel.ui
{
	public class LocalTouchProvider : MonoBehaviour
	{
	}
}
