/*
 * Appends a lookup-settings section to a report definition (RDLC XML) and supplies the data that
 * section binds to. The constructor snapshots the general and per-template lookup tables from
 * LookupManager.Current, removes the previous-source column and renames the source column. When
 * the report contents are modified, it adds a local data source and then, per template, a heading
 * textbox plus, per table, a DataSet and a rectangle holding a title and a tablix. Each new item
 * is placed below the current bottom item, so items stack in the order they are added. GetDataSets
 * builds the same names as the DataSets, so bound data matches the definition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using System.Reflection;

namespace Teltera.SG.ProtocolReporter3.Controls.Reports
{
	public class SettingsReportFile : ReportFile
	{
		/// <summary>
		/// Column title plus a relative width weight, used to share the tablix width among columns.
		/// </summary>
		private class ColumnBuilder
		{
			public string Title;
			/// <summary>
			/// Weight is ShortColumnWidth (0.3) for names in ShortColumns, otherwise 1.
			/// </summary>
			public decimal WidthModifier;
		}

		private static readonly decimal marginY = 0.25m;
		/// <summary>
		/// Gap added above each table block in RenderTable.
		/// </summary>
		private static readonly decimal titleHeight = 0.25m;
		/// <summary>
		/// The source column is renamed to this so its header reads "Lookup File" and its field
		/// name becomes "Lookup_File".
		/// </summary>
		private const string SOURCE_FIELD_RENAME = "Lookup File";
		private static readonly decimal ShortColumnWidth = 0.3m;
		/// <summary>
		/// Columns with these exact names get the narrow weight.
		/// </summary>
		private readonly string[] ShortColumns = new string[]
                {
                    "Code",
                    "Value",
                    "Number",
                    "Parent"
                };

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="SettingsReportFile"/> class.
		/// </summary>
		public SettingsReportFile(Assembly assembly, string embeddedResourcePath, Type resourceFile = null) :
			base(assembly, embeddedResourcePath, resourceFile)
		{
			// LookupData is a snapshot taken here; later changes in LookupManager are not
			// reflected in this report.
			CollectLookupData();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Order matters: the body must already hold the base content so the new section is
		/// positioned below it, and the data source must exist for the DataSets HandleTables
		/// creates to reference.
		/// </summary>
		protected override void ModifyReportContents(XDocument rdlc)
		{
			base.ModifyReportContents(rdlc);

			//SG 465 - Add empty data source for dynamically creating our data
			AddDataSource(rdlc);

			//SG 465 - Report the lookup tables
			HandleTables(rdlc);
		}

		/// <summary>
		/// Yields one ReportData per table per template, named as CreateDataSet names them, e.g.
		/// template "Site A/B" with table ID "Codes" gives "Dynamic__Site_A_B__Codes", and the
		/// empty key gives "Dynamic__ALL_TEMPLATES__Codes".
		/// </summary>
		public IEnumerable<ReportData> GetDataSets()
		{
			var ret = new List<ReportData>();

			foreach (var set in LookupData)
			{
				foreach (var tableSet in set.Value)
				{
					ret.Add(new ReportData(GetValidName(set.Key, tableSet.ID), tableSet.Data));
				}
			}

			return ret;
		}

		#endregion

		#region Properties

		public Dictionary<string, LookupTableCollection> LookupData { get; private set; }

		#endregion

		#region Helper Methods

		/// <summary>
		/// SG 465
		/// Go through the lookup managers data, make local copy, and start updating dates for the report.
		/// </summary>
		private void CollectLookupData()
		{
			LookupData = new Dictionary<string, LookupTableCollection>();
			// The empty-string key holds the data not tied to a template; naming helpers map it to
			// ALL_TEMPLATES and GENERAL_TEMPLATE.
			LookupData.Add(String.Empty, LookupManager.Current.Data.Copy());

			foreach (var set in LookupManager.Current.DataByTemplate)
			{
				// Dictionary.Add throws ArgumentException if DataByTemplate has an empty-string
				// key, since that key is already taken above.
				LookupData.Add(set.Key, set.Value.Copy());
			}

			//This next line is to strip off overridden lookup values (display only what we have in the tables)
			//Also... holy cow is this ugly.
			foreach (var set in LookupData.Values)
			{
				foreach(LookupTable ltable in set)
				{
					// The column edits below act on the collections returned by Copy, not on
					// LookupManager.Current directly.
					if (ltable.Data.Columns.Contains("__PREVIOUS_SOURCE__"))
					{
						ltable.Data.Columns.Remove("__PREVIOUS_SOURCE__");
					}

					if (ltable.Data.Columns.Contains("__SOURCE__"))
					{
						// Renaming keeps the source values in the dataset under the name
						// RenderTable puts in the last column.
						ltable.Data.Columns["__SOURCE__"].ColumnName = SOURCE_FIELD_RENAME;
					}
				}
			}
		}

		/// <summary>
		/// Every DataSet from CreateDataSet points at the name LookupData_DataSource; the template
		/// must already contain a DataSources element or Add throws NullReferenceException.
		/// </summary>
		private void AddDataSource(XDocument xml)
		{
			var dataSources = xml.Root.Element(GetXName("DataSources"));

			var newds = new XElement(GetXName("DataSource"));
			newds.SetAttributeValue("Name", "LookupData_DataSource");
			var newProps = new XElement(GetXName("ConnectionProperties"));
			var newDataProvider = new XElement(GetXName("DataProvider"));
			newDataProvider.Value = "System.Data.DataSet";
			var newConnecitonString = new XElement(GetXName("ConnectString"));
			newConnecitonString.Value = "/* Local Connection */";

			newProps.Add(newDataProvider);
			newProps.Add(newConnecitonString);
			newds.Add(newProps);

			dataSources.Add(newds);
		}

		#endregion
		#region Create Reporting Stuff

		/// <summary>
		/// Replaces only spaces, slashes and hyphens with underscores, e.g. "Unit-Type/Code"
		/// becomes "Unit_Type_Code"; other characters pass through.
		/// </summary>
		private string GetValidName(string name)
		{
			return name.Replace(" ", "_").Replace("/","_").Replace("-","_");
		}

		private string GetValidName(string template, string tableName)
		{
			return $"Dynamic__{(!String.IsNullOrEmpty(template) ? this.GetValidName(template) : "ALL_TEMPLATES")}__{this.GetValidName(tableName)}";
		}

		/// <summary>
		/// Reads a measurement like "1.5in" by taking the leading digits and dots ("1.5") and
		/// parsing them invariantly; units are ignored, and any failure (null element, missing
		/// child, negative value, "1.2.3") yields 0.
		/// </summary>
		private decimal GetDecimalValue(XElement x, string name)
		{
			try
			{
				var topStr = Regex.Match(x.Element(GetXName(name)).Value, @"^[\.0-9]+").Groups[0].Value;
				return decimal.Parse(topStr, CultureInfo.InvariantCulture);
			}
			catch
			{
				return decimal.Zero;
			}
		}

		/// <summary>
		/// Returns Top plus Height of the body item with the largest Top, e.g. Top 1in and Height
		/// 0.5in give 1.5; an empty body makes top null, which GetDecimalValue turns into 0.
		/// </summary>
		private decimal GetMaxDesignElementTop(XDocument xml)
		{
			var top = xml.Root
				.Element(GetXName("Body"))
				.Element(GetXName("ReportItems"))
				.Elements()
				.Select(elm => elm)
				.OrderByDescending(elm => GetDecimalValue(elm, "Top"))
				.FirstOrDefault();

			var elmheight = GetDecimalValue(top, "Height");
			return GetDecimalValue(top, "Top") + elmheight;
		}

		/// <summary>
		/// Same calculation over the direct children of the given container, used to stack items
		/// inside the lookup rectangle.
		/// </summary>
		private decimal GetMaxDesignElementTop(XElement xml)
		{
			var top = xml
				.Elements()
				.OrderByDescending(elm => GetDecimalValue(elm, "Top"))
				.FirstOrDefault();

			var elmheight = GetDecimalValue(top, "Height");
			return GetDecimalValue(top, "Top") + elmheight;
		}

		/// <summary>
		/// tablixWidth must be set first because the rectangle, headings and tables all take their
		/// width from it.
		/// </summary>
		private void HandleTables(XDocument xml)
		{
			tablixWidth = GetDecimalValue(xml.Root, "Width");
			var dataSets = xml.Root.Element(GetXName("DataSets"));
			var topLevelRect = CreateContainingRectangle(xml);
			var items = topLevelRect.Element(GetXName("ReportItems"));

			foreach (var set in LookupData)
			{
				// StartTemplate reads the bottom before its element is added, so each heading sits
				// under whatever was added last.
				items.Add(StartTemplate(items, set.Key));
				// Tables within a template are ordered by display name; templates follow
				// dictionary order.
				foreach (var tableSet in set.Value.OrderBy(lt => lt.DisplayName))
				{
					dataSets.Add(CreateDataSet(tableSet.Data, set.Key, tableSet.ID));
					// The DataSet and the tablix share the name from GetValidName(template, ID),
					// which links them.
					items.Add(RenderTable(set.Key, tableSet, items));
				}
			}

			// Heights are filled only after all children exist; the body's height becomes the
			// bottom of the item with the largest Top, which is now the lookup rectangle.
			topLevelRect.Element(GetXName("Height")).Value = $"{GetMaxDesignElementTop(items).ToString(CultureInfo.InvariantCulture)}in";
			xml.Root.Element(GetXName("Body")).Element(GetXName("Height")).Value = $"{GetMaxDesignElementTop(xml).ToString(CultureInfo.InvariantCulture)}in";
		}

		/// <summary>
		/// Report width in inches (unit suffix ignored), shared by every generated element.
		/// </summary>
		private decimal tablixWidth = 0;

		/// <summary>
		/// Places the rectangle below the current body content; its Height stays empty until
		/// HandleTables fills it, and it is hidden unless the ShowHide parameter contains
		/// "LookupData" per the report's Code.ParameterContains.
		/// </summary>
		private XElement CreateContainingRectangle(XDocument xml)
		{
			var items = xml.Root.Element(GetXName("Body")).Element(GetXName("ReportItems"));
			var rect = XElement.Parse($@"<Rectangle Name=""LookupSettingsRectangle"" xmlns=""http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition"">
				<ReportItems />
				<KeepTogether>false</KeepTogether>
				<Top>{GetMaxDesignElementTop(xml).ToString(CultureInfo.InvariantCulture)}in</Top>
				<Left>0in</Left>
				<Height/>
				<Width>{tablixWidth.ToString(CultureInfo.InvariantCulture)}in</Width>
				<Style>
				  <Border>
					<Style>None</Style>
				  </Border>
				</Style>
				<Visibility>
				  <Hidden>=NOT Code.ParameterContains(Parameters!ShowHide, ""LookupData"")</Hidden>
				</Visibility>
			  </Rectangle>");

			items.Add(rect);

			return rect;
		}

		/// <summary>
		/// The container is read only to position the heading; display text comes from resources
		/// and is escaped for XML, while an empty or whitespace name yields the textbox name
		/// GENERAL_TEMPLATE_TextBox.
		/// </summary>
		private XElement StartTemplate(XElement xml, string templateName)
		{
			string display = !String.IsNullOrEmpty(templateName) ? String.Format(ReportResources.SpecificTemplate, templateName) : ReportResources.AllTemplates;
			return XElement.Parse($@"
	<Textbox Name=""{GetValidName(!String.IsNullOrWhiteSpace(templateName) ? templateName : "GENERAL_TEMPLATE")}_TextBox"" xmlns=""http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition"">
        <CanGrow>true</CanGrow>
        <KeepTogether>true</KeepTogether>
        <Paragraphs>
          <Paragraph>
            <TextRuns>
              <TextRun>
                <Value>{SecurityElement.Escape(display)}</Value>
                <Style>
                  <FontWeight>Bold</FontWeight>
				  <TextDecoration>Underline</TextDecoration>
                </Style>
              </TextRun>
            </TextRuns>
            <Style />
          </Paragraph>
        </Paragraphs>
        <Top>{GetMaxDesignElementTop(xml).ToString(CultureInfo.InvariantCulture)}in</Top>
        <Height>0.25in</Height>
        <Width>{tablixWidth.ToString(CultureInfo.InvariantCulture)}in</Width>
        <ZIndex>7</ZIndex>
        <Style>
          <Border>
            <Style>None</Style>
          </Border>
          <PaddingLeft>2pt</PaddingLeft>
          <PaddingRight>2pt</PaddingRight>
          <PaddingTop>2pt</PaddingTop>
          <PaddingBottom>2pt</PaddingBottom>
        </Style>
      </Textbox>");
		}

		/// <summary>
		/// One empty member per column; the count must match the TablixColumns and each row's cells
		/// or the tablix is invalid.
		/// </summary>
		private string GetTablixMembers(List<ColumnBuilder> cols)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < cols.Count; i++)
			{
				sb.AppendLine(@"<TablixMember />");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Widths are proportional: with width 8in and weights 0.3, 1 and 1 the sum is 2.3, unit is
		/// about 3.478in, giving about 1.043in, 3.478in and 3.478in; the sum is never zero because
		/// RenderTable always adds a weight-1 column.
		/// </summary>
		private string GetTablixColumnDefinition(List<ColumnBuilder> cols)
		{
			var unit = tablixWidth / cols.Sum(x => x.WidthModifier);

			var sb = new StringBuilder();
			foreach (var col in cols)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture, "<TablixColumn><Width>{0}in</Width></TablixColumn>\n", unit * col.WidthModifier);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Textbox names combine the tablix name and column index, keeping them unique across
		/// tables; titles are escaped.
		/// </summary>
		private string GetTablixHeaderRow(string tablixName, List<ColumnBuilder> cols)
		{
			var sb = new StringBuilder();

			for (int i = 0; i < cols.Count; i++)
			{
				var col = cols[i];
				sb.AppendFormat(@"
                <TablixCell>
                  <CellContents>
                    <Textbox Name=""{0}_Header{1}"">
                      <CanGrow>true</CanGrow>
                      <KeepTogether>true</KeepTogether>
                      <Paragraphs>
                        <Paragraph>
                          <TextRuns>
                            <TextRun>
                              <Value>{2}</Value>
                              <Style>
                                <FontWeight>Bold</FontWeight>
                              </Style>
                            </TextRun>
                          </TextRuns>
                          <Style />
                        </Paragraph>
                      </Paragraphs>
                      <Style>
                        <Border>
                          <Color>LightGrey</Color>
                          <Style>Solid</Style>
                        </Border>
                        <BackgroundColor>Silver</BackgroundColor>
                        <PaddingLeft>2pt</PaddingLeft>
                        <PaddingRight>2pt</PaddingRight>
                        <PaddingTop>2pt</PaddingTop>
                        <PaddingBottom>2pt</PaddingBottom>
                      </Style>
                    </Textbox>
                  </CellContents>
                </TablixCell>", tablixName, i, SecurityElement.Escape(col.Title));

			}

			return sb.ToString();
		}

		/// <summary>
		/// Each cell binds =Fields!Name.Value using the same GetValidName form that CreateDataSet
		/// gives the Field Name attributes.
		/// </summary>
		private string GetTablixDataRow(string tablixName, List<ColumnBuilder> cols)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < cols.Count; i++)
			{
				var col = cols[i];
				sb.AppendFormat(@"
            <TablixCell>
              <CellContents>
                <Textbox Name=""{0}_Value{1}"">
                  <CanGrow>true</CanGrow>
                  <KeepTogether>true</KeepTogether>
                  <Paragraphs>
                    <Paragraph>
                      <TextRuns>
                        <TextRun>
                          <Value>=Fields!{2}.Value</Value>
                          <Style />
                        </TextRun>
                      </TextRuns>
                      <Style />
                    </Paragraph>
                  </Paragraphs>
                  <Style>
                    <Border>
                      <Color>LightGrey</Color>
                      <Style>Solid</Style>
                    </Border>
                    <PaddingLeft>2pt</PaddingLeft>
                    <PaddingRight>2pt</PaddingRight>
                    <PaddingTop>2pt</PaddingTop>
                    <PaddingBottom>2pt</PaddingBottom>
                  </Style>
                </Textbox>
              </CellContents>
            </TablixCell>", tablixName, i, GetValidName(col.Title));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds a rectangle titleHeight below the container's current bottom, e.g. bottom 2in
		/// gives Top 2.25in, holding a "LOOKUP:" title at 0in and the tablix at 0.35in.
		/// </summary>
		private XElement RenderTable(string template, LookupTable lt, XElement xml)
		{
			var ypos = GetMaxDesignElementTop(xml);
			ypos += titleHeight;
			var newRect = XElement.Parse($@"
<Rectangle Name=""{GetValidName(template, lt.ID)}_Header_Rectangle"" xmlns=""http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition"">
				<KeepTogether>true</KeepTogether>
				<Top>{ypos.ToString(CultureInfo.InvariantCulture)}in</Top>
				<Left>0in</Left>
				<Height>0.85in</Height>
				<Width>{tablixWidth.ToString(CultureInfo.InvariantCulture)}in</Width>
				<Style>
				  <Border>
					<Style>None</Style>
				  </Border>
				</Style>
<ReportItems>
      <Textbox Name=""{GetValidName(template, lt.ID)}_TextBox"">
        <CanGrow>true</CanGrow>
        <KeepTogether>true</KeepTogether>
        <Paragraphs>
          <Paragraph>
            <TextRuns>
              <TextRun>
                <Value>LOOKUP: {SecurityElement.Escape(lt.DisplayName)}</Value>
                <Style>
                  <FontWeight>Bold</FontWeight>
                </Style>
              </TextRun>
            </TextRuns>
            <Style />
          </Paragraph>
        </Paragraphs>
        <Top>0in</Top>
        <Height>0.25in</Height>
        <Width>{tablixWidth.ToString(CultureInfo.InvariantCulture)}in</Width>
        <ZIndex>7</ZIndex>
        <Style>
          <Border>
            <Style>None</Style>
          </Border>
          <PaddingLeft>2pt</PaddingLeft>
          <PaddingRight>2pt</PaddingRight>
          <PaddingTop>2pt</PaddingTop>
          <PaddingBottom>2pt</PaddingBottom>
        </Style>
      </Textbox>
</ReportItems>
</Rectangle>");



			// Columns follow the DataTable's order, skipping the renamed source column so it can
			// be placed last.
			var columns = new List<ColumnBuilder>();
			foreach (DataColumn dt in lt.Data.Columns)
			{
				if (dt.ColumnName == SOURCE_FIELD_RENAME) continue;

				columns.Add(new ColumnBuilder
				{
					Title = dt.ColumnName,
					WidthModifier = ShortColumns.Contains(dt.ColumnName) ? ShortColumnWidth : 1
				});
			}

			// Added for every table, whether or not it had a source column.
			columns.Add(new ColumnBuilder {Title = SOURCE_FIELD_RENAME, WidthModifier = 1});

			// The first row member repeats the header on each page; the details group yields one
			// row per data row, and DataSetName ties the tablix to its DataSet.
			var xtable = XElement.Parse($@"
     <Tablix Name=""{GetValidName(template, lt.ID)}_Tablix"" xmlns=""http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition"">
        <TablixBody>
          <TablixColumns>
                {GetTablixColumnDefinition(columns)}
          </TablixColumns>
          <TablixRows>
            <TablixRow>
              <Height>0.25in</Height>
              <TablixCells>
                {GetTablixHeaderRow(GetValidName(template, lt.ID), columns)}
              </TablixCells>
            </TablixRow>
            <TablixRow>
              <Height>0.25in</Height>
              <TablixCells>
                {GetTablixDataRow(GetValidName(template, lt.ID), columns)}
              </TablixCells>
            </TablixRow>
          </TablixRows>
        </TablixBody>
        <TablixColumnHierarchy>
          <TablixMembers>
            {GetTablixMembers(columns)}
          </TablixMembers>
        </TablixColumnHierarchy>
        <TablixRowHierarchy>
          <TablixMembers>
            <TablixMember>
              <KeepWithGroup>After</KeepWithGroup>
			  <RepeatOnNewPage>true</RepeatOnNewPage>
            </TablixMember>
            <TablixMember>
              <Group Name=""{GetValidName(template, lt.ID)}_Details"" />
            </TablixMember>
          </TablixMembers>
        </TablixRowHierarchy>
        <RepeatColumnHeaders>true</RepeatColumnHeaders>
		<RepeatRowHeaders>true</RepeatRowHeaders>
        <KeepTogether>true</KeepTogether>
        <DataSetName>{GetValidName(template, lt.ID)}</DataSetName>
        <Top>0.35in</Top>
        <Height>0.5in</Height>
        <Width>{tablixWidth.ToString(CultureInfo.InvariantCulture)}in</Width>
        <ZIndex>9</ZIndex>
        <Style>
          <Border>
            <Style>None</Style>
          </Border>
        </Style>
      </Tablix>");

			// Renaming every element through GetXName puts the parsed fragments, including the
			// cells without an xmlns, into the namespace GetXName supplies.
			foreach (var e in newRect.DescendantsAndSelf()) e.Name = GetXName(e.Name.LocalName);
			foreach (var e in xtable.DescendantsAndSelf()) e.Name = GetXName(e.Name.LocalName);

			// The tablix's Top of 0.35in is relative to this rectangle, below its title textbox.
			newRect.Element(GetXName("ReportItems")).Add(xtable);
			return newRect;
		}

		/// <summary>
		/// Fields map the sanitized name used in expressions to the real column name, covering
		/// every column including the renamed source column.
		/// </summary>
		private XElement CreateDataSet(DataTable dt, string template, string tableName)
		{
			var realName = GetValidName(template, tableName);

			var newDs = new XElement(GetXName("DataSet"));
			newDs.SetAttributeValue("Name", realName);
			var newq = new XElement(GetXName("Query"));
			// Must match the data source name AddDataSource creates.
			newq.SetElementValue(GetXName("DataSourceName"), "LookupData_DataSource");
			newq.SetElementValue(GetXName("CommandText"), "/* Local Query */");
			var flds = new XElement(GetXName("Fields"));
			newDs.Add(newq);

			foreach (DataColumn col in dt.Columns)
			{
				var newf = new XElement(GetXName("Field"));
				newf.SetAttributeValue("Name", GetValidName(col.ColumnName));
				newf.SetElementValue(GetXName("DataField"), col.ColumnName);

				flds.Add(newf);
			}

			newDs.Add(flds);
			return newDs;
		}
		#endregion

	}
}
