// Stand-in for the host client's plug-in runtime: it constructs the plug-ins and what they build from what is
// registered, keeps the registries keyed by timeline / source type name, and makes timelines and their entities.
using System.Reflection;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.Logging;

namespace HostStandIn;

/// <summary>The host: a service container, the timeline and source type registries, and the loaded plug-ins.</summary>
public sealed class PluginHost : IServiceRegistry, IServiceLocator, IObjectBuilder, ITimelineTypeRegistry, ISourceTypeRegistry,
    ITimelineFactory, ITimelineEntityFactory, ITranslator, IPE
{
    private readonly Dictionary<Type, List<Func<object>>> services = new();
    private string currentPlugin = "host";

    public PluginHost(GlobalAppSettings settings)
    {
        Settings = settings;
        RegisterInstance(settings);
        RegisterInstance<IServiceRegistry>(this);
        RegisterInstance<IServiceLocator>(this);
        RegisterInstance<IObjectBuilder>(this);
        RegisterInstance<ITimelineTypeRegistry>(this);
        RegisterInstance<ISourceTypeRegistry>(this);
        RegisterInstance<ITimelineFactory>(this);
        RegisterInstance<ITimelineEntityFactory>(this);
        RegisterInstance<ITranslator>(this);
        RegisterInstance<IPE>(this);
        RegisterInstance(LoggerFactory.Create(b => b.AddConsole(o => o.LogToStandardErrorThreshold = LogLevel.Trace)));
        Registrations.Clear();
    }

    public GlobalAppSettings Settings { get; }

    /// <summary>What each plug-in registered, in order: (plug-in, what, detail).</summary>
    public List<(string Plugin, string What, string Detail)> Registrations { get; } = new();

    public List<object> Plugins { get; } = new();

    public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new();
    public Dictionary<string, Func<Activity>> EntityFactories { get; } = new();
    public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> Wizards { get; } = new();
    public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
    public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();

    /// <summary>Constructs every [Plugin] class of the assemblies; one that fails is logged and left out.</summary>
    public void LoadPlugins(IEnumerable<Assembly> assemblies)
    {
        foreach (var assembly in assemblies)
        {
            var info = new PluginInfo { Directory = Path.GetDirectoryName(assembly.Location) };
            foreach (var type in LoadableTypes(assembly).Where(t => t.IsPublic && t.GetCustomAttribute<PluginAttribute>() != null))
            {
                currentPlugin = type.FullName;
                try
                {
                    Plugins.Add(Build(type, new object[] { new PluginContext(info) }));
                }
                catch (Exception ex)
                {
                    HostLog.Write("error", $"{type.FullName} did not load: {ex.GetBaseException().Message}");
                }
                currentPlugin = "host";
            }
        }
    }

    /// <summary>The assembly's types; where WPF is missing (here), those built on WPF types are left out.</summary>
    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(t => t != null);
        }
    }

    public IEnumerable<T> GetAll<T>() =>
        services.TryGetValue(typeof(T), out var list) ? list.Select(f => (T)f()).ToList() : Enumerable.Empty<T>();

    public void RegisterInstance<T>(T instance)
    {
        Add(typeof(T), () => instance);
        Record(typeof(T).Name, instance?.GetType().FullName);
    }

    public void RegisterInstance<T>()
    {
        var single = new Lazy<object>(() => Build(typeof(T), Array.Empty<object>()));
        Add(typeof(T), () => single.Value);
        Record(typeof(T).Name, typeof(T).FullName);
    }

    public T GetInstance<T>() => (T)Resolve(typeof(T));

    public T Build<T>(params ConstructorParameter[] parameters) => (T)Build(typeof(T), Array.Empty<object>());

    public void RegisterTimelineType(TimelineType timelineType) => Record("timeline type", timelineType.TypeName);

    public void RegisterTimelineFactory<T>(string typeName, Func<T> factory) where T : Timeline
    {
        TimelineFactories[typeName] = factory;
        Record("timeline factory", typeName);
    }

    public void RegisterTimelineEntityFactory(string typeName, Func<Activity> factory)
    {
        EntityFactories[typeName] = factory;
        Record("entity factory", typeName);
    }

    public void RegisterSourceType(SourceType sourceType) => Record("source type", $"{sourceType.Name} (help: {sourceType.DocumentationUrl})");

    public void RegisterSourceType(string typeName, Func<WizardModel<TimelineEditorWizardState>> wizard) => RegisterWizard(typeName, wizard);

    public void RegisterSourceTypeWizard(string typeName, Func<WizardModel<TimelineEditorWizardState>> wizard) => RegisterWizard(typeName, wizard);

    public void RegisterWizard(string typeName, Func<WizardModel<TimelineEditorWizardState>> wizard)
    {
        Wizards[typeName] = wizard;
        Record("wizard", typeName);
    }

    public void RegisterDayView(string typeName, IDayViewLoader loader)
    {
        DayViewLoaders[typeName] = loader;
        Record("day-view loader", $"{typeName}: {loader.GetType().FullName}");
    }

    public void RegisterSourceTypeDayViewLoader(string typeName, IDayViewLoader loader) => RegisterDayView(typeName, loader);

    public void RegisterTimelineViewLoader(string typeName, IDayViewLoader loader) => RegisterDayView(typeName, loader);

    public void RegisterActivityFetcher(string typeName, IActivityFetcher fetcher)
    {
        ActivityFetchers[typeName] = fetcher;
        Record("activity fetcher", $"{typeName}: {fetcher.GetType().FullName}");
    }

    public void RegisterSourceTypeActivityFetcherFactory(string typeName, IActivityFetcher fetcher) => RegisterActivityFetcher(typeName, fetcher);

    public void RegisterTimelineFactory(string typeName, IActivityFetcher fetcher) => RegisterActivityFetcher(typeName, fetcher);

    public Timeline CreateTimeline(string typeName, string genericTypeName) =>
        TimelineFactories.TryGetValue(typeName, out var factory)
            ? factory()
            : throw new InvalidOperationException($"No timeline type {typeName} is registered");

    public T Create<T>(Timeline timeline) where T : class =>
        typeof(T) == typeof(Group) ? (T)(object)new Group() : (T)(object)EntityFactories[timeline.Type.TypeName]();

    /// <summary>The stand-in has no translations: a key stands for its text.</summary>
    public string Translate(string key) => key;

    public string GetText(Texts text, object[] args) => text.ToString();

    public string DecryptPassword(string encrypted) => encrypted;

    private void Add(Type type, Func<object> factory)
    {
        if (!services.TryGetValue(type, out var list))
            services[type] = list = new List<Func<object>>();
        list.Add(factory);
    }

    private void Record(string what, string detail) => Registrations.Add((currentPlugin, what, detail));

    private object Resolve(Type type)
    {
        if (services.TryGetValue(type, out var list))
            return list[0]();
        if (type.IsClass && !type.IsAbstract && type != typeof(string))
            return Build(type, Array.Empty<object>());
        throw new InvalidOperationException($"Nothing is registered for {type.FullName}");
    }

    /// <summary>Builds the type through its widest public constructor that can be served: a given object of the parameter's type,
    /// then what is registered, then a new instance of a concrete class.</summary>
    private object Build(Type type, object[] given)
    {
        // The widest constructor whose parameters can all be had (else the widest, which then fails on the missing one).
        bool CanHave(ParameterInfo p) => given.Any(p.ParameterType.IsInstanceOfType) ||
            services.ContainsKey(p.ParameterType) || p.ParameterType.IsClass && !p.ParameterType.IsAbstract && p.ParameterType != typeof(string);
        var constructors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).ToList();
        var constructor = constructors.FirstOrDefault(c => c.GetParameters().All(CanHave)) ?? constructors[0];
        var arguments = constructor.GetParameters().Select(p => given.FirstOrDefault(p.ParameterType.IsInstanceOfType) ?? Resolve(p.ParameterType)).ToArray();
        return constructor.Invoke(arguments);
    }
}
