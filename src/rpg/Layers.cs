/*
 * Holds layer numbers; ToMask turns one into its bit, so 3 → 8.
 */
namespace rpg
{
    public static class Layers
    {
        public const int fogOfWarRender = 31;

        public static int ToMask(int layer)
        {
            return 1 << layer;
        }
    }
}
