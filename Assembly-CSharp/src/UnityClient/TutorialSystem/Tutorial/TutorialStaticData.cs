/*
 * Step definitions for one tutorial, deserialized from a JSON Resources asset by
 * TutorialStorageManager.
 */
using System.Collections.Generic;
using QuaneRel.Db.Model.Entities.Static;
using UnityEngine;

namespace UnityClient.TutorialSystem.Tutorial
{
    public class TutorialStaticData
    {
        public TutorialType ID;
        public string Name;
        public int StepAmount;
        /// <summary>
        /// The constructor leaves this null, so only deserialization fills it. CheckForLastStep
        /// reads index StepAmount - 1.
        /// </summary>
        public List<SingleStepStaticData> TutorialSteps;

        public TutorialStaticData()
        {
            ID = TutorialType.Ftue;
            Name = typeof(TutorialStaticData).Name;
            StepAmount = 0;
        }

        public override string ToString()
        {
            string result = string.Format("[TutorialStaticData] Tutorial Name: {0}", Name);
            return result;
        }
    }
}
