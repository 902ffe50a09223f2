/*
 * Does no work in DoWork. In FollowupUI it shows the initial settings dialog, owned by the splash
 * screen, when the settings say that step was never completed.
 */
using Teltera.SG.ProtocolReporter3.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    /// <summary>
    /// Controls the settings that are fixed after the initial startup.
    /// This will only be run once on initial startup.
    /// </summary>
    class PromptForInitialSettingsTask : StartupTask
    {
        public override string Caption => string.Empty;

        public override void DoWork(StartupContext ctx)
        {
        }

        public override void FollowupUI(StartupContext ctx)
        {
            base.FollowupUI(ctx);

            // HasSetInitialSettings is the only guard, so once it is true, later starts skip the
            // dialog.
            if (!SettingsManager.Current.HasSetInitialSettings)
            {
                WindowHelpers.ShowDialog(new InitialSettings(), ctx.SplashScreen);
            }
        }
    }
}
