/*
 * Adds a public range field, 4 by default, to SimpleLight.
 */
namespace rpg
{
    public class SimpleLightRanged : SimpleLight
    {
        public float _Range = 4f;
    }
}
