/*
 * Gives the default-date rule for a submission article: 3.a allows a date, 3.b, 3.c and 3.e
 * require one, and 3.d uses the same date as its entries. Any other article returns null.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    public class DefaultDateConfigurationFactory : IDefaultDateConfigurationFactory
    {
        public DefaultDateConfiguration? CreateConfiguration(string apArticle)
        {
            DefaultDateConfiguration? dateConfig = null;

            switch (apArticle)
            {
                case "3.a":
                    dateConfig = new DefaultDateConfiguration
                    {
                        DateType = DefaultDateType.AsOf
                    };
                    break;
                // 3.b names both 3.a and itself as its submission article codes.
                case "3.b":
                    dateConfig = new DefaultDateConfiguration
                    {
                        DateType = DefaultDateType.Annual,
                        SubmissionArticleCodes = new string[] { "3.a", "3.b" }
                    };
                    break;
                // Each of these lists "3.a" together with its own code; for example, "3.e" gives {
                // "3.a", "3.e" }.
                case "3.c":
                case "3.e":
                    dateConfig = new DefaultDateConfiguration
                    {
                        DateType = DefaultDateType.Annual,
                        SubmissionArticleCodes = new string[] { "3.a", apArticle }
                    };
                    break;
                // 3.d lists only its own code.
                case "3.d":
                    dateConfig = new DefaultDateConfiguration
                    {
                        DateType = DefaultDateType.Quarterly,
                        SubmissionArticleCodes = new string[] { apArticle }
                    };
                    break;
            }

            return dateConfig;
        }
    }
}
