using System;
using UniRx;
using UnityEngine;

namespace Analytics.FuseboxxAPI
{
    /// <summary>
    /// Forwards analytics messages to Fuse as events of the same name, parameter and variable.
    /// Ready at once: the Fuse event handler keeps events until the session starts. A variable of several values (a table)
    /// has no single number to send: it goes as 0.
    /// </summary>
    public class FuseboxxDispatcher : AnalyticsDispatcher
    {
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        public override void Dispose()
        {
            _disposable.Dispose();
        }

        protected override void Initialize()
        {
            SubscribeToMeessages();
            _initializationStream.OnNext(this);
            _initializationStream.OnCompleted();
        }

        protected override void SubscribeToMeessages()
        {
            _messageStream
                .Do(message => Debug.Log("Fuse: " + message))
                .Subscribe(message => FuseboxxManager.Instance.EventHadnler.RegisterRegularEvent(message.EventName,
                    message.ParamName, Convert.ToString(message.ParamValue), message.VariableName,
                    message.VariableValue is IConvertible ? Convert.ToInt32(message.VariableValue) : 0))
                .AddTo(_disposable);
        }
    }
}
