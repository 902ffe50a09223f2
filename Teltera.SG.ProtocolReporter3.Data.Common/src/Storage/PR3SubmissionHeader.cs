/*
 * Submission subclass whose DeclarationNumbersText is a stored value, not a computed one. The
 * setter packs the text through DeclarationNumbersTextHelper, so the getter returns the packed
 * form, or null until the setter is called.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Storage
{
    public class PR3SubmissionHeader : PR3Submission
    {
        string _declarationNumbersText;
        public override string DeclarationNumbersText
        {
            get
            {
                return _declarationNumbersText;
            }
        }

        public void SetDeclarationNumbersText(string declarationNumbersText)
        {
            _declarationNumbersText = DeclarationNumbersTextHelper.Pack(declarationNumbersText);
        }

        public void SetDeclaration(PR3Declaration declaration)
        {
            Declarations.Add(declaration);
        }
    }
}
