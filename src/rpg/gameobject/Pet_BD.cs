/*
 * Holds a Pet for its GameObject; setting one also points that pet's transform at this component's
 * transform.
 */
using rpg.gameitem;
using UnityEngine;

namespace rpg.gameobject
{
    public class Pet_BD : MonoBehaviour
    {
        private Pet m_pet;

        public Pet pet
        {
            get { return m_pet; }
            set
            {
                m_pet = value;
                m_pet.transform = transform;
            }
        }
    }
}
