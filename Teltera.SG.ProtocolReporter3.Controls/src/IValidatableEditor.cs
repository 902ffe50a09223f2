/*
 * Contract with a single method, TriggerValidation, that editors implement.
 */
namespace Teltera.SG.ProtocolReporter3.Controls
{
    public interface IValidatableEditor
    {
        void TriggerValidation();
    }
}
