/*
 * Builds the help content from the assemblies LoadHelpTask gathered and hands the compiler to the
 * help viewer, which cannot open before this.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.Help;
using Teltera.SG.ProtocolReporter3.Resources;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    class BuildHelpTask : StartupTask
    {
        public override string Caption
        {
            get { return InitSteps.LoadingHelp; }
        }

        public override void DoWork(StartupContext ctx)
        {
            HelpCompiler.Current.BuildContent();
            // Frees the build data and sets up the page builder GetTopicUrl needs, also when no
            // build was necessary.
            HelpCompiler.Current.PostBuildCleanup();

            HelpViewer.Initialize(HelpCompiler.Current);
        }
    }
}
