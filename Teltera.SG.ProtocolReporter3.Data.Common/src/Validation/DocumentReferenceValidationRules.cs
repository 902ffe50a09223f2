/*
 * Checks document references attached to declarations and entries. IsEmpty decides which
 * references count as blank, and ExecuteRuleSet validates the content of a single reference; the
 * declaration and entry rule sets pass both to ValidationContext.ValidateCollection.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    public static class DocumentReferenceValidationRules
    {
        /// <summary>
        /// A reference is empty when it is null or when its title, description, document type and
        /// attached data ID are all blank. FileExtension is not part of this test.
        /// </summary>
        public static bool IsEmpty(PR3Document doc)
        {
            return doc == null || (string.IsNullOrWhiteSpace(doc.Title) && string.IsNullOrWhiteSpace(doc.Description) && string.IsNullOrWhiteSpace(doc.DocumentType) && string.IsNullOrWhiteSpace(doc.AttachedDataID));
        }
        /// <summary>
        /// A blank title is an Error, while blank description and type are Info. The pairing test
        /// uses IsNullOrEmpty for the extension but IsNullOrWhiteSpace for the data ID, so an
        /// extension of " " with no data ID is reported.
        /// </summary>
        public static void ExecuteRuleSet(PR3Document doc, ValidationContext ctx)
        {
            ctx.ValidateStringNotEmpty(doc.Title, "Title", ValidationMessageType.Error, ValidationMessages.DocumentRefTitleIsBlank);
            ctx.ValidateStringNotEmpty(doc.Description, "Description", ValidationMessageType.Info, ValidationMessages.DocumentRefDescriptionIsBlank);
            ctx.ValidateStringNotEmpty(doc.DocumentType, "DocumentType", ValidationMessageType.Info, ValidationMessages.DocumentRefTypeIsBlank);

            //File extension and attached data should both be empty or both be not empty
            ctx.ValidateConditionIsTrue(string.IsNullOrEmpty(doc.FileExtension) == string.IsNullOrWhiteSpace(doc.AttachedDataID),
                    "AttachedData", ValidationMessageType.Error, ValidationMessages.DocumentRefDataNotRecognized);
        }
    }
}
