/*
 * Keeps local achievement and leaderboard records and mirrors them to a social provider created in
 * Init. Progress and scores change the local records first, and each change queues an Action that
 * Update runs only after the provider has loaded that kind of data, through the chain
 * Authenticate, LoadFriends, RequestAchievementsAndLeaderboards. Server values are merged so that
 * local progress is never lowered. GetState packs the records and the provider's own state into a
 * serializable State object that a later Init can restore; most calls do nothing until Init has
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace pellavel.social
{
	public class Social
	{
		/// <summary>
		/// False until the provider's Init has returned, even if the provider itself reports a
		/// login.
		/// </summary>
		public bool authenticated
		{
			get
			{
				if (!m_providerInitialized)
				{
					return false;
				}

				return m_provider.authenticated;
			}
		}

		public IUserProfile player
		{
			get
			{
				if (!m_providerInitialized)
				{
					return null;
				}

				return m_provider.profile;
			}
		}

		public IUserProfile[] friends
		{
			get
			{
				return m_savedFriends.ToArray();
			}
		}

		public void Init(IAchievementParams[] achievements, ILeaderboardParams[] leaderboards, object param, object state)
		{
			// Init runs once. If an exception stops it before m_initialized is set, every public
			// call stays a no-op. A retry skips ids already added.
			if (m_initialized)
			{
				return;
			}

			// A state object of another type is treated like no state, and a fresh State is used.
			m_state = state as State;
			if (m_state == null)
			{
				m_state = new State();
			}

			if (achievements == null)
			{
				achievements = new IAchievementParams[0];
			}

			if (leaderboards == null)
			{
				leaderboards = new ILeaderboardParams[0];
			}

			try
			{
				m_providerName = "steam";
				m_provider = new Social_Steam();

				foreach (IAchievementParams a in achievements)
				{
					if (!string.IsNullOrEmpty(a.id) && !m_achievements.ContainsKey(a.id))
					{
						Achievement newA = new Achievement();
						newA.id = a.id;
						newA.percentCompleted = 0.0;
						newA.value = a.value;
						newA.statType = a.statType;
						newA.statID = a.statID;
						m_achievements.Add(newA.id, newA);

						// Submit queues nothing here, because m_providerInitialized is only set
						// after the provider's Init further down.
						Submit(newA);
					}
				}

				foreach (ILeaderboardParams l in leaderboards)
				{
					if (!string.IsNullOrEmpty(l.id) && !m_leaderboards.ContainsKey(l.id))
					{
						Leaderboard newL = new Leaderboard(l);
						m_leaderboards.Add(l.id, newL);
					}
				}

				if (m_provider != null)
				{
					object curProviderState = null;
					if (m_state.providerStates != null)
					{
						// The provider gets back only the entry saved under its own name by
						// GetState.
						m_state.providerStates.TryGetValue(m_providerName, out curProviderState);
					}

					m_provider.Init(achievements, leaderboards, param, curProviderState);
					m_providerInitialized = true;
				}

				m_initialized = true;

				// Saved entries whose id is no longer configured are dropped. They are restored once
				// m_initialized is set, so SetLeaderboardScore queues a saved score not yet uploaded.
				if (state != null)
				{
					if (m_state.achievements != null)
					{
						foreach (Achievement a in m_state.achievements)
						{
							Achievement curA;
							if (m_achievements.TryGetValue(a.id, out curA))
							{
								curA.percentCompleted = a.percentCompleted;
								curA.currentValue = a.currentValue;
							}
						}
					}

					if (m_state.leaderboards != null)
					{
						foreach (Leaderboard l in m_state.leaderboards)
						{
							Leaderboard curL;
							if (m_leaderboards.TryGetValue(l.id, out curL))
							{
								// The fresh Leaderboard starts at 0 with uploaded true, so a saved
								// positive value raises it and clears uploaded. Because uploaded
								// is not serialized, every restored positive score gets queued
								// below.
								curL.SetValue(l.value);

								if (!curL.uploaded)
								{
									SetLeaderboardScore(curL.id, curL.value);
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				LOG.Exception("Social", e);
			}
		}

		public void Flush()
		{
			if (m_provider != null)
			{
				m_provider.Flush();
			}
		}

		/// <summary>
		/// Overwrites m_state's arrays on each call and returns that same object, not a copy.
		/// </summary>
		public object GetState()
		{
			if (!m_initialized)
			{
				return null;
			}

			m_state.achievements = new Achievement[m_achievements.Count];
			m_achievements.Values.CopyTo(m_state.achievements, 0);

			m_state.leaderboards = new Leaderboard[m_leaderboards.Count];
			m_leaderboards.Values.CopyTo(m_state.leaderboards, 0);

			if (m_providerInitialized)
			{
				m_state.providerStates[m_providerName] = m_provider.GetState();
			}

			return m_state;
		}

		public void Authenticate(Action<string> onAuthenticated)
		{
			// Returns without calling onAuthenticated, so a caller waiting on it gets no answer
			// before Init.
			if (!m_providerInitialized)
			{
				return;
			}

			AuthenticateWithScreen(ShowUIScreen.None, onAuthenticated);
		}

		public void ShowAchievementsUI()
		{
			if (m_provider != null)
			{
				m_provider.ShowAchievementsUI();
			}
		}

		public void ShowLeaderboardUI()
		{
			if (m_provider != null)
			{
				m_provider.ShowLeaderboardUI();
			}
		}

		public IAchievement GetAchivement(string achievementID)
		{
			if (!m_initialized)
			{
				return null;
			}

			return GetAchivementInt(achievementID);
		}

		/// <summary>
		/// Example: with value 50, a progress of 10 adds 10 * 100 / 50 = 20 percent. currentValue
		/// grows even after the achievement is achieved or when value is 0, but the percentage then
		/// stays as it is.
		/// </summary>
		public void AddAchievementProgress(string id, float progress)
		{
			if (!m_initialized)
			{
				return;
			}

			if (progress <= 0f)
			{
				return;
			}

			Achievement a = GetAchivementInt(id);
			if (a == null)
			{
				return;
			}

			a.currentValue += progress;

			if (!a.achieved)
			{
				if (a.value > 0.0)
				{
					a.percentCompleted += progress * 100.0 / a.value;
					if (a.percentCompleted > 100.0)
					{
						// Capped so that repeated progress cannot push the percentage past 100.
						a.percentCompleted = 100.0;
					}
				}
			}

			Submit(a);
		}

		public void SetLeaderboardScore(string id, long score)
		{
			if (!m_initialized)
			{
				return;
			}

			// Zero and negative scores are ignored; SetValue would ignore them too.
			if (score <= 0)
			{
				return;
			}

			Leaderboard l = GetLeaderboard(id);
			if (l == null)
			{
				return;
			}

			l.SetValue(score);

			if (m_providerInitialized)
			{
				// A submission is queued even when SetValue kept a higher earlier value; the
				// queued call still sends this score.
				m_leaderboardSubmissions.Add(delegate ()
				{
					m_provider.SubmitLeaderboard(id, score, delegate (string error)
					{
						// The uploaded flag is set only if no newer score replaced this one
						// meanwhile. Example: 100 is queued, then 150 is set; the callback for 100
						// sees value 150 and leaves the entry pending.
						if (string.IsNullOrEmpty(error) && l.value == score)
						{
							l.SetUploaded();
						}
					});
				});
			}
		}

		public IAchievement[] GetAchivements()
		{
			if (!m_initialized)
			{
				return null;
			}

			return m_achievements.Values.Select(ach => (IAchievement)ach).ToArray();
		}

		public Leaderboard[] GetLeaderboards()
		{
			if (!m_initialized)
			{
				return null;
			}

			Leaderboard[] p = new Leaderboard[m_leaderboards.Count];
			m_leaderboards.Values.CopyTo(p, 0);
			return p;
		}

		public Leaderboard GetLeaderboard(string leaderboardID)
		{
			if (!m_initialized || string.IsNullOrEmpty(leaderboardID))
			{
				return null;
			}

			Leaderboard l = null;
			if (!m_leaderboards.TryGetValue(leaderboardID, out l))
			{
				return null;
			}

			return l;
		}

		public void Update()
		{
			if (!m_initialized)
			{
				return;
			}

			if (m_provider != null)
			{
				m_provider.Update();
			}

			// Submissions wait in their queue until RequestAchievementsAndLeaderboards has opened
			// the matching gate.
			if (m_hasAchievements && m_achievementSubmissions.Count > 0)
			{
				// The queue is copied and cleared before running, so an action that queues again
				// lands in the next Update instead of this loop.
				Action[] actions = m_achievementSubmissions.ToArray();
				m_achievementSubmissions.Clear();

				actions.ForEach(s => s());
			}

			if (m_hasLeaderboards && m_leaderboardSubmissions.Count > 0)
			{
				Action[] actions = m_leaderboardSubmissions.ToArray();
				m_leaderboardSubmissions.Clear();

				actions.ForEach(s => s());
			}
		}

		private void AuthenticateWithScreen(ShowUIScreen screen, Action<string> onAuthenticated = null)
		{
			if (!m_providerInitialized)
			{
				if (onAuthenticated != null)
				{
					onAuthenticated("not initialized");
				}

				return;
			}

			try
			{
				// Stored so that OnAuthenticated or the already-authenticated branch can open that
				// screen once login is done.
				m_showUIScreenOnAuthenticate = screen;

				if (!m_provider.authenticated)
				{
					m_provider.Authenticate(delegate (string error)
					{
						OnAuthenticated(error);

						if (onAuthenticated != null)
						{
							onAuthenticated(error);
						}
					});
				}
				else
				{
					LoadFriends();

					ShowAuthenticateScreen();
				}
			}
			catch (Exception e)
			{
				LOG.Exception("Social", e);
			}
		}

		private void OnAuthenticated(string error)
		{
			if (!string.IsNullOrEmpty(error))
			{
				LOG.Error("Failed to authenticate user. error=" + error);
				// On failure, friends and server data are not loaded, so both gates stay closed
				// and queued submissions keep waiting.
				return;
			}

			LOG.Log("onAuthenticated, checking achievements");

			ShowAuthenticateScreen();

			LoadFriends();
		}

		private void LoadFriends()
		{
			if (m_providerInitialized)
			{
				m_provider.LoadFriends(delegate (string ferror)
				{
					// Runs whatever ferror says, so a failed friends load does not block loading
					// achievements and leaderboards.
					RequestAchievementsAndLeaderboards();
				});
			}
		}

		private void RequestAchievementsAndLeaderboards()
		{
			if (!m_providerInitialized)
			{
				return;
			}

			m_provider.LoadAchievements(m_achievements.Keys.ToArray(),
				delegate (IAchievement[] achievements, string err)
				{
					if (!string.IsNullOrEmpty(err))
					{
						LOG.Error(err);
						// As with leaderboards, a failed load still frees the queued submissions.
						m_hasAchievements = true;
						return;
					}

					foreach (IAchievement a in achievements)
					{
						Achievement res = GetAchivementInt(a.id);
						if (res != null)
						{
							// Each of the two values keeps the larger of its local and server
							// value, so a stale server copy cannot lower local progress.
							if (res.percentCompleted < a.percentCompleted)
							{
								res.percentCompleted = a.percentCompleted;
							}

							if (res.currentValue < a.currentValue)
							{
								res.currentValue = a.currentValue;
							}

							if (!string.IsNullOrEmpty(a.title))
							{
								res.title = a.title;
							}

							if (!string.IsNullOrEmpty(a.description))
							{
								res.description = a.description;
							}
						}
					}

					m_hasAchievements = true;
				});

			foreach (KeyValuePair<string, Leaderboard> l in m_leaderboards)
			{
				Leaderboard lb = l.Value;
				m_provider.LoadLeaderboard(lb.id,
					delegate (ILeaderboard il, string error)
					{
						// The result counts only if it belongs to this leaderboard and to the
						// signed-in user. The gate opens after the first callback whether or not
						// the result was usable.
						if (il != null &&
							il.id == lb.id &&
							il.userID == m_provider.profile.id &&
							string.IsNullOrEmpty(error))
						{
							// Example: local 120 and server 100 leave uploaded false, so 120 is
							// queued again. A server value of 130 is taken over and counts as
							// uploaded.
							lb.SetServerValue(il.value);
							lb.platformSpecificID = il.platformSpecificID;

							if (!lb.uploaded)
							{
								SetLeaderboardScore(lb.id, lb.value);
							}
						}
						m_hasLeaderboards = true;
					});
			}
		}

		private void ShowAuthenticateScreen()
		{
			switch (m_showUIScreenOnAuthenticate)
			{
				case ShowUIScreen.Achievements:
					if (m_provider != null)
					{
						m_provider.ShowAchievementsUI();
					}
					break;
				case ShowUIScreen.Leaderboard:
					if (m_provider != null)
					{
						m_provider.ShowLeaderboardUI();
					}
					break;
			}

			// Reset so that the requested screen opens once per authentication.
			m_showUIScreenOnAuthenticate = ShowUIScreen.None;
		}

		/// <summary>
		/// An empty error marks a known leaderboard uploaded. An error is only logged, and the
		/// entry stays pending.
		/// </summary>
		private void SubmitLeaderboardCallback(string id, string error)
		{
			if (!string.IsNullOrEmpty(error))
			{
				LOG.Log("unable to submit leaderboard " + id + " error:" + error);
				return;
			}

			Leaderboard l;
			if (m_leaderboards.TryGetValue(id, out l))
			{
				l.SetUploaded();
			}
		}

		private void Submit(Achievement a)
		{
			if (m_providerInitialized)
			{
				// The closure holds the Achievement itself, so it sends the values current when
				// Update runs, not when it was queued. The provider's error is ignored.
				m_achievementSubmissions.Add(delegate ()
				{
					m_provider.SubmitAchievement(a.id, a.percentCompleted, a.currentValue, delegate (string error) { });
				});
			}
		}

		private Achievement GetAchivementInt(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}
			Achievement achvmnt = null;
			m_achievements.TryGetValue(id, out achvmnt);
			return achvmnt;
		}

		/// <summary>
		/// Only id, percentCompleted and currentValue are serialized. value, stat data, title and
		/// description come from the configuration or from the server.
		/// </summary>
		[DataContract]
		private class Achievement : IAchievement, IAchievementParams
		{
			[DataMember]
			public string id { get; set; }
			[DataMember]
			public double percentCompleted { get; set; }
			[DataMember]
			public double currentValue { get; set; }
			public double value { get; set; }

			public AchievementStatType statType { get; set; }

			public string statID { get; set; }

			public string title { get; set; }

			public string description { get; set; }

			public bool achieved
			{
				get
				{
					// Counts as achieved from 99.99 percent, so a sum of fractional steps that
					// ends just below 100 still counts.
					return percentCompleted >= 99.99;
				}
			}
		}

		/// <summary>
		/// Only id and value are serialized, and a restored entry is merged into a configured one
		/// by id in Init.
		/// </summary>
		[DataContract]
		public class Leaderboard : ILeaderboard, ILeaderboardParams
		{
			[DataMember]
			public string id { get; private set; }
			[DataMember]
			public long value { get; private set; }
			public string userID { get; private set; }
			public object platformSpecificID { get; set; }
			public string title { get { return leaderboard.title; } }
			public string description { get { return leaderboard.description; } }

			public ILeaderboardParams leaderboard { get; private set; }
			public bool uploaded { get; private set; }
			private bool m_cumulative = false;

			private Leaderboard() { }

			public Leaderboard(ILeaderboardParams l)
			{
				leaderboard = l;
				id = l.id;
				// A new entry has value 0, so there is nothing to send yet.
				uploaded = true;
			}

			internal void SetServerValue(long value)
			{
				// A server value below the local one leaves the local value in place and marks it
				// for upload. Equal or higher values are taken over as already uploaded.
				if (value < this.value)
				{
					uploaded = false;
					return;
				}

				this.value = value;
				uploaded = true;
			}

			internal void SetValue(long value)
			{
				if (value <= 0)
				{
					return;
				}

				// In cumulative mode each score is added to the total. Otherwise only a strictly
				// higher score replaces the stored one.
				if (m_cumulative)
				{
					this.value += value;
					uploaded = false;
				}
				else
				{
					if (value <= this.value)
					{
						return;
					}

					this.value = value;
					uploaded = false;
				}
			}

			internal void Reset(long value)
			{
				if (value < 0)
				{
					return;
				}

				this.value = value;
				// A reset to 0 needs no upload. Any positive value is marked as pending.
				uploaded = this.value == 0;
			}

			internal void SetUploaded()
			{
				uploaded = true;
			}
		}

		[DataContract]
		private class UserProfile : IUserProfile
		{
			[DataMember]
			public string id { get; set; }
			[DataMember]
			public string name { get; set; }

			[DataMember]
			private Dictionary<string, long> scores = new Dictionary<string, long>();
			/// <summary>
			/// Returns -1 both for an empty id and for an id with no stored score.
			/// </summary>
			public long GetScore(string leaderboardID)
			{
				if (string.IsNullOrEmpty(leaderboardID))
				{
					return -1;
				}

				long score = 0;
				if (!scores.TryGetValue(leaderboardID, out score))
				{
					return -1;
				}

				return score;
			}

			public Dictionary<string, long> GetScores()
			{
				// Returns a copy, so changes by the caller do not reach the profile.
				return new Dictionary<string, long>(scores);
			}

			public void SetScore(string id, long value)
			{
				if (string.IsNullOrEmpty(id))
				{
					return;
				}

				scores[id] = value;
			}
		}

		[DataContract]
		private class State
		{
			[DataMember] public Achievement[] achievements;
			[DataMember] public Leaderboard[] leaderboards;
			/// <summary>
			/// Provider state is kept under the provider's name, which is "steam" as set in Init.
			/// </summary>
			[DataMember] public Dictionary<string, object> providerStates = new Dictionary<string, object>();
		}

		private Dictionary<string, Achievement> m_achievements = new Dictionary<string, Achievement>();
		private Dictionary<string, Leaderboard> m_leaderboards = new Dictionary<string, Leaderboard>();

		/// <summary>
		/// Queued calls to the provider, drained by Update once the matching gate below is open.
		/// </summary>
		private List<Action> m_achievementSubmissions = new List<Action>();
		private List<Action> m_leaderboardSubmissions = new List<Action>();

		private enum ShowUIScreen
		{
			None,
			Achievements,
			Leaderboard,
		}
		private ShowUIScreen m_showUIScreenOnAuthenticate = ShowUIScreen.None;

		private ISocialProvider m_provider;
		private string m_providerName;
		private State m_state;

		private List<UserProfile> m_savedFriends = new List<UserProfile>();

		/// <summary>
		/// Set by the load callbacks in RequestAchievementsAndLeaderboards and never cleared again.
		/// </summary>
		private bool m_hasAchievements;
		private bool m_hasLeaderboards;

		/// <summary>
		/// m_initialized gates the local records, while m_providerInitialized gates every call into
		/// the provider.
		/// </summary>
		private bool m_initialized;
		private bool m_providerInitialized;
	}
}
