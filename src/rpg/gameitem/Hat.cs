/*
 * Adds an armor value to a game item and reports the Hat type.
 */
namespace rpg.gameitem
{
    public class Hat : GameItem
    {
        public int armor { get; set; }

        public override Type type
        {
            get { return Type.Hat; }
        }
    }
}
