/*
 * Adds a block value to a game item and reports the Shield type.
 */
namespace rpg.gameitem
{
    public class Shield : GameItem
    {
        public int block { get; set; }

        public override Type type
        {
            get { return Type.Shield; }
        }
    }
}
