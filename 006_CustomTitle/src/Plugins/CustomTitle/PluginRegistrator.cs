/*
 * Loads the settings once to build and register a retriever that supplies custom window titles as
 * documents. It then moves a legacy rules file from the data directory to the retriever's common
 * rules path and writes default rules there if no file exists. Only after that does it subscribe
 * to later settings changes, which keep the recent-file retry flag current. Disposing the object
 * ends that subscription and disposes the registered retriever.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

[Plugin]
public class PluginRegistrator : IDisposable
{
    private const string LegacyConfigurationFileName = "CustomTitle.json";
    private const string ConfigurationFileCreatedMessage = "Created configuration file {0}";

    private readonly CustomTitleRetreiver customTitleRetreiver;
    private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
    private readonly IDisposable subscriptionToAppSettings;

    public PluginRegistrator(GlobalAppSettings appSettings, IServiceRegistry serviceRegistry, PluginContext pluginContext)
    {
        var settingsSnapshot = appSettings.Load();

        jumpListRecentFileRetriever = new JumpListRecentFileRetriever();

        // This must follow the retriever's creation on the line above, because it writes the retry
        // flag into that instance.
        OnSettingsChanged(settingsSnapshot);

        customTitleRetreiver = new CustomTitleRetreiver(
            settingsSnapshot.DataDirectory,
            pluginContext.Plugin.Directory,
            jumpListRecentFileRetriever);

        serviceRegistry.RegisterInstance<IDocumentRetreiver>(customTitleRetreiver);

        // The move runs before the default file is created, so a customised legacy file is kept
        // and not masked by freshly written defaults.
        MoveConfigurationFile(
            Path.Combine(settingsSnapshot.DataDirectory, LegacyConfigurationFileName),
            customTitleRetreiver.GetCommonRulesFilePath());

        CreateDefaultConfigurationFile(customTitleRetreiver.GetCommonRulesFilePath());

        subscriptionToAppSettings = appSettings.SafeSubscribe(this.OnSettingsChanged);
    }

    private void OnSettingsChanged(IGlobalAppSettingsSnapshot settingsSnapshot)
    {
        // A missing setting reads as null and is treated as false.
        var incrementRetryCounter = settingsSnapshot.Get<bool?>(SettingKeys.RetryRecentFileOnFailure).GetValueOrDefault();
        jumpListRecentFileRetriever.SetIncrementRetryCounter(incrementRetryCounter);
    }

    /// <summary>
    /// With no old file, nothing happens. An old file that only holds the defaults is deleted. If
    /// the new file has custom content, the old one is left in place. If the new file holds
    /// defaults, the old file replaces it. Otherwise the old file is moved into a newly ensured
    /// directory. Failures are logged rather than thrown, so plugin start-up continues.
    /// </summary>
    private void MoveConfigurationFile(string oldFilePath, string newFilePath)
    {
        try
        {
            if (!File.Exists(oldFilePath))
            {
                return;
            }

            if (File.ReadAllText(oldFilePath) == Resource.DefaultRules)
            {
                File.Delete(oldFilePath);
                return;
            }

            if (File.Exists(newFilePath))
            {
                if (File.ReadAllText(newFilePath) != Resource.DefaultRules)
                {
                    return;
                }

                File.Delete(newFilePath);
                File.Move(oldFilePath, newFilePath);
                return;
            }

            EnsureDirectoryExists(newFilePath);
            File.Move(oldFilePath, newFilePath);
        }
        catch (Exception ex)
        {
            TemporaryLogger.LogException(ex);
        }
    }

    private void CreateDefaultConfigurationFile(string filePath)
    {
        try
        {
            // An existing file is never overwritten, so user edits survive each start.
            if (File.Exists(filePath))
            {
                return;
            }

            EnsureDirectoryExists(filePath);
            File.WriteAllText(filePath, Resource.DefaultRules);
            TemporaryLogger.Log(ConfigurationFileCreatedMessage, filePath);
        }
        catch (Exception ex)
        {
            TemporaryLogger.LogException(ex);
        }
    }

    private static void EnsureDirectoryExists(string filePath)
    {
        var directory = Path.GetDirectoryName(filePath);
        // GetDirectoryName yields null for a root path, and then there is no directory to create.
        if (directory == null)
        {
            return;
        }

        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }

    public void Dispose()
    {
        subscriptionToAppSettings?.Dispose();
        customTitleRetreiver.Dispose();
    }
}
