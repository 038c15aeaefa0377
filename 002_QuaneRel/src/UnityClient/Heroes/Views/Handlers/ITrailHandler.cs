using UnityEngine;
using UnityClient.Utilities;
using UnityClient.Heroes.Models;
using Uniject;
using QuaneRel.Presentation;
using UnityClient.Common;
using UnityClient.Tools;

namespace UnityClient.Heroes.Views.Handlers
{
    /// <summary>
    /// Weapon trail effect; Configure with the hero transform first.
    /// </summary>
    public interface ITrailHandler
    {
        void Configure(ITransform heroTr);
        /// <summary>
        /// strikeId picks the trail for that strike.
        /// </summary>
        void Start(int strikeId);
        void Stop();
    }
}
