/*
 * Defines one declaration template as a plug-in by deriving from DataTemplatePluginBase and
 * filling in the template-specific pieces. The constructor wires up the template's identity,
 * object factories, editor configuration, help, validator and reports. The overrides then supply
 * its lookup structures, its default and Russian lookup file tables, and its search analyzers. A
 * post-update hook clears certain production and usage figures on specific entry types. The base
 * class decides when these overrides run; this class only returns fresh lists or objects each time
 * it is asked.
 */
using System.Collections.Generic;
using System.Reflection;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Help;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    using Common.Templates;
    using Common.Lookups;
    using Common.Search;

    using Validation;

    /// <summary>
    /// ModelAPDataTemplate: A container for the Model Additional Protocol Data Template Info
    /// </summary>
    public class ModelAPDataTemplate : DataTemplatePluginBase
    {

        #region "PUBLIC: Model Additional Protocol DataTemplateInfo"

        #region INITIALISATION

        /// <summary>
        /// Template code
        /// </summary>
        public const string TemplateCode = "ModelAP";

        /// <summary>
        /// Initialise the Data Plugin
        /// </summary>
        public ModelAPDataTemplate()
        {
            // Identifies the template by TemplateCode, a display name and a manifest resource path
            // for the logo image. The interpolated string has no placeholders, so it is a fixed
            // text.
            this.Info = new DataTemplateInfo(TemplateCode, $"Model Additional Protocol", "Teltera.SG.ProtocolReporter3.Data.ModelAP.teltera-logo.jpg");
            // Both object factories and the validator receive this instance. They are created
            // after Info is assigned, so Info is already set if they read it during construction.
            this.ObjectFactory = new ModelAPObjectFactory(this);
            this.LegacyDataObjectFactory = new ModelAPLegacyDataObjectFactory(this);
            this.InterfaceComponentFactory = new ModelAPInterfaceComponentFactory();
            // The component configuration combines a submission service and an entry service, each
            // built from its own configuration factories, so editor layout for submissions, dates
            // and entry columns is supplied in one object.
            this.ComponentConfiguration = new ModelAPComponentConfiguration(new SubmissionService( new SubmissionEditorConfigurationFactory(), new DefaultDateConfigurationFactory()), new EntryService(new EntryEditorColumnsFactory()));
            this.HelpService = new HelpService(new ModelAPComponentHelpFactory());
            this.TemplateValidator = new ModelAPValidator(this);
            // Takes the name, including the version, of the assembly that contains this class,
            // which is the plug-in's own assembly rather than the host's.
            this.PluginAssembly = Assembly.GetAssembly(typeof(ModelAPDataTemplate)).GetName();
            this.ReportConfiguration = new ModelAPReports();

        }
        #endregion


        #region METHOD: RegisterLookupTables

        /// <summary>
        /// Hands the full set of lookup structures to the base overload in one call; the list is
        /// rebuilt on each call.
        /// </summary>
        public override void RegisterLookupTables()
        {
            // Site names come from the shared LookupStructureFactory, while every other structure
            // comes from the template's own factory. Site names therefore have a structure here
            // but no entry in either file-table list below.
            base.RegisterLookupTables(new List<LookupStructure>()
            { 
                LookupStructureFactory.CreateSiteNames(),
                ModelAPLookupStructureFactory.CreateFuelCycleStages2a1(),
                ModelAPLookupStructureFactory.CreateFuelCycleStages2a10(),
                ModelAPLookupStructureFactory.CreateFuelCycleStages2b1(),
                ModelAPLookupStructureFactory.CreateUnitOfQuantityNuclearMaterial(),
                ModelAPLookupStructureFactory.CreateAnnexI(),
                ModelAPLookupStructureFactory.CreateAnnexII(),
                ModelAPLookupStructureFactory.CreateMinePlantOperations(),
                ModelAPLookupStructureFactory.CreateStateTotalOperations(),
                ModelAPLookupStructureFactory.CreateOperationStatuses(),
                ModelAPLookupStructureFactory.CreateIntendedUseCodes(),
                ModelAPLookupStructureFactory.CreateIntendedUseCodesExemptions(),
                ModelAPLookupStructureFactory.CreateExemptions(),
                ModelAPLookupStructureFactory.CreateMaterials(),
                ModelAPLookupStructureFactory.CreateMaterialDeclarability(),
                ModelAPLookupStructureFactory.CreateChemicalCompositions(),
                ModelAPLookupStructureFactory.CreateUnitOfQuantityManufacturing(),
                ModelAPLookupStructureFactory.CreateUnitOfArea(),
                ModelAPLookupStructureFactory.CreateDeclarationTypes()
            });
        }

        #endregion


        #region METHOD: CreateLookupFileTables

        /// <summary>
        /// Returns the default set of lookup file tables as a new list each time. Its order follows
        /// the structure list above, without site names.
        /// </summary>
        public override IEnumerable<LookupFileTable> CreateLookupFileTables()
        {
            return new List<LookupFileTable>() 
            {
                ModelAPLookupFileTableFactory.CreateFuelCycleStages2a1(),
                ModelAPLookupFileTableFactory.CreateFuelCycleStages2a10(),
                ModelAPLookupFileTableFactory.CreateFuelCycleStages2b1(),
                ModelAPLookupFileTableFactory.CreateUnitOfQuantityNuclearMaterial(),
                ModelAPLookupFileTableFactory.CreateAnnexI(),
                ModelAPLookupFileTableFactory.CreateAnnexII(),
                ModelAPLookupFileTableFactory.CreateMinePlantOperations(),
                ModelAPLookupFileTableFactory.CreateStateTotalOperations(),
                ModelAPLookupFileTableFactory.CreateOperationStatuses(),
                ModelAPLookupFileTableFactory.CreateIntendedUseCodes(),
                ModelAPLookupFileTableFactory.CreateIntendedUseCodesExemptions(),
                ModelAPLookupFileTableFactory.CreateExemptions(),
                ModelAPLookupFileTableFactory.CreateMaterials(),
                ModelAPLookupFileTableFactory.CreateMaterialDeclarability(),
                ModelAPLookupFileTableFactory.CreateChemicalCompositions(),
                ModelAPLookupFileTableFactory.CreateUnitOfQuantityManufacturing(),
                ModelAPLookupFileTableFactory.CreateUnitOfArea(),
                ModelAPLookupFileTableFactory.CreateDeclarationType()
            };
        }

        #endregion

        #region METHOD: CreateRussianLookupFileTables

        /// <summary>
        /// Mirrors CreateLookupFileTables entry for entry, in the same order, but draws every table
        /// from the Russian factory. This gives a parallel language set for the same lookups.
        /// </summary>
        public override IEnumerable<LookupFileTable> CreateRussianLookupFileTables()
        {
            return new List<LookupFileTable>() 
            {
                ModelAPRussianLookupFileTableFactory.CreateFuelCycleStages2a1(),
                ModelAPRussianLookupFileTableFactory.CreateFuelCycleStages2a10(),
                ModelAPRussianLookupFileTableFactory.CreateFuelCycleStages2b1(),
                ModelAPRussianLookupFileTableFactory.CreateUnitOfQuantityNuclearMaterial(),
                ModelAPRussianLookupFileTableFactory.CreateAnnexI(),
                ModelAPRussianLookupFileTableFactory.CreateAnnexII(),
                ModelAPRussianLookupFileTableFactory.CreateMinePlantOperations(),
                ModelAPRussianLookupFileTableFactory.CreateStateTotalOperations(),
                ModelAPRussianLookupFileTableFactory.CreateOperationStatuses(),
                ModelAPRussianLookupFileTableFactory.CreateIntendedUseCodes(),
                ModelAPRussianLookupFileTableFactory.CreateIntendedUseCodesExemptions(),
                ModelAPRussianLookupFileTableFactory.CreateExemptions(),
                ModelAPRussianLookupFileTableFactory.CreateMaterials(),
                ModelAPRussianLookupFileTableFactory.CreateMaterialDeclarability(),
                ModelAPRussianLookupFileTableFactory.CreateChemicalCompositions(),
                ModelAPRussianLookupFileTableFactory.CreateUnitOfQuantityManufacturing(),
                ModelAPRussianLookupFileTableFactory.CreateUnitOfArea(),
                ModelAPRussianLookupFileTableFactory.CreateDeclarationType()
            };
        }

        #endregion


        #region METHOD: CreateSearchAnalyzers

        /// <summary>
        /// Delegates entirely to the template's analyzer factory. Whatever fields it returns are
        /// the ones the search can analyze for this template.
        /// </summary>
        public override IEnumerable<FieldAnalyzer> CreateSearchAnalyzers()
        {
            return ModelAPSearchAnalysersFactory.CreateSearchAnalyzers();
        }

        #endregion


        #region METHOD: FinalizeUpdateEntry

        /// <summary>
        /// Runs on an entry after it has been updated and clears one value according to the entry's
        /// concrete type. Only the first matching branch runs. A null entry, or an entry that
        /// matches none of the three types, is left unchanged, because the is tests return false
        /// for them.
        /// </summary>
        public override void FinalizeUpdateEntry(Common.DataTypes.PR3Entry entry)
        {
            // Entry2a5StateTotal is tested before Entry2a5MinePlant. An entry that passed both
            // tests would only take this branch, although both branches clear the same property.
            if (entry is Entry2a5StateTotal)
            {
                var entry2A5 = entry as Entry2a5StateTotal;
                if (entry2A5 != null)
                {
                    // Sets the current-year production figure to null, so a value of zero is not
                    // stored in its place.
                    entry2A5.ActualCurrentYearProduction = null;
                }
            }
            else if (entry is Entry2a5MinePlant)
            {
                var entry2A5 = entry as Entry2a5MinePlant;
                if (entry2A5 != null)
                {
                    entry2A5.ActualCurrentYearProduction = null;
                }
            }
            else if (entry is Entry2a4)
            {
                var entry2A4 = entry as Entry2a4;
                if (entry2A4 != null)
                {
                    // For Entry2a4 the cleared value is ExtentUsed rather than a production
                    // figure, and no other field of the entry is touched.
                    entry2A4.ExtentUsed = null;
                }
            }
        }

        #endregion

        #endregion
    }

}
