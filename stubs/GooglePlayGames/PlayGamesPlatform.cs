// Stand-in for Google Play Games: a local platform that signs in the local player and keeps and prints what is reported.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames {
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public Dictionary<string, long> bestScores = new Dictionary<string, long>();
        public HashSet<string> achievements = new HashSet<string>();

        public bool authenticated { get; private set; }
        public ILocalUser localUser { get { return this; } }

        public static PlayGamesPlatform Activate() {
            Social.Active = Instance;
            return Instance;
        }

        /// <summary>
        /// Sign-in always succeeds and calls back before returning, unlike the real platform, which
        /// can fail and answers later.
        /// </summary>
        public void Authenticate(Action<bool> callback) {
            authenticated = true;
            Console.WriteLine("play games: signed in");
            callback(true);
        }

        public void ReportScore(long score, string board, Action<bool> callback) {
            if (!bestScores.TryGetValue(board, out long best) || score > best)
                bestScores[board] = score;
            Console.WriteLine("play games: score " + score + " reported to " + board);
            callback?.Invoke(true);
        }

        public void ReportProgress(string achievementId, double progress, Action<bool> callback) {
            if (progress >= 100.0)
                achievements.Add(achievementId);
            Console.WriteLine("play games: achievement " + achievementId + " at " + progress + "%");
            callback?.Invoke(true);
        }

        public void ShowLeaderboardUI() {
            Console.WriteLine("play games: leaderboard" + (bestScores.Count == 0 ? " empty" : ""));
            foreach (var board in bestScores)
                Console.WriteLine("play games: " + board.Key + " best " + board.Value);
        }
    }
}

// Here only so that its using compiles.
namespace GooglePlayGames.BasicApi.SavedGame {
    public interface ISavedGameClient { }
}
