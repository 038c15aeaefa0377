using AqlaSerializer;
using AqlaSerializer.Meta;
using System;
using System.Linq;
using System.Reflection;

namespace QuaneRel.Shared
{
    public static class ProtobufInitializer
    {
        public static readonly RuntimeTypeModel DefaultModel = TypeModel.Create();

        public static void ResolveType(TypeFormatEventArgs args, Assembly assembly)
        {
            // Only fills in types the serializer could not resolve itself.
            if (args.Type != null) return;
            // full name may contain data from another assembly too
            // example 1: QuaneRel.Shared.NList`1[[QuaneRel.Shared.MapScreenTransition, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null
            // example 2: QuaneRel.Shared.EquipType, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null
            // we have to find our type and we know that Assembly-CSharp is the last part
            // so find the last ">" and search for ", " after it
            int searchStartIndex = args.FormattedName.LastIndexOf(">", StringComparison.Ordinal);
            if (searchStartIndex == -1) searchStartIndex = args.FormattedName.LastIndexOf("]", StringComparison.Ordinal);
            // With no ">" the search starts after the last "]", or at 0 if there is none; the type
            // name ends at the first ", " after that, e.g.
            // QuaneRel.Shared.EquipType in example 2.
            var nameEnd = args.FormattedName.IndexOf(", ", searchStartIndex + 1, StringComparison.Ordinal);
            if (nameEnd == -1) return;
            args.Type = assembly.GetType(args.FormattedName.Substring(0, nameEnd));
        }

        public static void Initialize(AModelId? modelId, Assembly assembly, RuntimeTypeModel m = null)
        {
            if (m == null) m = DefaultModel;
            m.UseImplicitZeroDefaults = false;
            if (!modelId.HasValue)
            {
                m.ModelId = null;
            }
            else
            {
                m.SetEnumFlagModelId(modelId.Value);
            }
            m.AutoAddStrategy.AcceptableAttributes = AttributeType.Protobuf;
            // Every Initialize call adds another handler to the model, so call it once per model.
            m.DynamicTypeFormatting += (s, a) => ResolveType(a, assembly);
            m.AutoCompile = true;
            m.Add(assembly, false, true);
        }
    }
}
