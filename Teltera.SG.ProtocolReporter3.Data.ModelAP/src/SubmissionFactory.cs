/*
 * Builds new ModelAP submissions and the table of declaration articles each submission type
 * allows, keyed by the same article strings the validator recognises. Both methods accept only the
 * exact keys listed and throw ArgumentException for anything else.
 */
using System;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    public class SubmissionFactory
    {
        /// <summary>
        /// Each call makes a new GUID string, so two submissions created with the same key never
        /// share an InternalID. DataTemplateCode is always "ModelAP".
        /// </summary>
        public static PR3Submission CreateSubmission(String key)
        {
            switch (key)
            {
                case "3.a": 
                case "3.b": 
                case "3.c": 
                case "3.d": 
                case "3.e": 
                case "3.f": 
                case "3.g":
                case "Response to Agency Request": 
                case "General":
                    return new PR3Submission()
                    {
                        InternalID = Guid.NewGuid().ToString(),
                        APArticle = key,
                        DataTemplateCode = "ModelAP"
                    };

                // A null key also ends up here, since a string switch sends null to default.
                default: throw new ArgumentException(String.Format("Submission article type '{0}' not recognized by submission factory", key));
            }
        }

        /// <summary>
        /// Returns a new array on every call, so callers may change it without affecting later
        /// calls.
        /// </summary>
        public static DeclarationArticleInfo[] CreateDeclarationArticleInfos(String submissionArticle)
        {
            switch(submissionArticle)
            {
                // 3.a and 3.b share one list. Most articles have both counts set to 1. 2.a.(iii)
                // is given only a minimum of 1, and Note has a minimum of 0 with the maximum
                // passed explicitly as null.
                case "3.a":
                case "3.b":
                    return new DeclarationArticleInfo[]
                    {
                        new DeclarationArticleInfo("2.a.(i)", Descriptions.Article2a1, 1, 1),
                        new DeclarationArticleInfo("2.a.(iii)", Descriptions.Article2a3, 1),
                        new DeclarationArticleInfo("2.a.(iv)", Descriptions.Article2a4, 1, 1),
                        new DeclarationArticleInfo("2.a.(v)", Descriptions.Article2a5, 1, 1),
                        new DeclarationArticleInfo("2.a.(vi)", Descriptions.Article2a6a, 1, 1),
                        new DeclarationArticleInfo("2.a.(vii)", Descriptions.Article2a7, 1, 1),
                        new DeclarationArticleInfo("2.a.(x)", Descriptions.Article2a10, 1, 1),
                        new DeclarationArticleInfo("2.b.(i)", Descriptions.Article2b1, 1, 1),
                        new DeclarationArticleInfo("Note", Descriptions.ArticleNote, 0, null),
                    };
                // This uses the same "2.a.(vi)" ID as 3.a but a different description, so both
                // reach the same declaration checks in the validator.
                case "3.c":
                    return new DeclarationArticleInfo[]
                    {
                        new DeclarationArticleInfo("2.a.(vi)", Descriptions.Article2a6bc, 1, 1),
                        new DeclarationArticleInfo("Note", Descriptions.ArticleNote, 0),
                    };
                case "3.d":
                    return new DeclarationArticleInfo[]
                    {
                        new DeclarationArticleInfo("2.a.(ix)", Descriptions.Article2a9a, 1, 1),
                        new DeclarationArticleInfo("Note", Descriptions.ArticleNote, 0),
                    };
                case "3.e":
                    return new DeclarationArticleInfo[]
                    {
                        new DeclarationArticleInfo("2.a.(viii)", Descriptions.Article2a8, 1, 1),
                        new DeclarationArticleInfo("Note", Descriptions.ArticleNote, 0),
                    };
                case "3.f":
                    return new DeclarationArticleInfo[]
                    {
                        new DeclarationArticleInfo("2.a.(ii)", Descriptions.Article2a2, 1, 1),
                        new DeclarationArticleInfo("Note", Descriptions.ArticleNote, 0),
                    };
                // This shares the "2.a.(ix)" ID with 3.d but uses a different description and
                // gives only a minimum of 1.
                case "3.g":
                    return new DeclarationArticleInfo[]
                    {
                        new DeclarationArticleInfo("2.a.(ix)", Descriptions.Article2a9b, 1),
                        new DeclarationArticleInfo("Note", Descriptions.ArticleNote, 0),
                    };
                case "Response to Agency Request":
                    // 2.b.(ii) and 2.c pass no counts at all. Only Note has an explicit minimum of
                    // 0.
                    return new DeclarationArticleInfo[]
                    {
                        new DeclarationArticleInfo("2.b.(ii)", Descriptions.Article2b2),
                        new DeclarationArticleInfo("2.c", Descriptions.Article2c),
                        new DeclarationArticleInfo("Note", Descriptions.ArticleNote, 0),
                    };
                case "General":
                    // Builds every article from ArticleFactory into a new DeclarationArticleInfo
                    // through the constructor that takes an existing info.
                    return ArticleFactory.CreateDeclarationArticleInfos().Select(ai => new DeclarationArticleInfo(ai)).ToArray();
                default: 
                    throw new ArgumentException(String.Format("Submission article type '{0}' not recognized by submission factory", submissionArticle));
            }
        }
    }
}
