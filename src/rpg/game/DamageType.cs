/*
 * Enumerates damage types but declares no named members.
 */
namespace rpg.game
{
    public enum DamageType
    {
    }
}
