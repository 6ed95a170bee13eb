/*
 * Adapts the Steamworks user-stats API to the ISocialProvider contract, keeping achievements and
 * leaderboards in local caches that later requests are answered from. Init records the params,
 * registers the stats callbacks, requests the player's stats and starts a find-then-download chain
 * for each leaderboard; the Steam callbacks fill the caches and raise flags. Requests that arrive
 * before their data are queued as closures, and Update, which must be called regularly, drains
 * those queues once the flags allow, runs pending submissions and issues StoreStats. Stat writes
 * go out one at a time, each waiting for its stored callback before the next is sent.
 */
using System;
using System.Collections.Generic;

namespace pellavel.social
{
	public class Social_Steam : ISocialProvider
	{
		/// <summary>
		/// Built in Init from the Steam ID, written in hexadecimal, and the persona name; null
		/// until Init succeeds.
		/// </summary>
		private UserProfile m_player;
		/// <summary>
		/// Nothing in this provider fills it, so friends returns a zero-length array.
		/// </summary>
		private IUserProfile[] m_friends = new IUserProfile[0];
        /// <summary>
        /// Supplied to Init; OnUserStatsReceived walks it to build the achievement cache.
        /// </summary>
        private IAchievementParams[] m_achievementParams;

		/// <summary>
		/// Filled only by OnUserStatsReceived, and only with achievements Steam recognises, so
		/// lookups before stats arrive find nothing.
		/// </summary>
		private Dictionary<string, Achievement> m_achievements = new Dictionary<string, Achievement>();
		/// <summary>
		/// Keyed by the leaderboard id given to Init; callbacks find entries by the name Steam
		/// returns for a handle, which matches because FindLeaderboard was called with that same
		/// id.
		/// </summary>
		private Dictionary<string, Leaderboard> m_leaderboards = new Dictionary<string, Leaderboard>();

        /// <summary>
        /// LoadAchievements closures held until stats have been received, then all run and cleared
        /// in one Update.
        /// </summary>
        private List<Action> m_achievementRequests = new List<Action>();
        /// <summary>
        /// Unlock requests for achievements that have no stat; each runs in the next Update.
        /// </summary>
        private List<Action> m_achievementSubmissions = new List<Action>();
        /// <summary>
        /// Handlers per achievement name waiting for Steam's achievement-stored callback; several
        /// submissions of one id are all answered by the same callback.
        /// </summary>
        private Dictionary<string, List<Action<string>>> m_achievementSubmissionHandlers = new Dictionary<string, List<Action<string>>>();
        /// <summary>
        /// Handler of the stat write currently in flight; OnUserStatsStored answers it and clears
        /// it.
        /// </summary>
        private Action<string> m_currentStatSubmissionHandler;
        /// <summary>
        /// Pending stat writes, sent one per Update and only while no earlier write is still
        /// waiting for its stored callback.
        /// </summary>
        private Queue<Action> m_statSubmissions = new Queue<Action>();

        /// <summary>
        /// Deferred LoadLeaderboard and SubmitLeaderboard actions per leaderboard id, run by Update
        /// once that board is ready.
        /// </summary>
        private Dictionary<string, List<Action>> m_leaderboardRequests = new Dictionary<string, List<Action>>();

		/// <summary>
		/// Compared with each stats callback's game id so that callbacks for another game are
		/// ignored.
		/// </summary>
		private Steamworks.CGameID m_GameID;
		/// <summary>
		/// The callback registrations are held here for as long as the provider lives.
		/// </summary>
		private Steamworks.Callback<Steamworks.UserStatsReceived_t> m_UserStatsReceived;
		private Steamworks.Callback<Steamworks.UserStatsStored_t> m_UserStatsStored;
		private Steamworks.Callback<Steamworks.UserAchievementStored_t> m_UserAchievementStored;

        /// <summary>
        /// Set after the first successful stats receipt; gates the achievement-request queue.
        /// </summary>
        private bool m_hasStats;
        /// <summary>
        /// Asks Update to call StoreStats once, however many changes were made before it runs.
        /// </summary>
        private bool m_storeStat;
        /// <summary>
        /// Raised when a leaderboard download finishes, so Update only scans the deferred requests
        /// after one.
        /// </summary>
        private bool m_leaderboardUpdated;
        /// <summary>
        /// True from the moment a stat write is sent until OnUserStatsStored for this game arrives;
        /// blocks the next queued write.
        /// </summary>
        private bool m_onStatSubmission;
		/// <summary>
		/// Makes Init take effect once; most public methods do nothing or report an error while it
		/// is false.
		/// </summary>
		private bool m_initialized;

