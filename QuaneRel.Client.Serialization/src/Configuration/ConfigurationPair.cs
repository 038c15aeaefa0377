using System;
using AqlaSerializer;

namespace QuaneRel.Configuration
{
    /// <summary>
    /// A named configuration patch the client reports when it logs in.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = 3)]
    public class ConfigurationPair
    {
        public string Name { get; set; }
        public string Patch { get; set; }
    }
}
