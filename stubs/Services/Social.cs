// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): a local signed-in user; scores and achievement progress kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		string id { get; }
		bool authenticated { get; }
		void Authenticate(Action<bool> callback) => callback(authenticated);
	}

	public interface IScore
	{
		long value { get; }
		string formattedValue { get; }
	}

	public interface ILeaderboard
	{
		string id { get; set; }
		IScore localUserScore { get; }
		void LoadScores(Action<bool> callback);
	}

	public interface IAchievement
	{
		string id { get; }
		double percentCompleted { get; }
		bool completed { get; }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		private static readonly Dictionary<string, long> _Scores = new Dictionary<string, long>();
		private static readonly Dictionary<string, double> _Progress = new Dictionary<string, double>();

		public static ILocalUser localUser { get; } = new LocalUser();

		internal static void Reset()
		{
			_Scores.Clear();
			_Progress.Clear();
		}

		public static ILeaderboard CreateLeaderboard()
		{
			return new Leaderboard();
		}

		// Like the platforms, a leaderboard keeps the user's best score.
		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Debug.Log("[Social] ReportScore " + score + " to [" + board + "]");
			long best;
			if (!_Scores.TryGetValue(board ?? "", out best) || score > best)
			{
				_Scores[board ?? ""] = score;
			}
			// Reporting never fails here: the callback always gets true, and nothing is sent over
			// a network.
			callback?.Invoke(true);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Debug.Log("[Social] ReportProgress [" + achievementID + "] " + progress);
			double current;
			if (!_Progress.TryGetValue(achievementID ?? "", out current) || progress > current)
			{
				_Progress[achievementID ?? ""] = progress;
			}
			callback?.Invoke(true);
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			callback(_Progress.Select(pair => (IAchievement)new Achievement(pair.Key, pair.Value)).ToArray());
		}

		private class LocalUser : ILocalUser
		{
			public string id { get { return "local-player"; } }
			/// <summary>
			/// The user is always signed in, so Authenticate reports success at once without
			/// prompting.
			/// </summary>
			public bool authenticated { get { return true; } }
		}

		private class Score : IScore
		{
			public Score(long value)
			{
				this.value = value;
			}

			public long value { get; }
			public string formattedValue { get { return value.ToString(); } }
		}

		private class Leaderboard : ILeaderboard
		{
			public string id { get; set; }
			public IScore localUserScore { get; private set; }

			public void LoadScores(Action<bool> callback)
			{
				long best;
				_Scores.TryGetValue(id ?? "", out best);
				localUserScore = new Score(best);
				callback(true);
			}
		}

		private class Achievement : IAchievement
		{
			public Achievement(string id, double percentCompleted)
			{
				this.id = id;
				this.percentCompleted = percentCompleted;
			}

			public string id { get; }
			public double percentCompleted { get; }
			public bool completed { get { return percentCompleted >= 100.0; } }
		}
	}
}