		public bool authenticated
		{
			// Reflects Steam's own initialisation state, not whether Init has run.
			get { return SteamManager.Initialized; }
		}

		public IUserProfile profile
		{
			get { return m_player;  }
		}

		public IUserProfile[] friends
		{
			get { return m_friends; }
		}
		
		/// <summary>
		/// Returns without effect if already initialised or if Steam is not running, so a later
		/// call can retry; only the first successful call registers callbacks and leaderboards.
		/// </summary>
		public void Init(IAchievementParams[] achievements, ILeaderboardParams[] leaderboardParams, object param, object state)
		{
            if (m_initialized)
            {
                return;
            }

			if (!SteamManager.Initialized)
			{
				return;
			}

            m_achievementParams = achievements;

			m_GameID = new Steamworks.CGameID(Steamworks.SteamUtils.GetAppID());
			// The numeric Steam ID becomes a hexadecimal string (format "X"), which is also the
			// user id stored on each Leaderboard.
			m_player = new UserProfile(Steamworks.SteamUser.GetSteamID().m_SteamID.ToString("X"), Steamworks.SteamFriends.GetPersonaName());

			m_UserStatsReceived = Steamworks.Callback<Steamworks.UserStatsReceived_t>.Create(OnUserStatsReceived);
			m_UserStatsStored = Steamworks.Callback<Steamworks.UserStatsStored_t>.Create(OnUserStatsStored);
            m_UserAchievementStored = Steamworks.Callback<Steamworks.UserAchievementStored_t>.Create(OnAchievementStored);

            // The reply arrives through OnUserStatsReceived, which fills the achievement cache and
            // sets m_hasStats.
            Steamworks.SteamUserStats.RequestCurrentStats();

            // request leaderboards
            foreach (var p in leaderboardParams)
            {
                // Each board gets its own call-result objects, so replies for different boards are
                // routed independently.
                var leaderboard = new Leaderboard(p.id, profile.id);
                leaderboard.onLeaderboardFindResultCallResult = Steamworks.CallResult<Steamworks.LeaderboardFindResult_t>.Create(OnLeaderboardFindResult);
                leaderboard.onLeaderboardScoresDownloadedCallResult = Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
                leaderboard.onLeaderboardScoreUploadedCallResult = Steamworks.CallResult<Steamworks.LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded);
                
                var callResult = Steamworks.SteamUserStats.FindLeaderboard(leaderboard.id);
                // Starts the chain: find result, then a download of the player's entry, after
                // which the board is marked ready.
                leaderboard.onLeaderboardFindResultCallResult.Set(callResult);
                // Dictionary.Add throws if two params share an id.
                m_leaderboards.Add(p.id, leaderboard);
            }

            m_initialized = true;
		}

        public void Flush() { }
        public object GetState()
		{
			return null;
		}

		/// <summary>
		/// Before Init the handler is never called; after Init it gets null while Steam is
		/// initialised and "error" otherwise.
		/// </summary>
		public void Authenticate(Action<string> handler)
		{
			if (!m_initialized)
			{
				return;
			}

			if (handler != null)
			{
				handler(m_initialized && authenticated ? null : "error");
			}
		}

		/// <summary>
		/// Friends are not fetched from Steam; after Init the handler is just called with null.
		/// </summary>
		public void LoadFriends(Action<string> handler)
		{
			if (!m_initialized)
			{
				return;
			}

			handler.Invoke(null);
		}

		/// <summary>
		/// Nothing is sent to Steam: the request is queued and answered from the cache by Update
		/// once stats have arrived. Requested ids missing from the cache are left out of the result
		/// rather than reported as errors. Before Init the handler is never called.
		/// </summary>
		public void LoadAchievements(string[] ids, Action<IAchievement[], string> handler)
		{
			if (!m_initialized)
			{
				return;
			}

			m_achievementRequests.Add(() => {
                var res = new List<IAchievement>();
                foreach (var id in ids)
                {
                    Achievement a;
                    if (m_achievements.TryGetValue(id, out a))
                    {
                        res.Add(a);
                    }
                }
                handler(res.ToArray(), null);
            });
		}

