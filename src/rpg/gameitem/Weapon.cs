/*
 * Adds weapon parameters holding damage and reports the Weapon type.
 */
namespace rpg.gameitem
{
    public class Weapon : GameItem
    {
        public class Params
        {
            public int damage;
        }

        /// <summary>
        /// Created once and never replaced, so damage is changed in place.
        /// </summary>
        public Params weaponParams { get; } = new Params();

        public override Type type
        {
            get { return Type.Weapon; }
        }
    }
}
