/*
 * Holds trigger data keyed by tutorial type and wires every condition to one shared handler. When
 * a condition fires, the handler finds the trigger data that owns it and re-checks all its
 * conditions. OnTutorialTriggered is raised only if each condition reports triggered. Trigger data
 * flagged for removal is then unsubscribed and dropped. Conditions receive the kernel before they
 * subscribe.
 */
using System.Collections.Generic;
using QuaneRel.Db.Model.Entities.Static;
using Ninject;
using UnityEngine;
using System;
using System.Linq;

namespace UnityClient.TutorialSystem.Tutorial
{
    public class TutorialTriggerChecker
    {
        /// <summary>
        /// Keyed by tutorial type, so each type holds at most one trigger data at a time.
        /// </summary>
        private readonly Dictionary<TutorialType, TutorialTriggerStaticData> _tutorialsTriggerDatas = new Dictionary<TutorialType, TutorialTriggerStaticData>();
        private readonly INetworkManager _networkManager;
        private readonly IKernel _kernel;

        public TutorialTriggerChecker(INetworkManager networkManager, IKernel kernel)
        {
            _networkManager = networkManager;
            _kernel = kernel;
        }

        public event Action<TutorialType> OnTutorialTriggered;

        public void AddTutorialTriggerData (TutorialTriggerStaticData staticData)
        {
            // Dictionary.Add throws ArgumentException if the type is already present, so a type
            // must be removed before it is added again.
            _tutorialsTriggerDatas.Add(staticData.ID, staticData);
            SubscribeTriggerConditions(staticData);
        }

        /// <summary>
        /// Each entry's conditions are unsubscribed before the dictionary is cleared, so no handler
        /// stays attached to a dropped entry.
        /// </summary>
        public void RemoveAllConditionChecker()
        {
            foreach(var value in _tutorialsTriggerDatas)
            {
                TutorialTriggerStaticData data = value.Value;
                UnsubscribeTriggerConditions(data);
            }
            _tutorialsTriggerDatas.Clear();
        }

        /// <summary>
        /// A type without an entry is ignored, so calling this twice is harmless.
        /// </summary>
        public void RemoveConditionChecker(TutorialType tutorialType)
        {
            Debug.LogFormat("[TutorialTriggerChecker] RemoveConditionChecker - OK, tutorialType: {0}", tutorialType);
            TutorialTriggerStaticData conditionsToRemove;
            if(_tutorialsTriggerDatas.TryGetValue(tutorialType, out conditionsToRemove))
            {
                UnsubscribeTriggerConditions(conditionsToRemove);
                _tutorialsTriggerDatas.Remove(tutorialType);
            }
        }

        /// <summary>
        /// Configure runs before Subscribe so each condition has the kernel when it starts
        /// listening. The init check happens only after every condition is subscribed. A condition
        /// firing during that check goes through OnConditionTriggered, which needs the entry
        /// already in the dictionary; AddTutorialTriggerData adds it first.
        /// </summary>
        private void SubscribeTriggerConditions(TutorialTriggerStaticData triggerData)
        {
            bool isNeedToCheckForTrigger = false;
            Debug.LogFormat("[TutorialTriggerChecker] SubscribeTriggerConditions - OK, triggerData: {0}", triggerData.Name);
            for (int i = 0; i < triggerData.TriggerConditions.Count; i++)
            {
                BaseTriggerCondition triggerCondition = triggerData.TriggerConditions[i];
                triggerCondition.Configure(_kernel);
                triggerCondition.OnConditionTriggered += OnConditionTriggered;
                triggerCondition.Subscribe();
                isNeedToCheckForTrigger = triggerCondition.NeedToCheckOnInit;
            }

            if (isNeedToCheckForTrigger)
            {
                for (int i = 0; i < triggerData.TriggerConditions.Count; i++)
                {
                    BaseTriggerCondition triggerCondition = triggerData.TriggerConditions[i];
                    triggerCondition.Check();
                }
            }
        }

        private void UnsubscribeTriggerConditions(TutorialTriggerStaticData triggerData)
        {
            Debug.LogFormat("[TutorialTriggerChecker] SubscribeTriggerConditions - OK, triggerData: {0}", triggerData.Name);
            for (int i = 0; i < triggerData.TriggerConditions.Count; i++)
            {
                BaseTriggerCondition triggerCondition = triggerData.TriggerConditions[i];
                triggerCondition.OnConditionTriggered -= OnConditionTriggered;
                triggerCondition.Unsubscribe();
            }
        }

        /// <summary>
        /// The trigger data is looked up by condition equality. If none matches, or any sibling
        /// condition is not triggered, nothing is raised.
        /// </summary>
        private void OnConditionTriggered (BaseTriggerCondition baseTriggerCondition)
        {
            TutorialTriggerStaticData data = GetTutorialTriggerStaticDataByBaseTriggerCondition(baseTriggerCondition);
            Debug.LogFormat("[TutorialTriggerChecker] OnConditionTriggered - OK, triggerName: {0}, tutorial name: {1}", baseTriggerCondition.Name, data != null ? data.Name : "null");
            if (data != null && OtherConditionAreCompleted(data))
            {
                TriggeredTutorial(data);
                if (data.IsNeedToRemoveAfterTriggering)
                {
                    RemoveConditionChecker(data.ID);
                }
            }
        }

        /// <summary>
        /// Re-checks each condition with Check(false) and stops at the first one not triggered. An
        /// empty condition list returns true.
        /// </summary>
        private bool OtherConditionAreCompleted (TutorialTriggerStaticData triggerData)
        {
            bool result = true;
            for (int i = 0; i < triggerData.TriggerConditions.Count; i++)
            {
                BaseTriggerCondition condition = triggerData.TriggerConditions[i];
                condition.Check(false);
                if (condition.IsConditionTriggered == false)
                {
                    result = false;
                    Debug.LogFormat("[TutorialTriggerChecker] OtherConditionAreCompleted - triggerData - {0}, result: {1}, conditionFalse: {2}", triggerData.Name, result, condition.Name);
                    break;
                }
            }
            Debug.LogFormat("[TutorialTriggerChecker] OtherConditionAreCompleted - triggerData - {0}, result: {1}", triggerData.Name, result);
            return result;
        }

        /// <summary>
        /// Returns the first entry whose conditions include one equal to the given condition, or
        /// null if none does.
        /// </summary>
        private TutorialTriggerStaticData GetTutorialTriggerStaticDataByBaseTriggerCondition(BaseTriggerCondition baseCondition)
        {
            TutorialTriggerStaticData data = _tutorialsTriggerDatas.FirstOrDefault(arg => arg.Value.TriggerConditions.Any(condition => condition.Equals(baseCondition))).Value;
            return data;
        }

        /// <summary>
        /// The event is raised before the caller removes the entry. A handler that starts a
        /// tutorial synchronously therefore runs while this trigger data is still registered.
        /// </summary>
        private void TriggeredTutorial(TutorialTriggerStaticData triggerData)
        {
            Debug.LogFormat("[TutorialTriggerChecker] TriggeredTutorial - OK, tutorial name: {0}", triggerData.Name);
            if (OnTutorialTriggered != null)
            {
                OnTutorialTriggered(triggerData.ID);
            }
        }
    }
}
