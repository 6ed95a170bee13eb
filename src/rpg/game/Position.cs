/*
 * Holds three floats and converts to and from Unity's Vector3.
 */
using UnityEngine;

namespace rpg.game
{
    public struct Position
    {
        public float x;
        public float y;
        public float z;

        public Position(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Position(Vector3 v) : this(v.x, v.y, v.z)
        {
        }

        /// <summary>
        /// Builds a new Vector3 on each read, so changing it does not change the Position.
        /// </summary>
        public Vector3 asVector
        {
            get
            {
                return new Vector3(x, y, z);
            }
        }
    }
}
