using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Help;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
	/// <summary>
	/// This is a base class which defines the plugin entry point template.
	/// The instance of this class represents a plugin module and each plugin module has a unique Id issued by the TELTERA
	/// </summary>
	public abstract class DataTemplatePluginBase
    {
        private const string ARTICLE_3B = "3.b";
        private const string ARTICLE_GENERAL = "General";

        
        /// <summary>
        /// Gets the minimum version of the PR application which supports this template.
        /// Can be set by the plugin to indicate that it is not compatible with the current PR3 and must be updated.
        /// If not specified or set to its default value, it indicates compatibility within the same major version.
        /// For example, if the version of PR is 3.2.4.6 and this property is set to value lower than this, the plugin
        /// will be declared compatible
        /// </summary>
        public virtual System.Version MinimumPR3Version
        {
            get
            {
                return new Version("0.0.0.0");
            }
        }
        /// <summary>
        /// Performs registration tasks for lookup tables.
        /// </summary>
        public abstract void RegisterLookupTables();
        /// <summary>
        /// Generates the lookup table file instances.
        /// </summary>
        /// <returns>a collection of LookupFileTable instances</returns>
        public abstract IEnumerable<LookupFileTable> CreateLookupFileTables();
        /// <summary>
        /// Generates the Russian lookup table file instances.
        /// </summary>
        /// <returns>a collection of LookupFileTable instances</returns>
        public virtual IEnumerable<LookupFileTable> CreateRussianLookupFileTables()
        {
            return null;
        }
        /// <summary>
        /// Generates the search analyzer instances
        /// </summary>
        /// <returns>a collection of SearchAnalyzers for this plugin</returns>
        public abstract IEnumerable<FieldAnalyzer> CreateSearchAnalyzers();


        


        public virtual DateTime[] GetUpdateReportingPeriod(
            string submissionArticle, 
            DateTime lastReportingEndDate, 
            bool previousSubmissionInitial)
        {
            DateTime[] retVal = null;
            if (submissionArticle == ARTICLE_3B || submissionArticle == ARTICLE_GENERAL)
            {
                if(previousSubmissionInitial)
                {
                    var newStartDate = lastReportingEndDate.AddDays(1);
                    retVal = new DateTime[] { newStartDate, new DateTime(newStartDate.Year, 12, 31) };
                }
                else
                    retVal = new DateTime[] { new DateTime(lastReportingEndDate.Year + 1, 1, 1), new DateTime(lastReportingEndDate.Year + 1, 12, 31) };
            }

            return retVal;
        }

        public virtual void FinalizeUpdateEntry(PR3Entry entry)
        { }

        public virtual void FinalizeUpdateSubmission(PR3Submission submission)
        { }
        
        /// <summary>
        /// Gets the information about this DataTemplate/plugin
        /// </summary>
        public virtual DataTemplateInfo Info { get; protected set; }
        /// <summary>
        /// Gets the factory object which is responsible for creating instances of DataTypes objects as needed
        /// </summary>
        public virtual DataObjectFactoryBase ObjectFactory { get; protected set; }
        /// <summary>
        /// Gets the factory object which is responsible for creating instances of Legacy Import objects as needed
        /// </summary>
        public virtual LegacyDataObjectFactoryBase LegacyDataObjectFactory { get; protected set; }
        /// <summary>
        /// Gets the factory object which is responsible for creating user interface component instances
        /// </summary>
        public virtual InterfaceComponentFactoryBase InterfaceComponentFactory { get; protected set; }
        /// <summary>
        /// Gets the <c>ComponentConfigurationBase</c> which indicates various configuration settings
        /// </summary>
        public virtual ComponentConfigurationBase ComponentConfiguration { get; protected set; }
        /// <summary>
        /// Gets the help service for this data template
        /// </summary>
        public HelpService HelpService { get; protected set; }
        /// <summary>
        /// Gets the validator associated with this data template (if any)
        /// </summary>
        public virtual TemplateValidatorBase TemplateValidator { get; protected set; }
        /// <summary>
        /// Gets the plugin class that defines a component which provides report building capabilities
        /// </summary>
        public virtual ReportConfigurationBase ReportConfiguration { get; protected set; }
        /// <summary>
        /// Gets the AssemblyName of this plugin
        /// </summary>
        public virtual AssemblyName PluginAssembly { get; protected set; }
        
        #region Public Methods
        /// <summary>
        /// Registers the lookup tables
        /// </summary>
        /// <param name="list">the list to register</param>
        public void RegisterLookupTables(List<LookupStructure> list)
        {
            foreach (var item in list)
            {
                LookupManager.Current.RegisterLookupTable(item);
            }
        }
        #endregion
	}
}