		/// <summary>
		/// Answers at once when the request is invalid or the board is ready; otherwise the handler
		/// is queued and Update calls it after the board's download finishes.
		/// </summary>
		public void LoadLeaderboard(string id, Action<ILeaderboard, string> handler)
		{
			if (handler == null)
			{
				return;
			}

			if (!m_initialized)
			{
				handler.Invoke(null, "not initialized");
				return;
			}

			if (string.IsNullOrEmpty(id))
			{
				handler.Invoke(null, "invalid leaderboard id");
				return;
			}

			var leaderboard = GetLeaderboard(id);
			if (leaderboard == null)
			{
				handler.Invoke(null, "leaderboard '" + id + "' not found");
				return;
			}

            if (leaderboard.ready)
            {
                handler.Invoke(leaderboard, null);
                return;
            }

            if (!m_leaderboardRequests.ContainsKey(id))
            {
                m_leaderboardRequests[id] = new List<Action>();
            }
            m_leaderboardRequests[id].Add(() => handler.Invoke(leaderboard, null));
		}

		/// <summary>
		/// Updates the cached progress at once, then takes one of three routes; only the stat route
		/// and the unlock route wait for a Steam store callback.
		/// </summary>
		public void SubmitAchievement(string id, double percent, double currentValue, Action<string> handler)
		{
			if (!m_initialized)
			{
				handler.Invoke("not initialized");
				return;
			}
            
            var ach = GetAchievement(id);
            if (ach == null)
            {
                handler.Invoke("unknown achievement " + id);
                return;
            }

            ach.currentValue = currentValue;
            ach.percentCompleted = percent;

            // an achievement backed by a stat reports its progress through that stat
            if (!string.IsNullOrEmpty(ach.statID))
            {
                // Runs later from Update, one write at a time, and is answered by
                // OnUserStatsStored after StoreStats completes. The value is cast to the stat's
                // type, so 7.9 becomes 7 for an integer stat.
                m_statSubmissions.Enqueue(() => {
                    m_currentStatSubmissionHandler = handler;
                    switch (ach.statType)
                    {
                        case AchievementStatType.Integer:
                            Steamworks.SteamUserStats.SetStat(ach.statID, (int)currentValue);
                            m_storeStat = true;
                            break;
                        case AchievementStatType.Float:
                            Steamworks.SteamUserStats.SetStat(ach.statID, (float)currentValue);
                            m_storeStat = true;
                            break;
                    }
                });
            }
            // it's a normal achievement, if it's not finished we just report success
            else if (percent < 100) {
                handler.Invoke(null);
            }
            // otherwise we report OnComplete a simple achievement
            else
            {
                // The handler is registered before SetAchievement so that OnAchievementStored can
                // find it by name.
                m_achievementSubmissions.Add(() => {
                    List<Action<string>> handlers;
                    if (!m_achievementSubmissionHandlers.TryGetValue(id, out handlers)) {
                        handlers = new List<Action<string>>();
                        m_achievementSubmissionHandlers.Add(id, handlers);
                    }
                    handlers.Add(handler);
                    Steamworks.SteamUserStats.SetAchievement(id);
                    m_storeStat = true;
                });
            }
		}

		/// <summary>
		/// Before Init the handler is never called. The cached value only ever rises, matching the
		/// keep-best upload method sent to Steam.
		/// </summary>
		public void SubmitLeaderboard(string id, long value, Action<string> handler)
		{
			if (!m_initialized)
			{
				return;
			}

			var leaderboard = GetLeaderboard(id);
			if (leaderboard == null)
			{
				handler.Invoke("leaderboard '" + id + "' not found");
				return;
			}

            Action action = () => {
                // Example: cached 120, submitted 90, so the cache stays at 120 and Steam also
                // keeps the better score.
                if (leaderboard.value < value)
                {
                    leaderboard.value = value;
                }
                // Upload handlers are kept per board, and the next upload result answers all of
                // them together.
                leaderboard.uploadHandlers.Add(handler);
                var leaderBoardCallResult = Steamworks.SteamUserStats.UploadLeaderboardScore(
                    leaderboard.steamLeaderboard,
                    Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest,
                    (int)value,
                    null, 0);
                leaderboard.onLeaderboardScoreUploadedCallResult.Set(leaderBoardCallResult);
            };

            // An upload needs the handle set by OnLeaderboardFindResult, so until the board is
            // ready it waits in m_leaderboardRequests.
            if (leaderboard.ready)
            {
                action();
                return;
            }

			if (!m_leaderboardRequests.ContainsKey(id))
			{
				m_leaderboardRequests[id] = new List<Action>();
			}
			m_leaderboardRequests[id].Add(action);
		}

