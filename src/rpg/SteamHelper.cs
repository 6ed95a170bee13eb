/*
 * Asks Steam for an auth session ticket and reports through a one-shot callback whether it
 * arrived. The request fills a shared buffer and keeps the ticket handle. Steam's asynchronous
 * response is matched on that handle, and only then is the buffer turned into hex and the caller
 * told. Cancelling drops the pending callback and the hex text and gives the ticket back to Steam.
 */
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
        static Callback<GetAuthSessionTicketResponse_t> m_ticketResponse;
        static Action<bool> m_onTicket;
        static HAuthTicket m_ticket = HAuthTicket.Invalid;
        static byte[] m_ticketData = new byte[1024];
        static uint m_ticketSize;

        public static string authSessionTicketHexUtf8 { get; private set; }

        public static void RequestAuthSessionTicket( Action<bool> onTicket )
        {
            // Cancelling first means a new request drops any earlier pending callback and ticket.
            CancelAuthSessionTicket();
            if ( !SteamManager.Initialized )
            {
                onTicket( false );
                return;
            }

            // The Steam callback is registered once and kept in the static field, serving every
            // later request.
            if ( m_ticketResponse == null )
            {
                m_ticketResponse = Callback<GetAuthSessionTicketResponse_t>.Create( OnTicketResponse );
            }
            m_onTicket = onTicket;
            m_ticket = SteamUser.GetAuthSessionTicket( m_ticketData, m_ticketData.Length, out m_ticketSize );
        }

        public static void CancelAuthSessionTicket()
        {
            m_onTicket = null;
            authSessionTicketHexUtf8 = null;
            if ( m_ticket.m_HAuthTicket != HAuthTicket.Invalid.m_HAuthTicket )
            {
                SteamUser.CancelAuthTicket( m_ticket );
                m_ticket = HAuthTicket.Invalid;
            }
        }

        static void OnTicketResponse( GetAuthSessionTicketResponse_t response )
        {
            // Ignores a response for any handle other than the latest request's, such as one
            // already cancelled.
            if ( m_onTicket == null || response.m_hAuthTicket.m_HAuthTicket != m_ticket.m_HAuthTicket )
            {
                return;
            }

            bool hasTicket = response.m_eResult == EResult.k_EResultOK;
            if ( hasTicket )
            {
                authSessionTicketHexUtf8 = Convert.ToHexString( m_ticketData, 0, (int)m_ticketSize );
            }
            // Cleared before invoking, so the callback can start a new request without that
            // request's callback being wiped.
            Action<bool> onTicket = m_onTicket;
            m_onTicket = null;
            onTicket( hasTicket );
        }
    }
}
