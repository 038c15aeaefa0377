// Stand-in for UniRx (reactive extensions for the engine): web requests as streams, through the engine's WWW.
using System;
using System.Collections;
using UnityEngine;

namespace UniRx
{
    public static class ObservableWWW
    {
        /// <summary>
        /// Gives the response text and completes, or fails with the request's error.
        /// </summary>
        public static IObservable<string> Get(string url)
        {
            return Observable.FromCoroutine<string>((observer, cancellationToken) => Fetch(url, observer, cancellationToken));
        }

        private static IEnumerator Fetch(string url, IObserver<string> observer, CancellationToken cancellationToken)
        {
            var www = new WWW(url);
            while (!www.isDone && !cancellationToken.IsCancellationRequested)
            {
                yield return null;
            }
            if (cancellationToken.IsCancellationRequested)
            {
                yield break;
            }
            if (!string.IsNullOrEmpty(www.error))
            {
                observer.OnError(new Exception(www.error));
                yield break;
            }
            observer.OnNext(www.text);
            observer.OnCompleted();
        }
    }
}
