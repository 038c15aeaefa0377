/*
 * A trail effect tied to a hero transform, started for a strike id and then stopped.
 */
using UnityEngine;
using UnityClient.Heroes.Models;
using Uniject;
using UnityClient.Common;

namespace UnityClient.Heroes.Views.Handlers
{
    public interface ITrailHandler
    {
        void Configure(ITransform heroTr);
        void Start(int strikeId);
        void Stop();
    }
}
