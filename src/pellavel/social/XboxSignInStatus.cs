/*
 * Sign-in outcomes: success, cancelled by the user, user interaction required, or unknown.
 */
namespace pellavel.social
{
	public enum XboxSignInStatus
	{
		Success,
		UserCancel,
		UserInteractionRequired,
		Unknown,
	}
}
