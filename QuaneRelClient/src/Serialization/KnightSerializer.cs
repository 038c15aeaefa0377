using AqlaSerializer.Meta;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Shared;

namespace QuaneRel.Client.Serialization
{
    /// <summary>
    /// The model the client and the server serialize with: the client model of the shared entities and contracts.
    /// </summary>
    public class KnightSerializer : RuntimeTypeModel
    {
        public KnightSerializer()
        {
            ProtobufInitializer.Initialize(AModelId.WithClient, typeof(User).Assembly, this);
        }
    }
}
