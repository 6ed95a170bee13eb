/*
 * Names three range settings a 3D sound can use.
 */
namespace rpg
{
    public enum Sound3DRange
    {
        Default,
        Near,
        Far
    }
}
