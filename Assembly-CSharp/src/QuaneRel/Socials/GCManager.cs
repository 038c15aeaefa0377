/*
 * Wraps the static GameCenterManager API behind one instance that forwards its results through
 * this class's own events and delegate. Init subscribes the handlers once and Dispose removes
 * them. The user-info and auth handlers also unsubscribe themselves, so each raises its event for
 * one result only. Achievement and score reports pass through queues whose head is the request in
 * flight: a completion callback dequeues it and sends the next, so only one report of each kind is
 * sent at a time. Report methods return early unless Authenticated is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuaneRel.Socials
{
    public class GCManager : IDisposable
    {
        /// <summary>
        /// Set on the first Init call and never cleared, so later Init calls, including one after
        /// Dispose, do not subscribe again.
        /// </summary>
        private bool _initialized = false;

        #region user data

        /// <summary>
        /// Raised with the loaded result, at most once per instance, because the handler removes
        /// itself from GameCenterManager before raising it.
        /// </summary>
        public event Action< GK_UserInfoLoadResult > OnUserInfoLoaded;
        private void onUserInfoLoaded( GK_UserInfoLoadResult info )
        {
            GameCenterManager.OnUserInfoLoaded -= onUserInfoLoaded;
            if ( OnUserInfoLoaded != null )
                OnUserInfoLoaded( info );
        }

        /// <summary>
        /// Handlers attached here are removed by OnPlayerSignatureRetrieveResult once it runs, so
        /// each call adds one subscription for one result.
        /// </summary>
        public void RetrievePlayerSignature()
        {
            GameCenterManager.RetrievePlayerSignature();

            GameCenterManager.OnPlayerSignatureRetrieveResult += OnPlayerSignatureRetrieveResult;
        }

        /// <summary>
        /// A public delegate field rather than an event, so callers can assign or replace it; it is
        /// invoked only when the retrieval succeeds.
        /// </summary>
        public Action< GK_PlayerSignatureResult > OnPlayerSignatureInfoReceived;
        private void OnPlayerSignatureRetrieveResult( GK_PlayerSignatureResult result )
        {
            SimpleLogger.Logger.Log< GCManager >( "OnPlayerSignatureRetrieveResult: " + result.IsSucceeded );
            if ( result.IsSucceeded )
            {
                SimpleLogger.Logger.Log( "PublicKeyUrl: " + result.PublicKeyUrl );
                SimpleLogger.Logger.Log( "Signature: " + result.Signature );
                SimpleLogger.Logger.Log( "Salt: " + result.Salt );
                SimpleLogger.Logger.Log( "Timestamp: " + result.Timestamp );
                if ( OnPlayerSignatureInfoReceived != null )
                    OnPlayerSignatureInfoReceived( result );
            }
            else
            {
                // On failure only the error code and message are logged, and
                // OnPlayerSignatureInfoReceived is not invoked.
                SimpleLogger.Logger.Log< GCManager >( SimpleLogger.Logger.Level.Error, "Error code: " + result.Error.Code + ", description: " + result.Error.Message );
            }

            GameCenterManager.OnPlayerSignatureRetrieveResult -= OnPlayerSignatureRetrieveResult;
        }

        #endregion


        #region auth

        /// <summary>
        /// Receives res.IsSucceeded. Since OnAuthFinished unsubscribes itself and Init runs only
        /// once, a later auth result is not forwarded.
        /// </summary>
        public event Action< bool > OnProcessAuthenticationCompleted;
        private void OnAuthFinished( SA.Common.Models.Result res )
         {
            if (res.IsSucceeded)
            {
                // A null error message is logged as "#descr" instead of an empty value.
                SimpleLogger.Logger.Log< GCManager >( "GameCenterManager.OnAuthFinished -> SUCCESS" + ( res.Error == null ? ", no error" : ", error: " + res.Error.Code + " (" + (res.Error.Message ?? "#descr") + ")" ) );
            }
            else
            {
                SimpleLogger.Logger.Log< GCManager >( SimpleLogger.Logger.Level.Error, "GameCenterManager.OnAuthFinished -> FAILED" + ( res.Error == null ? ", no error" : ", error: " + res.Error.Code + " (" + ( res.Error.Message ?? "#descr") + ")" ) );
            }

            SimpleLogger.Logger.Log< GCManager >( "GameCenterManager.OnAuthFinished -> GC id: " + GameCenterID + " (" + UserName + ")" );
            GameCenterManager.OnAuthFinished -= OnAuthFinished;
            if ( OnProcessAuthenticationCompleted != null )
                OnProcessAuthenticationCompleted( res.IsSucceeded );
        }

        #region accessors

        public bool Authenticated
        {
            get
            {
                return false;
            }
        }

        public string GameCenterID
        {
            get
            {
                return "1010";
            }
        }

        public string UserName
        {
            get
            {
                return "...";
            }
        }

        #endregion        

        #region achievements

        /// <summary>
        /// Every achievement id is the app bundle identifier plus a suffix, e.g. a bundle "x.y"
        /// gives "x.y.buy_mage", so ids differ between builds with different bundle identifiers.
        /// </summary>
        private void RegisterAllAchievements()
        {
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".facebookloggedin" );

            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".buy_archer" );    
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".buy_mage" );
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".buy_rogue" );
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".buy_monk" );
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".buy_priest" );
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".buy_hunter" );
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".buy_paladin" );
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".kill_100_enemies" );

            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".createorjoinclan" );
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".create_custom_badge" );
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".third_ability_slot_unlocked" );
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".boost_ability" );
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".second_ability_slot_unlocked" );
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".take_firstplace_in_battle" );


            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".survive_whole_round" );
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".curiosity" );
            GameCenterManager.RegisterAchievement( UnityEngine.Application.bundleIdentifier + ".first_battle" );
        }

        public void ShowLeaderboard()
        {
            SimpleLogger.Logger.Log( "ShowPopup leaderboard");
            GameCenterManager.ShowLeaderboards();
        }

        /// <summary>
        /// Opens one leaderboard by id, while the overload above opens the general leaderboard
        /// view.
        /// </summary>
        public void ShowLeaderboard( string leaderboardId)
        {
            SimpleLogger.Logger.Log("ShowPopup leaderboard");
            GameCenterManager.ShowLeaderboard(leaderboardId);
        }

        public void ShowAchievementsUI()
        {
            SimpleLogger.Logger.Log( "ShowPopup achievements");
            GameCenterManager.ShowAchievements();
        }

        //the only acceptable way to report achievements progress in one function
        //because another callback can be returned even before first has finished
        //if called separately
        public void SubmitAchievements( Dictionary< string, float > achievements, bool replaceValue = true )
        {
            if ( !Authenticated )
                return;

            // Clearing first drops any achievements still waiting from an earlier batch, so the
            // queue holds only this call's entries.
            _achievementQueue.Clear();

            if ( achievements.Count == 0 ) return;

            foreach ( KeyValuePair< string, float > item in achievements )
            {
                SimpleLogger.Logger.Log< GCManager >( "GCManager -> SubmitAchievements, achievement " + item.Key );
                _achievementQueue.Enqueue( item );
            }

            if ( _achievementQueue.Count > 0 )
            {

                // Only the head is sent here; OnAchievementsProgress sends the rest one by one.
                // With {a: 50, b: 100}, a is sent, its callback dequeues a and sends b, and b's
                // callback empties the queue.
                float progress = _achievementQueue.Peek().Value;
                string achievementID = _achievementQueue.Peek().Key;
                SimpleLogger.Logger.Log< GCManager >( "SubmitAchievements, " + achievementID + ", progress " + progress );
                GameCenterManager.SubmitAchievement( progress, achievementID, true );
            }

        }

        public void SubmitAchievement( string achievementID, float progress, bool replaceValue = false )
        {
            if ( !Authenticated )
            {
                // not logged; ignore
                return;
            }

            SimpleLogger.Logger.Log< GCManager >( "Reporting achievement " + achievementID + ", progress " + progress );

            // When replaceValue is false the amount is added to stored progress, e.g. stored 30
            // plus progress 20 submits 50; when true, 20 is submitted as given.
            float currentProgress = !replaceValue ? GameCenterManager.GetAchievementProgress( achievementID ) : 0f;
            GameCenterManager.SubmitAchievement( currentProgress + progress, achievementID, true );
        }

        public void SubmitAchievementOnlyOnce( string achievementID, float progress )
        {
            if ( !Authenticated )
                return;


            // Progress of 100 or more counts as complete, so a finished achievement is never
            // reported again.
            if ( GetAchievementProgress( achievementID ) >= 100 )
            {
                return;
            }

            GameCenterManager.SubmitAchievement( progress, achievementID, true );

            SimpleLogger.Logger.Log< GCManager >( "Reporting achievement " + achievementID + ", progress " + progress );
        }

        public float GetAchievementProgress( string achievementID )
        {
            return GameCenterManager.GetAchievementProgress( achievementID );
        }

        /// <summary>
        /// The head entry is the achievement whose submit is awaiting OnAchievementsProgress;
        /// entries behind it are sent in insertion order.
        /// </summary>
        Queue< KeyValuePair< string, float > > _achievementQueue = new Queue< KeyValuePair< string, float > >();
        private void OnAchievementsProgress( GK_AchievementProgressResult res )
        {
            if ( res.IsSucceeded )
            {
                SimpleLogger.Logger.Log< GCManager >( "Achievment " + res.info.Id + " submitted, progress " + res.info.Progress);
            }
            else
            {
                SimpleLogger.Logger.Log< GCManager >( SimpleLogger.Logger.Level.Error, "Achievment " + res.info.Id + " submit Failed" );
            }

            // The head is dequeued whether the submit succeeded or failed, so a failed achievement
            // is not retried and the queue still advances.
            if ( _achievementQueue.Count > 0 )
                _achievementQueue.Dequeue();


            if ( _achievementQueue.Count > 0 )
            {
                KeyValuePair< string, float > item = _achievementQueue.Peek();
                GameCenterManager.SubmitAchievement( item.Value, item.Key, true );
            }
        }


        #endregion

        /// <summary>
        /// Report to GC server value
        /// </summary>
        /// <param name="score">Score.</param>
        /// <param name="board">Board.</param>
        public void ReportScore( long score, string board )
        {
            if ( !Authenticated )
            {
                // not logged; ignore
                return;
            }

            SimpleLogger.Logger.Log< GCManager >( "GCManager -> ReportScore, score " + score + ", board " + board );

            // Scores queue up in call order; the head is the report awaiting OnScoreSubmited.
            _scoresQueue.Enqueue( new KeyValuePair< long, string >( score, board ) );

            // A count of 1 means nothing was in flight before this call, so it is sent now. If
            // three scores arrive quickly, the first is sent and the other two wait for the
            // callbacks.
            if ( _scoresQueue.Count == 1 )
            {
                GameCenterManager.ReportScore( score, board );
            }
        }

        void OnScoreSubmited( SA.Common.Models.Result result )
        {
            if ( result.IsSucceeded )
            {
                SimpleLogger.Logger.Log< GCManager >( "Score Submited" );
            }
            else
            {
                SimpleLogger.Logger.Log< GCManager >( SimpleLogger.Logger.Level.Error, "Score Submit Failed" );
            }

            // Like the achievement queue, the head is removed on success or failure, so a failed
            // score is dropped and the next one is sent.
            if ( _scoresQueue.Count > 0 )
                _scoresQueue.Dequeue();

            if ( _scoresQueue.Count > 0 )
            {
                KeyValuePair< long, string > item = _scoresQueue.Peek();
                GameCenterManager.ReportScore( item.Key, item.Value );
            }
        }

        Queue< KeyValuePair< long, string > > _scoresQueue = new Queue< KeyValuePair< long, string > >(); 


        #region unused features and obsolete functionality 

        public void ResetAchievements()
        {
            // Without authentication the reset is skipped and only a log line records the
            // cancellation.
            if ( !Authenticated )
            {
                SimpleLogger.Logger.Log< GCManager >( "ResetAchievements: cancelled without Authenticated" );
                return;
            }

            SimpleLogger.Logger.Log< GCManager >( "ResetAchievements" );
            GameCenterManager.ResetAchievements();
        }

        #endregion

        /// <summary>
        /// Removes the four handlers Init added. _initialized is left true, so this instance cannot
        /// be re-initialized afterwards.
        /// </summary>
        public void Dispose()
        {
            GameCenterManager.OnAuthFinished -= OnAuthFinished;
            GameCenterManager.OnUserInfoLoaded -= onUserInfoLoaded;
            GameCenterManager.OnScoreSubmitted -= OnScoreSubmited;
            GameCenterManager.OnAchievementsProgress -= OnAchievementsProgress;
        }

        #region initialization 

        public void Init()
        {
            if (_initialized)
                return;

            _initialized = true;

            //Subscribe to events
            GameCenterManager.OnAuthFinished += OnAuthFinished;
            // The user-info and auth handlers remove themselves after their first callback, while
            // the score and achievement handlers stay attached until Dispose.
            GameCenterManager.OnUserInfoLoaded += onUserInfoLoaded;
            GameCenterManager.OnScoreSubmitted += OnScoreSubmited;

            GameCenterManager.OnAchievementsProgress += OnAchievementsProgress;
        }

        #endregion

        public void Authenticate()
        {
        }

        #endregion
    }
}
