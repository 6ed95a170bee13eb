/*
 * Pairs a Position with a Rotation and is serialized position first.
 */
namespace rpg.game
{
    public struct Transformation
    {
        public Position position;
        public Rotation rotation;

        public Transformation(Position position, Rotation rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }
    }
}
