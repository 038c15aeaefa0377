using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// A device the game is started on: its data folder (PlayerPrefs) and, for each start, a load context of its own, so that each
    /// start begins with the engine's and the game's statics fresh, as a new process does.
    /// </summary>
    public sealed class Device : IDisposable
    {
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "quanerel-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs the static method of this assembly in a new load context and returns what it returns.
        /// </summary>
        public object Start(Type type, string method, params object[] args)
        {
            var context = new StartContext();
            var copy = context.LoadFromAssemblyPath(type.Assembly.Location).GetType(type.FullName);
            try
            {
                return copy.GetMethod(method).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(DataPath))
                Directory.Delete(DataPath, true);
        }

        // the test's and the game's assemblies load again; the runtime and xunit are shared
        private sealed class StartContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return name.Name.StartsWith("xunit") || !File.Exists(path) ? null : LoadFromAssemblyPath(path);
            }
        }
    }
}
