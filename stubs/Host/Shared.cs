// Stand-in for the host client's shared SDK: plug-in registration, settings, logging and small helpers.
using System.Collections.Concurrent;
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);

        /// <summary>Registers one instance of T, built on first use.</summary>
        void RegisterInstance<T>();
    }

    public class PluginInfo
    {
        /// <summary>The folder the plug-in is loaded from.</summary>
        public string Directory { get; set; }
    }

    public class PluginContext
    {
        public PluginContext(PluginInfo plugin) => Plugin = plugin;

        public PluginInfo Plugin { get; }
    }
}

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();
    }
}

namespace Finkit.ManicTime.Shared.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>(params ConstructorParameter[] parameters);
    }

    /// <summary>A constructor argument given by name; the parts pass none.</summary>
    public class ConstructorParameter
    {
    }
}

namespace Finkit.ManicTime.Shared.AppSettings
{
    public static class SettingKeys
    {
        public const string RetryRecentFileOnFailure = "RetryRecentFileOnFailure";
    }

    public interface IGlobalAppSettingsSnapshot
    {
        string DataDirectory { get; }

        T Get<T>(string key);
    }

    /// <summary>The host's settings: a data directory and named values. The time zone is this machine's, and a day starts at midnight.</summary>
    public class GlobalAppSettings
    {
        private readonly ConcurrentDictionary<string, object> values = new();
        private event Action<IGlobalAppSettingsSnapshot> Changed;

        public GlobalAppSettings(string dataDirectory) => DataDirectory = dataDirectory;

        public string DataDirectory { get; }

        public IGlobalAppSettingsSnapshot Load() => new Snapshot(DataDirectory, new Dictionary<string, object>(values));

        public void Set(string key, object value)
        {
            values[key] = value;
            Changed?.Invoke(Load());
        }

        /// <summary>Calls the handler on every later change; a handler that throws is logged, not passed on.</summary>
        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> handler)
        {
            Action<IGlobalAppSettingsSnapshot> safe = s =>
            {
                try
                {
                    handler(s);
                }
                catch (Exception ex)
                {
                    HostStandIn.HostLog.Write("error", ex.ToString());
                }
            };
            Changed += safe;
            return new Subscription(() => Changed -= safe);
        }

        public TimeZoneInfo GetTimeZoneInfo(object user, bool locationAware) => TimeZoneInfo.Local;

        /// <summary>The day-start shift: how long after midnight a day begins.</summary>
        public TimeSpan? GetStubHelper(object user, bool locationAware) => TimeSpan.Zero;

        private sealed class Snapshot : IGlobalAppSettingsSnapshot
        {
            private readonly Dictionary<string, object> values;

            public Snapshot(string dataDirectory, Dictionary<string, object> values)
            {
                DataDirectory = dataDirectory;
                this.values = values;
            }

            public string DataDirectory { get; }

            public T Get<T>(string key) => values.TryGetValue(key, out var value) ? (T)value : default;
        }

        private sealed class Subscription : IDisposable
        {
            private readonly Action dispose;

            public Subscription(Action dispose) => this.dispose = dispose;

            public void Dispose() => dispose();
        }
    }

    public static class AppSettingsSingleton
    {
        public static TimeZoneInfo LocationAwareTimeZoneInfo(GlobalAppSettings settings) => settings.GetTimeZoneInfo(null, true);
    }
}

namespace Finkit.ManicTime.Shared
{
    /// <summary>A cache whose entries expire a fixed time after they were set.</summary>
    public class LruCache<TKey, TValue>
    {
        private readonly ConcurrentDictionary<Box, (TValue Value, DateTime Expires)> entries = new();
        private readonly TimeSpan expiry;

        public LruCache(IEqualityComparer<TKey> comparer, TimeSpan expiry) => this.expiry = expiry;

        public TValue this[TKey key]
        {
            get => GetValueOrDefault(key);
            set => entries[new Box(key)] = (value, DateTime.UtcNow + expiry);
        }

        public TValue GetValueOrDefault(TKey key)
        {
            var box = new Box(key);
            if (!entries.TryGetValue(box, out var entry))
                return default;
            if (entry.Expires > DateTime.UtcNow)
                return entry.Value;
            entries.TryRemove(box, out _);
            return default;
        }

        // Lets a null key be looked up (it finds nothing unless one was set).
        private readonly record struct Box(TKey Key);
    }

    public static class SharedExtensions
    {
        /// <summary>The string, or "" for null.</summary>
        public static string ToValue(this string value) => value ?? "";

        public static void LogError(this Exception exception) => HostStandIn.HostLog.Write("error", exception.Message);

        public static void LogInfo(this string message) => HostStandIn.HostLog.Write("info", message);
    }

    public static class TemporaryLogger
    {
        public static void Log(string format, params object[] args) => HostStandIn.HostLog.Write("info", string.Format(format, args));

        public static void LogException(Exception exception) => HostStandIn.HostLog.Write("error", exception.ToString());
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    public static class Logger
    {
        public static void Error(Exception exception) => HostStandIn.HostLog.Write("error", exception.ToString());
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);
    }
}

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class ComHelper
    {
        /// <summary>The running COM object registered for the ProgID. There is no COM here: this throws.</summary>
        public static object GetActiveObject(string progId)
        {
            var clsid = Type.GetTypeFromProgID(progId, true).GUID;
            GetActiveObject(ref clsid, IntPtr.Zero, out var instance);
            return instance;
        }

        [DllImport("oleaut32.dll", PreserveSig = false)]
        private static extern void GetActiveObject(ref Guid clsid, IntPtr reserved, [MarshalAs(UnmanagedType.IUnknown)] out object instance);
    }

    /// <summary>Late-bound access to a COM object's members through reflection.</summary>
    public static class ReflectionDynamicWrapperExtension
    {
        public static dynamic AsDynamic(object target) => target == null ? null : new ReflectionWrapper(target);

        private sealed class ReflectionWrapper : DynamicObject
        {
            private readonly object target;

            public ReflectionWrapper(object target) => this.target = target;

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = target.GetType().InvokeMember(binder.Name, BindingFlags.GetProperty, null, target, null);
                return true;
            }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                result = target.GetType().InvokeMember(binder.Name, BindingFlags.InvokeMethod, null, target, args);
                return true;
            }
        }
    }
}

namespace HostStandIn
{
    /// <summary>The host's log: one line a message on standard error.</summary>
    public static class HostLog
    {
        public static void Write(string level, string message) => Console.Error.WriteLine($"[{level}] {message}");
    }
}
