/*
 * Selects which file action DatabaseFileCommand.Execute performs.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Commands
{
    public enum DatabaseFileCommandMode
    {
        CreateAndSwitch = 0,
        Switch = 1,
        Backup = 2,
        Restore = 3
    }
}
