using System.Collections.Generic;
using ExitGames.Client.Photon;
using QuaneRel.Client.Serialization;

namespace QuaneRel.Client
{
    /// <summary>
    /// Reads an event or a response's parameters into its contract type.
    /// </summary>
    public static class DataContractExtensions
    {
        public static T Event<T>(this EventData photonEvent) where T : new()
        {
            return DataContract.Event<T>(photonEvent);
        }

        public static T Response<T>(this Dictionary<byte, object> parameters) where T : new()
        {
            return DataContract.Response<T>(parameters);
        }
    }
}
