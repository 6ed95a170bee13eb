/*
 * Event codes stored in one byte; the two game-event codes are 250 and 251.
 */
namespace Coop
{
    public enum Events : byte
    {
        CustomEvent = 0,
        EventArray = 1,
        EventArray_Compressed = 2,
        GameEvent = 250,
        GameEvent_Complex = 251,
    }
}
