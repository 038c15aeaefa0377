/*
 * Fetches the server status for a server type over HTTP. It publishes the parsed result on
 * ServerStatus, or true on Error when the request fails. A new check or Clear cancels the pending
 * request.
 */
using System;
using QuaneRel.Client.Serialization;
using UniRx;
using UnityEngine;

namespace UnityClient.Connection
{
    /// <summary>
    /// Serializable with public fields so JsonUtility can fill it; response keys are matched to
    /// field names.
    /// </summary>
    [Serializable]
    public class ServerStatus
    {
        public bool InMaintenance;
        public string DllVersion;
    }

    public class ServerStatusChecker
    {
        public readonly ISubject<ServerStatus> ServerStatus = new Subject<ServerStatus>();
        public readonly ISubject<bool> Error = new Subject<bool>();

        /// <summary>
        /// Starts as an empty disposable so the first check can dispose it unconditionally.
        /// </summary>
        private IDisposable _disposable = Disposable.Empty;

        public void CheckServerStatus(ServerType servertype)
        {
            var address = string.Empty;
            // Each server type has its own status endpoint, and any type not listed falls back to
            // the DEV one.
            switch (servertype)
            {
                case ServerType.DEV:
                    address = "http://dev.status-host.example:8051/service/getserverstate";
                    break;
                case ServerType.DEV2:
                    address = "http://dev2.status-host.example:8051/service/getserverstate";
                    break;
                case ServerType.STAGE:
                    address = "http://stage.status-host.example:8051/service/getserverstate";
                    break;
                case ServerType.COMPLIENCE:
                    address = "http://compliance.review-host.example:8051/service/getserverstate";
                    break;
                case ServerType.PRODUCTION:
                    address = "http://live.status-host.example:8051/service/getserverstate";
                    break;
                default:
                    address = "http://dev.status-host.example:8051/service/getserverstate";
                    break;
            }

            // Dropping the previous subscription means only the latest check can publish, even if
            // an earlier request is still running.
            _disposable.Dispose();
            _disposable = ObservableWWW.Get(address)
                .Subscribe(
                    response =>
                    {
                        var responseJson = JsonUtility.FromJson<ServerStatus>(response);
                        ServerStatus.OnNext(responseJson);
                    },
                    e => { Error.OnNext(true); });
        }

        public void Clear()
        {
            _disposable.Dispose();
        }
    }
}
