/*
 * Implements ISocialProvider on top of UnityEngine.Social, forwarding each call to the platform
 * and passing every asynchronous result through ThreadHelper.RunOnGameThread before the caller's
 * handler runs. Handlers receive null on success and an error string otherwise. The only local
 * state is the params from Init and the friends list from LoadFriends, which LoadLeaderboard
 * updates with friends' scores. Nothing is queued, so Update and Flush do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using pellavel.unity;

namespace pellavel.social
{
	public class Social_Unity : ISocialProvider
	{
        private IAchievementParams[] m_achievementParams;
        private ILeaderboardParams[] m_leaderboardParams;

        private IUserProfile[] m_friends = new IUserProfile[0];

        /// <summary>
        /// Read live from Social.localUser on each access.
        /// </summary>
        public bool authenticated { get { return UnityEngine.Social.localUser.authenticated; } }

        /// <summary>
        /// A new wrapper is created on every access, so scores set on it are not kept between
        /// calls.
        /// </summary>
        public IUserProfile profile { get { return new UserProfile(UnityEngine.Social.localUser); } }

        public IUserProfile[] friends { get { return m_friends; } }

        /// <summary>
        /// Only stores the params, later used to filter achievements and attach metadata to
        /// leaderboard results.
        /// </summary>
        public virtual void Init(IAchievementParams[] achievements, ILeaderboardParams[] leaderboardParams, object param, object state) {
            m_achievementParams = achievements;
            m_leaderboardParams = leaderboardParams;
        }

        public void Flush() { }
        public object GetState() { return null; }

        public void Update() {}

        /// <summary>
        /// When already signed in the handler is called at once with null; otherwise the platform
        /// sign-in runs and its result is reported later.
        /// </summary>
        public void Authenticate(Action<string> handler) {
            if (authenticated)
            {
                if (handler != null)
                {
                    handler(null);
                }
                return;
            }

            UnityEngine.Social.localUser.Authenticate((bool success) =>
            {
                ThreadHelper.RunOnGameThread(() => {
                    if (handler != null)
                    {
                        handler(success ? null : "unknown error");
                    }
                });
            });
        }

        /// <summary>
        /// On failure the previous friends list is kept; on success it is replaced with new
        /// wrappers.
        /// </summary>
        public void LoadFriends(Action<string> handler) {
            UnityEngine.Social.localUser.LoadFriends((bool success) =>
            {
                ThreadHelper.RunOnGameThread(()=> { 
                    if (success)
                    {
                        m_friends = new IUserProfile[UnityEngine.Social.localUser.friends.Length];
                        for (int i = 0; i < friends.Length; ++i)
                        {
                            m_friends[i] = new UserProfile(UnityEngine.Social.localUser.friends[i]);
                        }
                    }
                    if (handler != null)
                    {
                        handler(success ? null : "unknown error");
                    }
                });
            });
        }

        /// <summary>
        /// A null or empty id list is rejected at once. Platform achievements are returned only if
        /// they were both requested and configured in Init; the rest are dropped. Progress is
        /// narrowed to float before being stored.
        /// </summary>
        public void LoadAchievements(string[] ids, Action<IAchievement[], string> handler) {
            if ((ids == null) || (ids.Length == 0) || handler == null) {
                if (handler != null)
                {
                    handler(null, "invalid params");
                }
                return;
            }

            UnityEngine.Social.LoadAchievements((UnityEngine.SocialPlatforms.IAchievement[] achievements) =>
            {
                ThreadHelper.RunOnGameThread(() => {
                    if (achievements == null)
                    {
                        handler(null, "unknown error");
                        return;
                    }

                    var requestedIds = new List<string>(ids);
                    var res = new List<Achievement>(achievements.Length);
                    foreach (var ia in achievements)
                    {
                        var p = m_achievementParams.FirstOrDefault((app) => app.id == ia.id);
                        if ((p != null) && requestedIds.Contains(ia.id))
                        {
                            res.Add(new Achievement(ia.id, (float)ia.percentCompleted, p));
                        }
                    }

                    handler(res.ToArray(), null);
                });
            });
        }

        /// <summary>
        /// Loads all-time, friends-only scores. A Leaderboard is returned only for the local user's
        /// own score; friends' scores are written into the matching m_friends entries.
        /// </summary>
        public void LoadLeaderboard(string id, Action<ILeaderboard, string> handler) {
            if (string.IsNullOrEmpty(id) || (handler == null)) {
                if (handler != null)
                {
                    handler(null, "invalid params");
                }
                return;
            }

            var leaderboard = UnityEngine.Social.CreateLeaderboard();
            leaderboard.id = id;
            leaderboard.userScope = UserScope.FriendsOnly;
            leaderboard.timeScope = TimeScope.AllTime;
            leaderboard.LoadScores((bool success) => {
                ThreadHelper.RunOnGameThread(() => {
                    if (!success)
                    {
                        handler(null, "unable to load");
                        return;
                    }

                    Leaderboard res = null;
                    if (leaderboard.scores != null)
                    {
                        // Fetched once, since each profile access builds a new wrapper.
                        var userid = profile.id;
                        foreach (var score in leaderboard.scores)
                        {
                            if (score.userID == userid)
                            {
                                // retrieve metadata from score
                                var leaderboardParams = m_leaderboardParams.FirstOrDefault((lpp)=>lpp.id == score.leaderboardID);
                                if (leaderboardParams != null)
                                {
                                    res = new Leaderboard(score.userID, score.value, leaderboardParams);
                                }
                            }
                            else
                            {
                                // Only friends already loaded by LoadFriends receive scores; other
                                // users' scores are ignored.
                                foreach (var friendProfile in m_friends)
                                {
                                    if (friendProfile.id == score.userID)
                                    {
                                        var up = friendProfile as UserProfile;
                                        // Every m_friends entry is built as UserProfile by
                                        // LoadFriends. SetScore drops negative scores.
                                        up.SetScore(id, score.value);
                                    }
                                }
                            }
                        }
                    }
                    // "no score" is also reported when loading succeeded but the local user has no
                    // entry.
                    handler(res, res == null ? "no score" : null);
                });
            });
        }

        /// <summary>
        /// currentValue is not forwarded; only the percent reaches the platform.
        /// </summary>
        public void SubmitAchievement(string id, double percent, double currentValue, Action<string> handler) {
            UnityEngine.Social.ReportProgress(id, percent, (bool success) =>
            {
                ThreadHelper.RunOnGameThread(() => {
                    if (handler != null)
                    {
                        handler(success ? null : "unknown error");
                    }
                });
            });
        }

        /// <summary>
        /// Score and id are passed through unchanged and no local copy is kept.
        /// </summary>
        public void SubmitLeaderboard(string id, long value, Action<string> handler) {
            UnityEngine.Social.ReportScore(value, id, (bool success) =>
            {
                ThreadHelper.RunOnGameThread(() => {
                    if (handler != null)
                    {
                        handler(success ? null : "unknown error");
                    }
                });
            });
        }

		public void ShowAchievementsUI() {
            UnityEngine.Social.ShowAchievementsUI();
        }

        public void ShowLeaderboardUI() {
            UnityEngine.Social.ShowLeaderboardUI();
        }

        /// <summary>
        /// Friend ids followed by the player's id; with no friends only the player's id.
        /// </summary>
        private string[] GetAllUserDs()
        {
            var ids = new string[m_friends.Length + 1];
            for (int i = 0; i < m_friends.Length; ++i)
            {
                ids[i] = m_friends[i].id;
            }
            ids[m_friends.Length] = profile.id;
            return ids;
        }

        /// <summary>
        /// Built from a platform achievement and its matching params; progress is read-only and
        /// achieved holds from 100 percent up.
        /// </summary>
        class Achievement : IAchievement, IAchievementParams
        {
            IAchievementParams m_params;

            public Achievement(string _id, double completed, IAchievementParams param)
            {
                id = _id;
                percentCompleted = completed;
                m_params = param;
            }

            public bool achieved { get { return percentCompleted >= 100; } }
            public string id { get;  private set; }
            public double percentCompleted { get; private set; }
            /// <summary>
            /// Unlike the Steam provider, this value is derived rather than stored: percent of
            /// the target value. For example, 50 percent of 10 gives 5.
            /// </summary>
            public double currentValue { get { return percentCompleted * value / 100; } }
            public double value { get { return m_params.value; } }
			public AchievementStatType statType { get { return m_params.statType; } }
			public string statID { get { return m_params.statID; } }
            public string title { get; set; }
            public string description { get; set; }
        }

        /// <summary>
        /// Holds the local user's score for one board; the id comes from the params and
        /// platformSpecificID is always null.
        /// </summary>
        class Leaderboard : ILeaderboard, ILeaderboardParams
        {
            ILeaderboardParams m_params;

            public Leaderboard(string userID, long value, ILeaderboardParams param)
            {
                this.userID = userID;
                this.value = value;
                m_params = param;
            }

            public string id { get { return m_params.id; } }
            public string userID { get; private set; }
            public long value { get; private set; }
            public object platformSpecificID { get { return null; } }
            public string title { get; set; }
            public string description { get; set; }
        }

        /// <summary>
        /// Reads id, name and image through from the platform profile and keeps scores per board
        /// locally: -1 for a board with no score, empty ids and negative scores ignored.
        /// </summary>
        public class UserProfile : IUserProfile
        {
            UnityEngine.SocialPlatforms.IUserProfile m_profile;
            public UserProfile(UnityEngine.SocialPlatforms.IUserProfile p)
            {
                m_profile = p;
            }

            public string id { get { return m_profile.id; } }
            public string name { get { return m_profile.userName; } }
            public Texture2D image { get { return m_profile.image; } }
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