		public void ShowAchievementsUI()
		{
			if (!m_initialized)
			{
				return;
			}

			// Opens the Steam overlay on its "Achievements" dialog.
			Steamworks.SteamFriends.ActivateGameOverlay("Achievements");
		}

		public void ShowLeaderboardUI()
		{
			if (!m_initialized)
			{
				return;
			}

			// Opens the Steam overlay on its "Stats" dialog.
			Steamworks.SteamFriends.ActivateGameOverlay("Stats");
		}

		/// <summary>
		/// Drives all deferred work; nothing queued by the other methods happens until this runs.
		/// The steps are ordered so that submissions run in this call set m_storeStat before the
		/// store step checks it, and are stored in the same call.
		/// </summary>
		public void Update()
		{
			if (!m_initialized)
			{
				return;
			}

            // load achievements
			if (m_hasStats)
			{
				if (m_achievementRequests.Count > 0)
				{
					m_achievementRequests.ForEach(a => a.Invoke());
					m_achievementRequests.Clear();
				}
			}

            // submit achievement
			if (m_achievementSubmissions.Count > 0)
			{
				m_achievementSubmissions.ForEach(s => s.Invoke());
				m_achievementSubmissions.Clear();
			}

            // submit stats
            if (!m_onStatSubmission && m_statSubmissions.Count > 0)
            {
                // Only one stat write per call; the rest wait for later calls and for the stored
                // callback.
                var r = m_statSubmissions.Dequeue();
                m_onStatSubmission = true;
                r.Invoke();
            }

            // store stats
            if (m_storeStat)
            {
                m_storeStat = false;
                // One StoreStats sends every stat and achievement change made since the last
                // store.
                Steamworks.SteamUserStats.StoreStats();
            }

            // load leaderboard
            if (m_leaderboardUpdated)
			{
                m_leaderboardUpdated = false;
                // Lists for boards that are not ready yet are left in place for a later download.
                foreach (var kvp in m_leaderboardRequests)
                {
                    if (m_leaderboards[kvp.Key].ready)
                    {
                        kvp.Value.ForEach(h => h.Invoke());
                        // The emptied list stays in the dictionary and is reused by later requests
                        // for that id.
                        kvp.Value.Clear();
                    }
                }
            }
		}

		/// <summary>
		/// Steam's confirmation of a stored achievement: refreshes its cached progress and answers
		/// every waiting unlock handler for that name with null.
		/// </summary>
		private void OnAchievementStored(Steamworks.UserAchievementStored_t pCallback)
		{
			if ( (ulong)m_GameID != pCallback.m_nGameID)
			{
				return;
			}

            var achID = pCallback.m_rgchAchievementName;

            var ach = GetAchievement(achID);
            if (ach != null)
            {
                // A zero maximum means a plain unlock, recorded as complete; otherwise percent =
                // current × 100 / max, so 3 of 10 gives 30.
                if (pCallback.m_nMaxProgress == 0)
                {
					ach.percentCompleted = 100;
                }
                else
                {
					ach.currentValue = pCallback.m_nCurProgress;
					ach.value = pCallback.m_nMaxProgress;
					ach.percentCompleted = ach.currentValue * 100 / ach.value;
                }
            }

            List<Action<string>> handlers;
            if (m_achievementSubmissionHandlers.TryGetValue(achID, out handlers)) {
                handlers.ForEach(h => h.Invoke(null));
                handlers.Clear();
            }
		}

        /// <summary>
        /// Clears the in-flight flag so that Update can send the next queued stat write.
        /// </summary>
        private void OnUserStatsStored(Steamworks.UserStatsStored_t pCallback)
		{
			if ( (ulong)m_GameID != pCallback.m_nGameID)
			{
				return;
			}

            m_onStatSubmission = false;

            // The handler answers once; a later store (an achievement's) finds none.
            if (m_currentStatSubmissionHandler != null)
            {
                // k_EResultOK gives null, any other result gives "error".
                m_currentStatSubmissionHandler(Steamworks.EResult.k_EResultOK == pCallback.m_eResult ? null : "error");
                m_currentStatSubmissionHandler = null;
            }
		}

