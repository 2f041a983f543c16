using System;
using System.Globalization;
using UnityEngine;

namespace TabTale
{
    public interface IRateUsService
    {
        // Counts one moment the player enjoyed; true when enough have been counted to ask for a rating.
        bool SmallSatisfactionPointReached();
        // True while the player has neither rated nor declined and no "later" wait is running.
        bool ShouldShowRateUs();
        // The player agreed: opens the game's store page and never asks again.
        void Rate();
        // Ask again after a wait, once enough new points are counted.
        void Later();
        // Never ask again.
        void Never();
    }

    // The rate-us rules, kept in PlayerPrefs so they survive restarts.
    public class RateUsService : IRateUsService
    {
        private const string kPointsKey = "RateUsPoints";
        private const string kAnswerKey = "RateUsAnswer";            // 0 not answered, 1 rated, 2 never
        private const string kLaterUntilKey = "RateUsLaterUntil";    // DateTime.ToBinary as a decimal string
        private const int kPointsPerPrompt = 5;
        private const int kAnswerNone = 0, kAnswerRated = 1, kAnswerNever = 2;
        private static readonly TimeSpan kLaterWait = TimeSpan.FromDays(1);

        public bool SmallSatisfactionPointReached()
        {
            if (PlayerPrefs.GetInt(kAnswerKey) != kAnswerNone)
            {
                return false;
            }
            int points = PlayerPrefs.GetInt(kPointsKey) + 1;
            bool reached = points >= kPointsPerPrompt && ShouldShowRateUs();
            PlayerPrefs.SetInt(kPointsKey, reached ? 0 : points);
            PlayerPrefs.Save();
            return reached;
        }

        public bool ShouldShowRateUs()
        {
            return PlayerPrefs.GetInt(kAnswerKey) == kAnswerNone && DateTime.UtcNow >= LaterUntil();
        }

        public void Rate()
        {
            PlayerPrefs.SetInt(kAnswerKey, kAnswerRated);
            PlayerPrefs.Save();
            Application.OpenURL(StorePageUrl());
        }

        public void Later()
        {
            PlayerPrefs.SetInt(kPointsKey, 0);
            PlayerPrefs.SetString(kLaterUntilKey, (DateTime.UtcNow + kLaterWait).ToBinary().ToString(CultureInfo.InvariantCulture));
            PlayerPrefs.Save();
        }

        public void Never()
        {
            PlayerPrefs.SetInt(kAnswerKey, kAnswerNever);
            PlayerPrefs.Save();
        }

        private static DateTime LaterUntil()
        {
            long binary;
            string stored = PlayerPrefs.GetString(kLaterUntilKey);
            return long.TryParse(stored, NumberStyles.Integer, CultureInfo.InvariantCulture, out binary) ? DateTime.FromBinary(binary) : DateTime.MinValue;
        }

        private static string StorePageUrl()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return "itms-apps://itunes.apple.com/app/" + Application.identifier + "?action=write-review";
            }
            return "market://details?id=" + Application.identifier;
        }
    }
}
