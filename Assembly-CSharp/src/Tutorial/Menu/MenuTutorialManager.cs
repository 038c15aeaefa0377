/*
 * Links and starts the menu tutorial phases. Initialize builds two handler chains: user name, then
 * after-purchase name, then the phase two ability library; and after-match score, then the heroes
 * screen. BeginPhase2 and BeginPhase3 return if the phase is recorded as complete. Otherwise they
 * disable ads, set the static CurrentPhase, and show the handler restored from saved progress, or
 * else the chain's first handler. The Test variants skip the completion check and the ad switch.
 */
using System;
using Ninject;
using Ninject.Activation;
using Ninject.Parameters;
using UnityEngine;

namespace Tutorial.Menu
{
    public class MenuTutorialManager : IInitializable, IDisposable
    {
        [Inject] 
        public IKernel Kernel { get; set; }

        #region handlers

        [Inject]
        public UserNameHandler UserNameHandler { get; set; }

        [Inject]
        public AfterPuchaseNameHandler AfterPuchaseNameHandler { get; set; }

        [Inject]
        public HeroesScreenTutorialHandler HeroesScreenTutorialHandler { get; set; }

        [Inject]
        public AbilityEquipHandler AbilityEquipHandler { get; set; }

        [Inject] 
        public AbilityLibraryTutorialHandlerPhase2 AbilityLibraryTutorialHandlerPhase2 { get; set; }

        [Inject]
        public AfterMatchScoreHandler AfterMatchScoreHandler { get; set; }

        [Inject] 
        public TutorialDataHandler TutorialDataHandler { get; set; }

        #endregion

        public void Initialize()
        {
            // Each handler advances by showing its Successor, so these links fix the order within
            // a phase.
            UserNameHandler.Successor = AfterPuchaseNameHandler;
            AfterPuchaseNameHandler.Successor = AbilityLibraryTutorialHandlerPhase2;
            AfterMatchScoreHandler.Successor = HeroesScreenTutorialHandler;
        }
        
        public void RestoreTutorialIfNotComplited()
        {
            // Both checks run, so if phases two and three are both incomplete past step one, each
            // Begin method runs in turn and each shows a handler.
            if (TutorialDataHandler.IsPhase2Completed == PhaseResult.NotCompleted &&
                TutorialDataHandler.Phase2Step > 1)
            {
                BeginPhase2();
            }

            if (TutorialDataHandler.IsPhase3Completed == PhaseResult.NotCompleted &&
                TutorialDataHandler.Phase3Step > 1)
            {
                BeginPhase3();
            }
        }

        #region phase1
        
        /// <summary>
        /// Static, so it is shared by all instances; each Begin method sets it, and nothing here
        /// resets it.
        /// </summary>
        public static TutorialPhase CurrentPhase = TutorialPhase.None;
        
        #endregion

        #region phase2

        public void BeginPhase2Test()
        {
            CurrentPhase = TutorialPhase.Phase2;
            
            // A null result means there is no saved handler, and the phase starts from
            // UserNameHandler.
            var lastTutorialHandler = TutorialDataHandler.LoadPhase2LastSaveTutorialHandler(Kernel);

            if (lastTutorialHandler != null)
            {
                Debug.LogError("BeginPhase2, tutorial handler = " + lastTutorialHandler.GetType());
                lastTutorialHandler.Show();
            }
            else
            {
                UserNameHandler.Show();
            }
        }

        public void BeginPhase2()
        {
            if (TutorialDataHandler.IsPhase2Completed == PhaseResult.Completed)
            {
                return;
            }
            
            // Ads are turned off before any handler shows; nothing here turns them back on.
            QuaneRel.FuseboxxAds.AdManager.Enabled = false;
            
            CurrentPhase = TutorialPhase.Phase2;
            
           var lastTutorialHandler = TutorialDataHandler.LoadPhase2LastSaveTutorialHandler(Kernel);

            if (lastTutorialHandler != null)
            {
                Debug.LogError("BeginPhase2, tutorial handler = " + lastTutorialHandler.GetType());
                lastTutorialHandler.Show();
            }
            else
            {
                UserNameHandler.Show(); 
        
            }
        }

        #endregion
        
        #region phase3

        public void BeginPhase3()
        {
            if (TutorialDataHandler.IsPhase3Completed == PhaseResult.Completed)
            {
                return;
            }
            
            QuaneRel.FuseboxxAds.AdManager.Enabled = false;

            CurrentPhase = TutorialPhase.Phase3;

           var lastTutorialHandler = TutorialDataHandler.LoadPhase3LastSaveTutorialHandler(Kernel);

            if (lastTutorialHandler != null)
            {
                Debug.LogError("BeginPhase3, tutorial handler = " + lastTutorialHandler.GetType());
                lastTutorialHandler.Show();
            }
            else
            {
                AfterMatchScoreHandler.Show(); 
        
            }
        }

        /// <summary>
        /// Starts at AfterMatchScoreHandler regardless of saved progress, completion state or ads.
        /// </summary>
        public void BeginPhase3Test()
        {
            
            CurrentPhase = TutorialPhase.Phase3;
            AfterMatchScoreHandler.Show();
        }

        #endregion

        /// <summary>
        /// Logs and changes no tutorial state.
        /// </summary>
        public void End()
        {
            SimpleLogger.Logger.Log();
        }

        public void Dispose()
        {
         
        }

        /// <summary>
        /// Phase1 is declared first, so it is the enum's default value (0); CurrentPhase starts as
        /// None only because it is initialized explicitly.
        /// </summary>
        public enum TutorialPhase
        {
            Phase1,
            Phase2,
            Phase3,
            None,
            Finished
        }
    }
}