		/// <summary>
		/// Every successful receipt lands here; existing cache entries are updated in place rather
		/// than replaced.
		/// </summary>
		private void OnUserStatsReceived(Steamworks.UserStatsReceived_t pCallback)
		{
			if (!SteamManager.Initialized)
			{
				return;
			}

			if (pCallback.m_nGameID != (ulong)m_GameID)
			{
				return;
			}

			if (pCallback.m_eResult != Steamworks.EResult.k_EResultOK)
			{
				LOG.Warning("RequestStats - failed, " + pCallback.m_eResult);
				return;
			}

			LOG.Log("Received stats and achievements from Steam\n");

            foreach (var a in m_achievementParams)
			{
                var id = a.id;
                var achieved = false;

                // Steam returns false for names it does not know; those achievements are left out
                // of the cache.
                bool reqAch = Steamworks.SteamUserStats.GetAchievement(id, out achieved);
                if (!reqAch )
                {
                    LOG.Warning("SteamUserStats.GetAchievement failed for Achievement " + id + "\nIs it registered in the Steam Partner site?");
                    continue;
                }

                Achievement ach;
                if (!m_achievements.TryGetValue(id, out ach))
			{
                    ach = new Achievement(a);
                    m_achievements.Add(id, ach);
			}

                // key metadata
                ach.percentCompleted = achieved ? 100 : 0;
                
                // localized metadata
                ach.title = Steamworks.SteamUserStats.GetAchievementDisplayAttribute(id, "name");
                ach.description = Steamworks.SteamUserStats.GetAchievementDisplayAttribute(id, "desc");
                // The target value comes from the params, not from Steam.
                ach.value = a.value;

                // local progress
                if (!achieved && !string.IsNullOrEmpty(ach.statID))
                {
                    double stat = 0;
                    switch(ach.statType)
                    {
                        case AchievementStatType.Integer:
                            {
                                Int32 s;
                                if (!Steamworks.SteamUserStats.GetStat(ach.statID, out s))
                                {
                                    // This continue moves to the next achievement, leaving
                                    // progress at the 0 set from the achieved flag.
                                    continue;
                                }
                                stat = s;
                            }
                            break;
                        case AchievementStatType.Float:
                            {
                                float s;
                                if (!Steamworks.SteamUserStats.GetStat(ach.statID, out s))
                                {
                                    continue;
                                }
                                stat = s;
                            }
                            break;
                        default:
                            continue;
                    }

                    ach.currentValue = stat;
                    ach.percentCompleted = stat * 100 / ach.value;
				}
			}

            // Set even if some achievements failed, which releases queued LoadAchievements
            // requests.
            m_hasStats = true;
		}

		/// <summary>
		/// A failed or unsuccessful search returns silently, so that board never becomes ready and
		/// its deferred requests stay queued.
		/// </summary>
		void OnLeaderboardFindResult(Steamworks.LeaderboardFindResult_t pCallback, bool bIOFailure)
		{
			if (bIOFailure || (pCallback.m_bLeaderboardFound == 0))
			{
				return;
			}

			var leaderboardID = Steamworks.SteamUserStats.GetLeaderboardName(pCallback.m_hSteamLeaderboard);

			var leaderboard = GetLeaderboard(leaderboardID);
			if (leaderboard == null)
			{
				return;
			}

			leaderboard.steamLeaderboard = pCallback.m_hSteamLeaderboard;
			// Downloads only the local user's entry, which OnLeaderboardScoresDownloaded reads
			// back.
			var callResult = Steamworks.SteamUserStats.DownloadLeaderboardEntriesForUsers(leaderboard.steamLeaderboard, new Steamworks.CSteamID[] { Steamworks.SteamUser.GetSteamID() }, 1);
			leaderboard.onLeaderboardScoresDownloadedCallResult.Set(callResult);
		}

		/// <summary>
		/// Marks the board ready even when the player has no entry; the cached value then stays as
		/// it was.
		/// </summary>
		void OnLeaderboardScoresDownloaded(Steamworks.LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
		{
			if (bIOFailure)
			{
				return;
			}

			var leaderboardID = Steamworks.SteamUserStats.GetLeaderboardName(pCallback.m_hSteamLeaderboard);
			var leaderboard = GetLeaderboard(leaderboardID);
			if (leaderboard == null)
			{
				return;
			}

            leaderboard.ready = true;
            m_leaderboardUpdated = true;

            var score = new Steamworks.LeaderboardEntry_t();
			if ((pCallback.m_cEntryCount > 0) && (Steamworks.SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, 0, out score, null, 0)))
			{
				leaderboard.value = score.m_nScore;
			}
		}

