using System;
using QuaneRel.Db.Model.Entities.Static;
using UnityClient.Messaging;
using UnityEngine;

namespace UnityClient.TutorialSystem.Tutorial
{
    /// <summary>
    /// Plays the steps of one tutorial in order, from the step its state has reached: each step
    /// shows its assistant text and highlight through the AssistantHelper, then waits for its
    /// waiter's event (or, with no waiter, for a tap anywhere). Every finished step is reported
    /// through OnStepComplete with the number of steps done; after the last one the state is
    /// marked passed and OnTutorialComplete is raised.
    /// </summary>
    public class TutorialController : IHandleMessage<FullscreenTapMessage>, IDisposable
    {
        private AssistantHelper _assistantHelper;
        private TutorialStaticData _data;
        private TutorialState _state;
        private bool _isNewStart;
        private BaseEventWaiters _waiter;
        private bool _waitingForTap;
        private bool _backlightShown;

        public event Action<TutorialType, int> OnStepComplete;
        public event Action<TutorialType> OnTutorialComplete;

        public int CurrentStep
        {
            get { return _state != null ? _state.Step : 0; }
        }

        public string CurrentName
        {
            get { return _state != null ? _state.Name : string.Empty; }
        }

        public void PrepareTutorialData(AssistantHelper assistantHelper)
        {
            _assistantHelper = assistantHelper;
        }

        /// <summary>
        /// A given state is resumed; without one the tutorial starts at startStep (the number of
        /// steps already done, as the server keeps it). isNewStart false means the tutorial is
        /// resumed, so steps marked SkipThisStep at the resume point are passed over.
        /// </summary>
        public void PrepareTutorialData(TutorialState state, TutorialStaticData data, bool isNewStart = true, int startStep = 0)
        {
            StopWaiting();
            _data = data;
            _isNewStart = isNewStart;
            if (data == null)
            {
                _state = state;
                return;
            }
            _state = state != null ? TutorialState.Create(state) : TutorialState.Create(data);
            if (state == null && startStep > 0)
            {
                _state.Step = startStep;
            }
            _state.TotalStep = data.StepAmount;
        }

        public void StartCurrentTutorial()
        {
            if (_data == null)
            {
                Debug.LogError("[TutorialController] StartCurrentTutorial - no tutorial data");
                return;
            }

            Debug.LogFormat("[TutorialController] StartCurrentTutorial - {0}, step {1} of {2}", _state.Name, _state.Step, _state.TotalStep);
            if (!_isNewStart)
            {
                while (_state.Step < StepCount && _data.TutorialSteps[_state.Step].SkipThisStep)
                {
                    CompleteStep();
                }
            }
            RunStep();
        }

        public TutorialState GetState()
        {
            return _state != null ? TutorialState.Create(_state) : new TutorialState();
        }

        public void Handle(object sender, FullscreenTapMessage message)
        {
            if (_waitingForTap)
            {
                OnStepEnded();
            }
        }

        private int StepCount
        {
            get { return Math.Min(_data.StepAmount, _data.TutorialSteps != null ? _data.TutorialSteps.Count : 0); }
        }

        private void RunStep()
        {
            if (_state.Step >= StepCount)
            {
                Complete();
                return;
            }

            var step = _data.TutorialSteps[_state.Step];
            Debug.LogFormat("[TutorialController] RunStep - {0}, step {1}: {2}", _state.Name, _state.Step, step.Name);
            ShowStep(step);

            if (step.Waiter != null)
            {
                _waiter = step.Waiter;
                _waiter.OnEventRaised += OnStepEnded;
                _waiter.Subscribe();
            }
            else
            {
                _waitingForTap = true;
                MessageBus.Global.Subscribe<FullscreenTapMessage>(this);
            }
        }

        private void ShowStep(SingleStepStaticData step)
        {
            if (_assistantHelper == null)
            {
                return;
            }

            if (step.Assistant != AssistantPrefabType.None && !string.IsNullOrEmpty(step.AssistantText))
            {
                _assistantHelper.PrepareAssistant(step.Assistant);
                _assistantHelper.ShowAssistantWithText(Language.Get(step.AssistantText, "localization"));
            }
            else
            {
                _assistantHelper.HideAssistant();
            }

            if (step.Backlight != BacklightPrefabType.None && !string.IsNullOrEmpty(step.BacklightElement))
            {
                _assistantHelper.PrepareBacklight(step.Backlight);
                _assistantHelper.BacklightElement(step.BacklightElement);
                _backlightShown = true;
            }
            else
            {
                HideBacklight();
            }

            _assistantHelper.SetFreeTapButtonVisability(step.FreeTapButtonVisible || step.Waiter == null);
        }

        private void OnStepEnded()
        {
            StopWaiting();
            CompleteStep();
            RunStep();
        }

        private void CompleteStep()
        {
            _state.Step++;
            if (OnStepComplete != null)
            {
                OnStepComplete(_state.ID, _state.Step);
            }
        }

        private void Complete()
        {
            Debug.LogFormat("[TutorialController] Complete - {0}", _state.Name);
            _state.IsPassed = true;
            HideHelpers();
            if (OnTutorialComplete != null)
            {
                OnTutorialComplete(_state.ID);
            }
        }

        private void StopWaiting()
        {
            if (_waiter != null)
            {
                _waiter.OnEventRaised -= OnStepEnded;
                _waiter.Unsubscribe();
                _waiter = null;
            }

            if (_waitingForTap)
            {
                _waitingForTap = false;
                MessageBus.Global.Unsubscribe<FullscreenTapMessage>(this);
            }
        }

        private void HideHelpers()
        {
            if (_assistantHelper != null)
            {
                _assistantHelper.HideAssistant();
                HideBacklight();
                _assistantHelper.SetFreeTapButtonVisability(false);
            }
        }

        // a step with no backlight hides the one an earlier step showed; none is made before the first is shown
        private void HideBacklight()
        {
            if (_backlightShown)
            {
                _assistantHelper.HideBacklight();
            }
        }

        /// <summary>
        /// Stops the running step; the tutorial can be prepared and started again.
        /// </summary>
        public void Dispose()
        {
            StopWaiting();
            HideHelpers();
            _data = null;
        }

        /// <summary>
        /// Stops the running step and removes the assistant and highlight for good.
        /// </summary>
        public void Destroy()
        {
            StopWaiting();
            if (_assistantHelper != null)
            {
                _assistantHelper.DestroyAssistant();
                if (_backlightShown)
                {
                    _assistantHelper.DestroyBacklight();
                }
            }
            _data = null;
        }
    }
}
