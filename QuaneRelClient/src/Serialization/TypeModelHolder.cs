/*
 * Builds one shared serializer model in a static constructor. It first loads the known and
 * referenced assemblies, then attaches one DynamicTypeFormatting handler for each assembly present
 * in the application domain at that moment, each resolving types against its own assembly.
 */
namespace QuaneRel.Client.Serialization {
    using System;
    using System.Reflection;
    using AqlaSerializer.Meta;
    using QuaneRel.Shared;

    public class TypeModelHolder {
        public static TypeModel Serializer { get; }

        static TypeModelHolder() {
            Serializer = new KnightSerializer();
            LoadAllReferencedAssemblies();

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                var assemblyLocal = assembly;
                Serializer.DynamicTypeFormatting += (sender, args) => {
                    ProtobufInitializer.ResolveType(args, assemblyLocal);
                };
            }
        }

        static void LoadAllReferencedAssemblies() {
            LoadKnown();

            var assembly = Assembly.GetExecutingAssembly();
            // The method is looked up on the runtime type of the assembly object. If it is absent,
            // only the two known assemblies are loaded.
            var method = assembly.GetType().GetMethod("GetReferencedAssemblies", Type.EmptyTypes);

            if (method != null) {
                AssemblyName[] assemblies;
                try {
                    assemblies = (AssemblyName[])method.Invoke(assembly, new object[0]);
                }
                catch (TargetInvocationException ex) {
                    // A NotSupportedException thrown by the invoked method stops the loading
                    // silently; any other failure propagates.
                    if (ex.InnerException is NotSupportedException) return;
                    throw;
                }
                foreach (AssemblyName assemblyName in assemblies) {
                    Assembly.Load(assemblyName);
                }
            }
        }

        static void LoadKnown() {
            Assembly.Load("QuaneRel.Client.Serialization");
            Assembly.Load("SlimMath");
        }
    }
}
