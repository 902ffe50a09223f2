/*
 * Loads lookup data into the tables registered earlier, through a loader built from the
 * application data folder, the lookup manager and the settings. The loader's per-file results are
 * then turned into warnings that are queued for the user.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Resources;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    class LoadLookupDataTask : StartupTask
    {
        public override string Caption
        {
            get { return InitSteps.LoadLookupData; }
        }

        public override void DoWork(StartupContext ctx)
        {
            LookupLoader.Initialize(
                ctx.ApplicationDataFolder,
                LookupManager.Current,
                SettingsManager.Current);

            LookupLoader.Current.Load();

            // The agency file is the only one whose absence is reported. A missing state or
            // contributor file is silent; those files give a warning only when present but not
            // loaded.
            if (!LookupLoader.Current.WasAgencyFileInstalled)
            {
                QueueMessage(FormLabels.AgencyLookupFileMissingWarning);
            }
            else if (!LookupLoader.Current.WasAgencyFileLoaded)
            {
                QueueMessage(FormLabels.AgencyLookupLoadFailedWarning);
            }

            if (LookupLoader.Current.WasStateFileInstalled && !LookupLoader.Current.WasStateFileLoaded)
            {
                QueueMessage(FormLabels.StateLookupLoadFailedWarning);
            }

            if (LookupLoader.Current.WasContributorFileInstalled && !LookupLoader.Current.WasContributorFileLoaded)
            {
                QueueMessage(FormLabels.ContributorLookupLoadFailedWarning);
            }

            // For the internal lookup file, the warning also carries the loader's backup path for
            // that data.
            if (LookupLoader.Current.IsInternalLookupFileExist() 
                && !LookupLoader.Current.WasInternalFileLoaded)
            {
                QueueMessage(
                    string.Format(
                        FormLabels.InternalLookupLoadFailedWarning,
                        LookupLoader.Current.InternalLookupDataBackupPath));
            }
        }
    }
}
