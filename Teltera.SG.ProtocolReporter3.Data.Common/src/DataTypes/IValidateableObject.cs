namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    /// <summary>
    /// An object that can tell whether its own values are complete.
    /// </summary>
    public interface IValidateableObject
    {
        bool IsValid();
    }
}
