/*
 * Lists what one player's input exposes to the game: a connected flag, one button per UI or
 * gameplay action, direction navigation and a scroll axis. KeyboardInput implements it over bound
 * keys.
 */
namespace rpg
{
    /// <summary>
    /// One player's input: buttons, UI navigation and scrolling.
    /// </summary>
    public interface IInputActions
    {
        bool connected { get; }
        InputButton submit { get; }
        InputButton cancel { get; }
        InputButton pause { get; }
        InputButton tabLeft { get; }
        InputButton tabRight { get; }
        InputButton uiAction1 { get; }
        InputButton quickPanel1 { get; }
        InputButton quickPanel2 { get; }
        InputButton quickPanel3 { get; }
        InputButton quickPanel4 { get; }
        InputButton dialogAnswer1 { get; }
        InputButton dialogAnswer2 { get; }
        InputButton dialogAnswer3 { get; }
        InputNavigation uiNavigation { get; }
        InputAxis verticalScroll { get; }
    }
}
