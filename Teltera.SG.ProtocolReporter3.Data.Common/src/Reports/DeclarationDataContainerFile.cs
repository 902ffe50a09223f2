/*
 * Adds subreport elements to a loaded RDLC report definition. ApplySubreports keeps only the
 * detail subreports whose DetailType matches this container's. When the base class later loads the
 * report, ModifyReportContents finds the rectangle named DetailContainer and appends one Subreport
 * element for each kept entry. Each subreport gets the row's InternalID and is hidden unless the
 * row's template code and article match its own. ApplySubreports must be called before the report
 * is loaded, or nothing is added.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Reports
{
    public class DeclarationDataContainerFile : SubreportFile
    {
        /// <summary>
        /// Height in inches for each subreport. Because it is formatted with InvariantCulture, it
        /// is written as 0.001in.
        /// </summary>
        private const float subreportHeight = 0.001F;
        /// <summary>
        /// Fallback width used when the container rectangle has no Width element; it is written as
        /// 6in.
        /// </summary>
        private const decimal defaultSubreportWidth = 6M;
       
        public DeclarationDetailType DetailType { get; set; }

        public DeclarationDataContainerFile(string name, Assembly assembly, string embeddedResourcePath, DeclarationDetailType detailType, Type resourceFile = null) 
            :base (name, assembly, embeddedResourcePath, resourceFile) 
        {
            DetailType = detailType;
        }

        private IEnumerable<DeclarationDataDetailsSubreportFile> _subreports;
        public void ApplySubreports(IEnumerable<DeclarationDataDetailsSubreportFile> subreports)
        {
            // ToList takes a snapshot of the filtered list, so later changes to the source
            // sequence have no effect. A null argument throws.
            _subreports = subreports.Where(sr => sr.DetailType == DetailType).ToList();
        }

        protected override void ModifyReportContents(XDocument rdlc) {
            base.ModifyReportContents(rdlc);

            // If ApplySubreports was never called or nothing matched, the RDLC is left as the base
            // class produced it.
            if(_subreports == null || _subreports.Count() == 0) 
                return;

            // Submission maps to SubmissionID, Declaration to DeclarationID, and any other type to
            // EntryID. Each subreport receives InternalID under this parameter name.
            var subreportParameterName = DetailType == DeclarationDetailType.Submission ? "SubmissionID" :
                                        DetailType == DeclarationDetailType.Declaration ? "DeclarationID" : "EntryID";
            // Only the first rectangle named DetailContainer receives subreports. If there is
            // none, the report is left unchanged.
            var detail = rdlc.Descendants(GetXName("Rectangle"))
                .Where(elm => elm.Attribute("Name") != null && elm.Attribute("Name").Value == "DetailContainer")
                .FirstOrDefault();

            if(detail == null)
                return;

            var container = detail.Element(GetXName("ReportItems"));
            // If the rectangle has no ReportItems list, one is created so the new subreports have
            // a parent.
            if(container == null) {
                container = new XElement(GetXName("ReportItems"));
                detail.Add(container);
            }

            // top is not advanced inside the loop, so every subreport is placed at the same
            // position. The Hidden expression decides which one shows for each row.
            float top = 0F;
            foreach(var subreport in _subreports) {
                AddSubreport(container, subreport.Name, subreportParameterName, top, subreport.DataTemplate, subreport.APArticle);
            }
        }

        /// <summary>
        /// Uses the Width of the element that owns the ReportItems list, copied with its unit as
        /// written. If that is missing or blank, it falls back to 6in.
        /// </summary>
        protected string GetSubreportWidth(XElement container) {
            var containerRectangle = container.Parent;
            if(containerRectangle != null) {
                var widthElement = containerRectangle.Element(GetXName("Width"));
                if(widthElement != null && !string.IsNullOrWhiteSpace(widthElement.Value)) {
                    return widthElement.Value;
                }
            }
            return defaultSubreportWidth + "in";
        }

        protected void AddSubreport(XElement container, string subreportName, string parameterName, float top, string dataTemplate, string apArticle) {
            var subreportWidth = GetSubreportWidth(container);

            // InvariantCulture keeps a decimal point in Top and Height whatever the locale. The
            // Name joins the container name and the subreport name, so Decl and Art5 give
            // Decl_Art5Subreport. Hidden is true when the row's DataTemplateCode or APArticle
            // differs from the values given here.
            var subreport = XElement.Parse(
                string.Format(CultureInfo.InvariantCulture,
                    @"
					<Subreport Name=""{0}_{1}Subreport"" xmlns=""http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition"">
					  <ReportName>{1}</ReportName>
					  <Parameters>
						<Parameter Name=""{2}"">
						  <Value>=Fields!InternalID.Value</Value>
						</Parameter>
						<Parameter Name=""IsInternal"">
							<Value>=Parameters!IsInternal.Value</Value>
						</Parameter>
					  </Parameters>
					  <Top>{3}in</Top>
					  <Left>0in</Left>
					  <Height>{4}in</Height>
					  <Width>{5}</Width>
					  <Visibility>
					    <Hidden>=Fields!DataTemplateCode.Value &lt;&gt; ""{6}"" OR Fields!APArticle.Value &lt;&gt; ""{7}""</Hidden>
					  </Visibility>
					  <ZIndex>3</ZIndex>
					  <Style>
						<Border>
						  <Style>None</Style>
						</Border>
					  </Style>
					</Subreport>",
                    Name, subreportName, parameterName, top, subreportHeight, subreportWidth, dataTemplate, apArticle
                )
            );
            container.Add(subreport);
        }
    }
}