		/// <summary>
		/// Runs after every upload; the I/O failure flag does not skip the lookup, only changes the
		/// result.
		/// </summary>
		void OnLeaderboardScoreUploaded(Steamworks.LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
		{
			var leaderboardID = Steamworks.SteamUserStats.GetLeaderboardName(pCallback.m_hSteamLeaderboard);
			var leaderboard = GetLeaderboard(leaderboardID);
			if (leaderboard == null)
			{
				return;
			}

			// An I/O failure or an upload Steam did not accept is reported as an error, and every
			// handler waiting on this board gets the same result.
			var res = bIOFailure || pCallback.m_bSuccess == 0 ? "leaderboard " + leaderboardID + " upload failed" : null;
            leaderboard.uploadHandlers.ForEach(h => h.Invoke(res));
			leaderboard.uploadHandlers.Clear();
		}

		/// <summary>
		/// Returns null for an empty id or an id not in the cache.
		/// </summary>
		private Achievement GetAchievement(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}

			Achievement res;
			m_achievements.TryGetValue(id, out res);
			return res;
		}

		/// <summary>
		/// Returns null for an empty id or an id not configured in Init.
		/// </summary>
		private Leaderboard GetLeaderboard(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}

			Leaderboard res;
			m_leaderboards.TryGetValue(id, out res);
			return res;
		}

		/// <summary>
		/// Friend ids followed by the player's id; with no friends the array holds only the
		/// player's id.
		/// </summary>
		private string[] GetAllUserDs()
		{
			var ids = new string[m_friends.Length+1];
			for (int i = 0; i < m_friends.Length; ++i)
			{
				ids[i] = m_friends[i].id;
			}
			ids[m_friends.Length] = profile.id;
			return ids;
		}

		/// <summary>
		/// Wraps the configured params, passing the id and stat fields through, while progress,
		/// target and texts are filled from Steam data; achieved holds from 100 percent up.
		/// </summary>
		class Achievement : IAchievement, IAchievementParams
		{
            IAchievementParams m_params;

            public Achievement(IAchievementParams param)
			{
                m_params = param;
			}

            public string id { get { return m_params.id; } }
			public bool achieved { get { return percentCompleted >= 100; } }
			public double percentCompleted { get; set; }
            public double currentValue { get; set; }
            public double value { get; set; }
            public AchievementStatType statType { get { return m_params.statType; } }
            public string statID { get { return m_params.statID; } }
			public string title { get; set; }
			public string description { get; set; }
		}

		/// <summary>
		/// One per configured board, holding the Steam handle, the pending call results and the
		/// upload handlers; ready becomes true after the first download.
		/// </summary>
		class Leaderboard : ILeaderboard, ILeaderboardParams
		{
			public Steamworks.SteamLeaderboard_t steamLeaderboard;

			public Steamworks.CallResult<Steamworks.LeaderboardFindResult_t> onLeaderboardFindResultCallResult;
			public Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t> onLeaderboardScoresDownloadedCallResult;
			public Steamworks.CallResult<Steamworks.LeaderboardScoreUploaded_t> onLeaderboardScoreUploadedCallResult;
			public List<Action<string>> uploadHandlers = new List<Action<string>>();

			public Leaderboard(string id, string userID)
			{
				this.id = id;
				this.userID = userID;
			}

			public bool ready { get; set; }
			public string id { get; private set; }
			public string userID { get; private set; }
			public long value { get; set; }
			/// <summary>
			/// Zero until the find callback stores a handle.
			/// </summary>
			public object platformSpecificID { get { return steamLeaderboard.m_SteamLeaderboard; } }
			public string title { get; set; }
			public string description { get; set; }
		}

		/// <summary>
		/// Holds per-leaderboard scores for a user: GetScore returns -1 for a board with no score,
		/// SetScore ignores empty ids and negative scores, and image is always null.
		/// </summary>
		public class UserProfile : IUserProfile
		{
            public UserProfile(string id, string name)
			{
				this.id = id;
				this.name = name;
			}

			public string id { get; private set; }
			public string name { get; private set; }
			public UnityEngine.Texture2D image { get { return null; } }
			public long GetScore(string leaderboardID)
			{
				long res;
				if (!m_leaderboards.TryGetValue(leaderboardID, out res))
				{
					return -1;
				}

				return res;
			}

			public Dictionary<string, long> GetScores()
			{
				return new Dictionary<string, long>(m_leaderboards);
			}

			internal void SetScore(string leaderboardID, long score)
			{
				if (!string.IsNullOrEmpty(leaderboardID) && (score >= 0))
				{
					m_leaderboards[leaderboardID] = score;
				}
			}

			private Dictionary<string, long> m_leaderboards = new Dictionary<string, long>();
		}
	}
}
