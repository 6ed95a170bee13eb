/*
 * Lets an event's payload be read as a given reference type.
 */
namespace rpg.game
{
    public interface IEvent
    {
        T As<T>() where T : class;
    }
}
