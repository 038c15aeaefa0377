// Stand-in for AqlaSerializer: the attributes and options that mark types and members for serialization.
using System;

namespace AqlaSerializer
{
    /// <summary>
    /// Marks a type as serializable; its public fields and read/write properties become members (tags in name order).
    /// ModelId null means every model; otherwise the model must match it (see TypeModel).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum, AllowMultiple = true, Inherited = false)]
    public sealed class SerializableTypeAttribute : Attribute
    {
        public object ModelId { get; set; }
        public ImplicitFieldsMode ImplicitFields { get; set; }
        public bool UseAqlaMembersOnly { get; set; }
    }

    /// <summary>
    /// Leaves a member out of the models that match ModelId (null: all models).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class NonSerializableMemberAttribute : Attribute
    {
        public object ModelId { get; set; }
    }

    /// <summary>
    /// Which members are taken implicitly; PublicFields counts a struct's auto-properties as its fields.
    /// </summary>
    public enum ImplicitFieldsMode
    {
        AllPublic,
        PublicFields,
    }

    /// <summary>
    /// Attribute families a model accepts besides its own: Protobuf lets [ProtoContract] types through to protobuf-net.
    /// </summary>
    [Flags]
    public enum AttributeType
    {
        Protobuf = 1,
    }
}
