/*
 * Top-level record for a submission file, holding its name, key/value pairs as string tuples and
 * the nested declarations, which in turn hold entries. Both collections start empty, not null.
 */
using System;
using System.Collections.ObjectModel;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    public class LegacySubmission : IDeclarationData
    {
        public String InternalID { get; set; }

        public String APArticle { get; set; }
        public String FileName { get; set; }
        public ObservableCollection<Tuple<String, String>> SubmissionData { get; set; }
        public ObservableCollection<LegacyDeclaration> Declarations { get; set; }

        public LegacySubmission()
        {
            SubmissionData = new ObservableCollection<Tuple<string, string>>();
            Declarations = new ObservableCollection<LegacyDeclaration>();
        }
    }
}
