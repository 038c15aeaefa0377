/*
 * Trigger definition for one tutorial, read from JSON, with the type it starts and the conditions
 * that must all be triggered.
 */
using System.Collections.Generic;
using QuaneRel.Db.Model.Entities.Static;
using UnityEngine;

namespace UnityClient.TutorialSystem.Tutorial
{
    public class TutorialTriggerStaticData
    {
        public TutorialType ID;
        public string Name;
        /// <summary>
        /// When true, TutorialTriggerChecker drops this entry right after it first fires.
        /// </summary>
        public bool IsNeedToRemoveAfterTriggering;
        public List<BaseTriggerCondition> TriggerConditions;

        public override string ToString()
        {
            string result = string.Format("[TutorialTriggerStaticData] Name: {0}, Id: {1}", Name, ID);
            return result;
        }
    }
}
