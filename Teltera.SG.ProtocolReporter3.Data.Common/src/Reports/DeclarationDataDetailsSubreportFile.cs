/*
 * Describes one detail subreport, with the template code, article and detail type that
 * DeclarationDataContainerFile uses to select it and build its visibility condition.
 */
using System;
using System.Reflection;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Reports
{
    public class DeclarationDataDetailsSubreportFile : SubreportFile
    {
        public string DataTemplate { get; set; }
        public string APArticle { get; set; }
        /// <summary>
        /// ApplySubreports compares this with the container's DetailType, and a subreport that
        /// doesn't match is never embedded.
        /// </summary>
        public DeclarationDetailType DetailType { get; set; }

        public DeclarationDataDetailsSubreportFile(string name, Assembly assembly, string embeddedResourcePath, string dataTemplate, string apArticle, DeclarationDetailType detailType, Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, resourceFile)
        {
            DataTemplate = dataTemplate;
            APArticle = apArticle;
            DetailType = detailType;
        }
    }
}
