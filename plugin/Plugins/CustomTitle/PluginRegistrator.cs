using System;
using System.IO;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace Plugins.CustomTitle
{
    [Plugin]
    public class PluginRegistrator : IDisposable
    {
        private readonly CustomTitleRetreiver customTitleRetreiver;
        private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
        private readonly IDisposable appSettingsSubscription;

        public PluginRegistrator(GlobalAppSettings appSettings, IServiceRegistry serviceRegistry,
            PluginContext pluginContext)
        {
            var appSettingsSnapshot = appSettings.GetSnapshot();

            jumpListRecentFileRetriever = new JumpListRecentFileRetriever();
            customTitleRetreiver = new CustomTitleRetreiver(pluginContext.AssemblyDir, pluginContext.ContentDir,
                jumpListRecentFileRetriever);

            // Register CustomTitleRetreiver as IDocumentRetreiver to use by the core.
            serviceRegistry.RegisterInstance<ManicTime.Client.Tracker.EventTracking.Publishers.
                ApplicationTracking.IDocumentRetreiver>(customTitleRetreiver);

            // Move the user's rules file from the data dir to the local rules file path
            TryCopyFile(Path.Combine(appSettingsSnapshot.DataDir(), "jumplistrules.txt"),
                customTitleRetreiver.GetLocalRulesFilePath());

            // Create the local rules file with the default rules if it does not exist
            TryCreateDefaultFile(customTitleRetreiver.GetLocalRulesFilePath());

            // Subscribe to app settings change
            appSettingsSubscription = appSettings.SafeSubscribe(ApplyJumpListRuleFilesEnabled);

            ApplyJumpListRuleFilesEnabled(appSettingsSnapshot);
        }

        private void ApplyJumpListRuleFilesEnabled(IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            bool jumpListRuleFilesEnabled = appSettingsSnapshot.Get<bool?>("CustomTitle.JumpListRuleFilesEnabled") ??
                                            false;
            jumpListRecentFileRetriever.SetIsEnabled(jumpListRuleFilesEnabled);
        }


        private void TryCopyFile(string repoFilePath, string localFilePath)
        {
            try
            {
                if (!File.Exists(repoFilePath))
                {
                    return;
                }

                var content = File.ReadAllText(repoFilePath);

                // If the shared file holds only the default rules, remove it
                if (content == Resource.DefaultContent)
                {
                    File.Delete(repoFilePath);
                    return;
                }


                // We cannot copy the file parallel from more manictime instances
                // To avoid collision use the operating system to handle the coping
                // One will fail but we don't need to care about
                if (!File.Exists(localFilePath))
                {
                    CreateDirectories(localFilePath);
                    // Move the user file from user profile
                    File.Move(repoFilePath, localFilePath);
                }
                else
                {
                    // If the local file holds only the default rules, replace it
                    if (File.ReadAllText(localFilePath) == Resource.DefaultContent)
                    {
                        File.Delete(localFilePath);
                        File.Move(repoFilePath, localFilePath);
                    }
                }
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }
        }

        private void TryCreateDefaultFile(string localFilePath)
        {
            try
            {
                if (!File.Exists(localFilePath))
                {
                    CreateDirectories(localFilePath);
                    File.WriteAllText(localFilePath, Resource.DefaultContent);
                    ApplicationLog.WriteInfo("CustomTitle alapértelmezett jumplist rules fájl létrehozva ide: {0}",
                        localFilePath);
                }
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }
        }

        private static void CreateDirectories(string fullname)
        {
            var directory = Path.GetDirectoryName(fullname);
            if (directory is not null)
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
        }

        public void Dispose()
        {
            appSettingsSubscription?.Dispose();
            customTitleRetreiver.Dispose();
        }
    }
}
