/*
 * Ties an Enemy object to this scene object. Assigning it also points the enemy at this
 * component's transform.
 */
using rpg.gameitem;
using UnityEngine;

namespace rpg.gameobject
{
    public class Enemy_BD : MonoBehaviour
    {
        private Enemy m_enemy;

        public Enemy enemy
        {
            get { return m_enemy; }
            set
            {
                m_enemy = value;
                // Assigning null throws here, because the transform is set on the new value.
                m_enemy.transform = transform;
            }
        }
    }
}
