// Stand-in for AqlaSerializer.Meta: type models built from the Aqla attributes, serializing through protobuf-net.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AqlaSerializer.Meta
{
    public delegate void TypeFormatEventHandler(object sender, TypeFormatEventArgs args);

    public class TypeFormatEventArgs : EventArgs
    {
        public Type Type { get; set; }
        public string FormattedName { get; set; }
    }

    public class AutoAddStrategy
    {
        public AttributeType AcceptableAttributes { get; set; }
    }

    /// <summary>
    /// Configures each type on first use (with its member types and subtypes) on an inner protobuf-net model.
    /// </summary>
    public class TypeModel
    {
        private const BindingFlags Declared = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        protected readonly ProtoBuf.Meta.RuntimeTypeModel Proto = ProtoBuf.Meta.TypeModel.Create();
        private readonly HashSet<Type> _configured = new HashSet<Type>();
        private readonly List<Assembly> _assemblies = new List<Assembly>();
        private object _modelId;
        private bool _flagModelId;

        public event TypeFormatEventHandler DynamicTypeFormatting;

        protected TypeModel()
        {
            Proto.AutoAddMissingTypes = false;
            Proto.DynamicTypeFormatting += (s, a) =>
            {
                var args = new TypeFormatEventArgs { Type = a.Type, FormattedName = a.FormattedName };
                var handler = DynamicTypeFormatting;
                if (handler != null) handler(this, args);
                if (a.Type == null && args.Type != null) a.Type = args.Type;
                else if (a.FormattedName == null && args.FormattedName != null) a.FormattedName = args.FormattedName;
            };
        }

        public static RuntimeTypeModel Create()
        {
            return new RuntimeTypeModel();
        }

        /// <summary>
        /// null: the model takes every attribute; an enum set by SetEnumFlagModelId matches ids sharing a flag; else equal ids.
        /// </summary>
        public object ModelId
        {
            get { return _modelId; }
            set { _modelId = value; _flagModelId = false; }
        }

        public void SetEnumFlagModelId(Enum flags)
        {
            _modelId = flags;
            _flagModelId = true;
        }

        public void Serialize(Stream dest, object value)
        {
            if (value != null) Ensure(value.GetType());
            Proto.Serialize(dest, value);
        }

        public object Deserialize(Stream source, object value, Type type)
        {
            Ensure(type);
            return Proto.Deserialize(source, value, type);
        }

        protected void AddAssembly(Assembly assembly, bool nonPublic, bool configure)
        {
            lock (_configured)
            {
                if (!_assemblies.Contains(assembly)) _assemblies.Add(assembly);
                if (!configure) return;
                foreach (var type in assembly.GetTypes().Where(t => (nonPublic || t.IsVisible) && !t.ContainsGenericParameters && Find(t) != null))
                {
                    Configure(type);
                }
            }
        }

        protected virtual bool AcceptsProtobufContracts
        {
            get { return false; }
        }

        private void Ensure(Type type)
        {
            lock (_configured) Configure(type);
        }

        private bool Matches(object id)
        {
            if (id == null || _modelId == null) return true;
            if (!(id is IConvertible) || !(_modelId is IConvertible)) return Equals(id, _modelId);
            var a = Convert.ToInt64(id);
            var m = Convert.ToInt64(_modelId);
            return _flagModelId ? (a & m) != 0 : a == m;
        }

        private SerializableTypeAttribute Find(Type type)
        {
            return type.GetCustomAttributes(typeof(SerializableTypeAttribute), false).Cast<SerializableTypeAttribute>().FirstOrDefault(a => Matches(a.ModelId));
        }

        private bool Excluded(MemberInfo member)
        {
            return member.GetCustomAttributes(typeof(NonSerializableMemberAttribute), true).Cast<NonSerializableMemberAttribute>().Any(a => Matches(a.ModelId));
        }

        private void Configure(Type type)
        {
            if (type == null || type.IsPrimitive || type == typeof(string) || !_configured.Add(type)) return;
            if (type.IsArray) Configure(type.GetElementType());
            if (type.IsGenericType) foreach (var arg in type.GetGenericArguments()) Configure(arg);
            if (type.IsEnum)
            {
                Proto.Add(type, false).EnumPassthru = true;
                return;
            }
            if (Find(type) == null)
            {
                if (AcceptsProtobufContracts && type.IsDefined(typeof(ProtoBuf.ProtoContractAttribute), false)) Proto.Add(type, true);
                return;
            }
            var meta = Proto.Add(type, false);
            if (type.IsClass && !type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                meta.UseConstructor = false;
            }
            // The attribute's ImplicitFields and UseAqlaMembersOnly are never read here, so every
            // public writable field and read/write property declared up the chain is taken
            // whatever they say, whereas in AqlaSerializer those settings decide which members a
            // type contributes implicitly.
            var members = new List<MemberInfo>();
            for (var t = type; t != null && t != typeof(object) && (t == type || Find(t) == null); t = t.BaseType)
            {
                members.AddRange(t.GetFields(Declared).Where(f => !f.IsInitOnly));
                members.AddRange(t.GetProperties(Declared).Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null
                    && p.GetSetMethod() != null && p.GetGetMethod().GetBaseDefinition().DeclaringType == t));
            }
            var tag = 0;
            foreach (var member in members.Where(m => !Excluded(m)).OrderBy(m => m.Name, StringComparer.Ordinal))
            {
                var memberType = member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
                Configure(memberType);
                var field = meta.AddField(++tag, member.Name, null, DefaultCollectionType(memberType));
                if (memberType == typeof(object)) field.DynamicType = true;
                // like Aqla, reading into an existing object replaces its collections instead of adding to them
                field.OverwriteList = ItemType(memberType) != null;
                // objects of serializable classes keep their identity: shared ones stay shared and cycles end
                var itemType = ItemType(memberType) ?? memberType;
                // (not inside a struct: protobuf-net can't resolve references read while the struct is being built)
                if (itemType.IsClass && itemType != typeof(string) && Find(itemType) != null && !type.IsValueType) field.AsReference = true;
            }
            var subTypes = type.Assembly.GetTypes().Concat(_assemblies.SelectMany(a => a.GetTypes())).Distinct()
                .Where(t => t.BaseType == type && Find(t) != null).OrderBy(t => t.FullName, StringComparer.Ordinal);
            foreach (var subType in subTypes)
            {
                Configure(subType);
                meta.AddSubType(++tag + 1000, subType);
            }
            if (type.BaseType != null) Configure(type.BaseType);
        }

        private static Type ItemType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            if (type == typeof(string)) return null;
            var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? type : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable == null ? null : enumerable.GetGenericArguments()[0];
        }

        /// <summary>
        /// A collection member typed by an interface gets a concrete type from the interface's own assembly (e.g. a set class beside its set interface).
        /// </summary>
        private static Type DefaultCollectionType(Type type)
        {
            if (!type.IsInterface || !type.IsGenericType || type.Assembly == typeof(object).Assembly) return null;
            var definition = type.GetGenericTypeDefinition();
            var concrete = type.Assembly.GetTypes().FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.IsGenericTypeDefinition
                && t.GetGenericArguments().Length == definition.GetGenericArguments().Length
                && t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == definition));
            return concrete == null ? null : concrete.MakeGenericType(type.GetGenericArguments());
        }
    }

    public class RuntimeTypeModel : TypeModel
    {
        private readonly AutoAddStrategy _autoAddStrategy = new AutoAddStrategy { AcceptableAttributes = AttributeType.Protobuf };

        protected internal RuntimeTypeModel()
        {
        }

        public AutoAddStrategy AutoAddStrategy
        {
            get { return _autoAddStrategy; }
        }

        public bool UseImplicitZeroDefaults
        {
            get { return Proto.UseImplicitZeroDefaults; }
            set { Proto.UseImplicitZeroDefaults = value; }
        }

        public bool AutoCompile
        {
            get { return Proto.AutoCompile; }
            set { Proto.AutoCompile = value; }
        }

        /// <summary>
        /// Adds the assembly's serializable types (public only unless nonPublic); subtypes are also looked up there.
        /// </summary>
        public void Add(Assembly assembly, bool nonPublic, bool applyDefaultBehaviour)
        {
            AddAssembly(assembly, nonPublic, applyDefaultBehaviour);
        }

        protected override bool AcceptsProtobufContracts
        {
            get { return (_autoAddStrategy.AcceptableAttributes & AttributeType.Protobuf) != 0; }
        }
    }
}
