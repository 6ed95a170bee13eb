/*
 * Holds four float components, which ByteStreamBuffer writes in the order x, y, z, w.
 */
namespace rpg.game
{
    public struct Rotation
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Rotation(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }
}
