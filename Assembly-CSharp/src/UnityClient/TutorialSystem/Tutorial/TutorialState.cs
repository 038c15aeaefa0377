/*
 * Snapshot of one tutorial's progress as written to the local state file. Instances are built as a
 * default, as a field-by-field copy, or from static data at step 0.
 */
using QuaneRel.Db.Model.Entities.Static;
using UnityEngine;

namespace UnityClient.TutorialSystem.Tutorial
{
    public class TutorialState
    {
        public TutorialType ID;
        public string Name;
        public bool IsPassed;
        public int Step;
        public int TotalStep;

        public TutorialState ()
        {
            ID              = TutorialType.Ftue;
            Name            = "Tutorial";
            IsPassed        = false;
            Step            = 0;
            TotalStep       = 0;
        }

        /// <summary>
        /// Copies every field. A null argument throws NullReferenceException.
        /// </summary>
        public TutorialState(TutorialState state)
        {
            ID = state.ID;
            Name = state.Name;
            Step = state.Step;
            IsPassed = state.IsPassed;
            TotalStep = state.TotalStep;
        }

        /// <summary>
        /// For example, static data with StepAmount 5 gives Step 0 of TotalStep 5, not passed.
        /// </summary>
        public TutorialState(TutorialStaticData data)
        {
            ID = data.ID;
            Name = data.Name;
            IsPassed = false;
            TotalStep = data.StepAmount;
            Step = 0;
        }

        /// <summary>
        /// The two Create overloads wrap the matching constructors.
        /// </summary>
        public static TutorialState Create(TutorialStaticData data)
        {
            return new TutorialState(data);
        }

        public static TutorialState Create(TutorialState state)
        {
            return new TutorialState(state);
        }
    }
}
