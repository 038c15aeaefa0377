// Stand-in for UniRx (reactive extensions for the engine): engine callbacks (animator states, enable, destroy) as streams.
using System;
using UnityEngine;

namespace UniRx.Triggers
{
    /// <summary>
    /// A state machine behaviour that tells subscribers when the animator enters or leaves its state.
    /// </summary>
    public class ObservableStateMachineTrigger : StateMachineBehaviour
    {
        private readonly Subject<OnStateInfo> _onStateEnter = new Subject<OnStateInfo>();
        private readonly Subject<OnStateInfo> _onStateExit = new Subject<OnStateInfo>();

        public class OnStateInfo
        {
            public OnStateInfo(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
            {
                Animator = animator;
                StateInfo = stateInfo;
                LayerIndex = layerIndex;
            }

            public Animator Animator { get; private set; }
            public AnimatorStateInfo StateInfo { get; private set; }
            public int LayerIndex { get; private set; }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _onStateEnter.OnNext(new OnStateInfo(animator, stateInfo, layerIndex));
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _onStateExit.OnNext(new OnStateInfo(animator, stateInfo, layerIndex));
        }

        public IObservable<OnStateInfo> OnStateEnterAsObservable()
        {
            return _onStateEnter;
        }

        public IObservable<OnStateInfo> OnStateExitAsObservable()
        {
            return _onStateExit;
        }
    }

    /// <summary>
    /// Tells subscribers each time its game object is enabled.
    /// </summary>
    public class ObservableEnableTrigger : MonoBehaviour
    {
        private readonly Subject<Unit> _onEnable = new Subject<Unit>();

        private void OnEnable()
        {
            _onEnable.OnNext(Unit.Default);
        }

        public IObservable<Unit> OnEnableAsObservable()
        {
            return _onEnable;
        }
    }

    /// <summary>
    /// Disposes what was added to it when its game object is destroyed.
    /// </summary>
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        internal void Add(IDisposable disposable)
        {
            _disposables.Add(disposable);
        }

        private void OnDestroy()
        {
            _disposables.Dispose();
        }
    }

    public static class ObservableTriggerExtensions
    {
        public static IObservable<Unit> OnEnableAsObservable(this GameObject gameObject)
        {
            return TriggerOf<ObservableEnableTrigger>(gameObject).OnEnableAsObservable();
        }

        internal static T TriggerOf<T>(GameObject gameObject) where T : Component
        {
            var trigger = gameObject.GetComponent<T>();
            return trigger != null ? trigger : gameObject.AddComponent<T>();
        }
    }
}
