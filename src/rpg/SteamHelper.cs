using System;
using Steamworks;

namespace rpg
{
	/// <summary>
	/// The Steam auth session ticket that the co-op connect hands to Photon's Steam authentication,
	/// as hex text.
	/// </summary>
	public static class SteamHelper
	{
		static Callback<GetAuthSessionTicketResponse_t> s_ticketResponse;
		static Action<bool> s_onTicket;
		static HAuthTicket s_ticket = HAuthTicket.Invalid;
		static byte[] s_ticketData = new byte[1024];
		static uint s_ticketSize;

		public static string authSessionTicketHexUtf8 { get; private set; }

		public static void RequestAuthSessionTicket( Action<bool> onTicket )
		{
			CancelAuthSessionTicket();
			if ( !SteamManager.Initialized )
			{
				onTicket( false );
				return;
			}

			if ( s_ticketResponse == null )
			{
				s_ticketResponse = Callback<GetAuthSessionTicketResponse_t>.Create( OnTicketResponse );
			}
			s_onTicket = onTicket;
			s_ticket = SteamUser.GetAuthSessionTicket( s_ticketData, s_ticketData.Length, out s_ticketSize );
		}

		public static void CancelAuthSessionTicket()
		{
			s_onTicket = null;
			authSessionTicketHexUtf8 = null;
			if ( s_ticket.m_HAuthTicket != HAuthTicket.Invalid.m_HAuthTicket )
			{
				SteamUser.CancelAuthTicket( s_ticket );
				s_ticket = HAuthTicket.Invalid;
			}
		}

		static void OnTicketResponse( GetAuthSessionTicketResponse_t response )
		{
			if ( s_onTicket == null || response.m_hAuthTicket.m_HAuthTicket != s_ticket.m_HAuthTicket )
			{
				return;
			}

			bool hasTicket = response.m_eResult == EResult.k_EResultOK;
			if ( hasTicket )
			{
				authSessionTicketHexUtf8 = Convert.ToHexString( s_ticketData, 0, (int)s_ticketSize );
			}
			Action<bool> onTicket = s_onTicket;
			s_onTicket = null;
			onTicket( hasTicket );
		}
	}
}
