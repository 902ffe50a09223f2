namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Lookups
{
    /// <summary>
    /// The lookup file tables for the Russian agency lookup file. The template has no Russian list
    /// texts, so it hands out the same tables as ModelAPLookupFileTableFactory.
    /// </summary>
    public abstract class ModelAPRussianLookupFileTableFactory : ModelAPLookupFileTableFactory
    {
    }
}
