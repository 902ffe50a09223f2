namespace Teltera.SG.ProtocolReporter3.Controls.Reports
{
    /// <summary>
    /// The orders a declaration data report can sort its articles' entries in (the SortOrder report parameter).
    /// </summary>
    public enum ArticleElementDataSortField
    {
        Numbering,
        APArticle,
        ObjectTitle,
        LocalID,
        State,
        ReportingPeriodStart
    }
}
