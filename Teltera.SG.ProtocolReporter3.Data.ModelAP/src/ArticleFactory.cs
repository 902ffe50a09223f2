/*
 * Builds the article catalogue as freshly created ArticleInfo objects, one per article code, from
 * static creator methods in ArticleInfoFactory. ArticleFactory groups these into three fixed
 * lists: entry, declaration and submission. The entry list carries the detailed sub-articles, and
 * the declaration list carries their parent codes instead. CreateDeclarationEntryArticleInfos
 * links the two lists by turning one parent code into the sub-articles it stands for. For two
 * parents the result also depends on the submission code. Nothing is cached or shared, so every
 * call returns new objects and the classes hold no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    /// <summary>
    /// Creates <see cref="ArticleInfo"/> objects for the known articles.
    /// </summary>
    public class ArticleInfoFactory
    {
        #region Public Static Methods

        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a1Info()
        {
            // Each creator pairs a literal code string with a Descriptions entry. The code strings
            // must match the case labels in CreateDeclarationEntryArticleInfos character for
            // character, because that switch compares them exactly and is case-sensitive.
            return new ArticleInfo("2.a.(i)", Descriptions.Article2a1);
        }

        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a2Info()
        {
            return new ArticleInfo("2.a.(ii)", Descriptions.Article2a2);
        }

        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a3Info()
        {
            return new ArticleInfo("2.a.(iii)", Descriptions.Article2a3);
        }

        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a4Info()
        {
            return new ArticleInfo("2.a.(iv)", Descriptions.Article2a4);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a5Info()
        {
            // This is the parent code "2.a.(v)". It appears only in the declaration list, and
            // CreateDeclarationEntryArticleInfos expands it into the Mine/Plant and State Total
            // sub-articles below.
            return new ArticleInfo("2.a.(v)", Descriptions.Article2a5);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a5MinePlantInfo()
        {
            // Sub-article creators such as this one pass a third constructor argument, while the
            // plain article creators pass only two.
            return new ArticleInfo("2.a.(v) Mine/Plant", Descriptions.Article2a5MinePlant, Descriptions.Article2a5MinePlant_Description);
        }

        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a5TotalInfo()
        {
            return new ArticleInfo("2.a.(v) State Total", Descriptions.Article2a5StateTotal, Descriptions.Article2a5StateTotal_Description);
        }

        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a6Info()
        {
            // This is the parent code "2.a.(vi)". It is expanded into some or all of (a), (b) and
            // (c), depending on the submission code given to CreateDeclarationEntryArticleInfos.
            return new ArticleInfo("2.a.(vi)", Descriptions.Article2a6);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a6aInfo()
        {
            // A sub-article code such as "2.a.(vi)(a)" is not a case label in
            // CreateDeclarationEntryArticleInfos. Passing it there as declarationArticle falls to
            // the outer default and throws.
            return new ArticleInfo("2.a.(vi)(a)", Descriptions.Article2a6a, Descriptions.Article2a6a_Description);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a6bInfo()
        {
            return new ArticleInfo("2.a.(vi)(b)", Descriptions.Article2a6b, Descriptions.Article2a6b_Description);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a6cInfo()
        {
            return new ArticleInfo("2.a.(vi)(c)", Descriptions.Article2a6c, Descriptions.Article2a6c_Description);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a7Info()
        {
            return new ArticleInfo("2.a.(vii)", Descriptions.Article2a7);
        }

        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a8Info()
        {
            return new ArticleInfo("2.a.(viii)", Descriptions.Article2a8);
        }

        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a8LocationInfo()
        {
            // This and the Processing creator below are the two sub-articles returned for
            // "2.a.(viii)", whatever the submission code is.
            return new ArticleInfo("2.a.(viii) Location Change", Descriptions.Article2a8LocationChange, Descriptions.Article2a8LocationChange_Description);
        }

        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a8ProcessingInfo()
        {
            return new ArticleInfo("2.a.(viii) Processing", Descriptions.Article2a8Processing, Descriptions.Article2a8Processing_Description);
        }

        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a9Info()
        {
            // This is the parent code "2.a.(ix)". It is expanded into (a), (b) or both, depending
            // on the submission code.
            return new ArticleInfo("2.a.(ix)", Descriptions.Article2a9);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a9aInfo()
        {
            return new ArticleInfo("2.a.(ix)(a)", Descriptions.Article2a9a, Descriptions.Article2a9a_Description);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a9bInfo()
        {
            return new ArticleInfo("2.a.(ix)(b)", Descriptions.Article2a9b, Descriptions.Article2a9b_Description);
        }

        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2a10Info()
        {
            return new ArticleInfo("2.a.(x)", Descriptions.Article2a10);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2b1Info()
        {
            return new ArticleInfo("2.b.(i)", Descriptions.Article2b1);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2b2Info()
        {
            return new ArticleInfo("2.b.(ii)", Descriptions.Article2b2);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle2cInfo()
        {
            return new ArticleInfo("2.c", Descriptions.Article2c);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticleNoteInfo()
        {
            // The code "Note" has no numbering, yet it is listed in both the entry and the
            // declaration lists and maps to itself.
            return new ArticleInfo("Note", Descriptions.ArticleNote);
        }

        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle3aInfo()
        {
            return new ArticleInfo("3.a", Descriptions.Article3a);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle3bInfo()
        {
            return new ArticleInfo("3.b", Descriptions.Article3b);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle3cInfo()
        {
            return new ArticleInfo("3.c", Descriptions.Article3c);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle3dInfo()
        {
            return new ArticleInfo("3.d", Descriptions.Article3d);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle3eInfo()
        {
            return new ArticleInfo("3.e", Descriptions.Article3e);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle3fInfo()
        {
            return new ArticleInfo("3.f", Descriptions.Article3f);
        }
        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticle3gInfo()
        {
            return new ArticleInfo("3.g", Descriptions.Article3g);
        }

        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticleResponseInfo()
        {
            // This code and "General" below belong only to the submission list. "General" is also
            // the submission value that selects every sub-article for "2.a.(vi)" and "2.a.(ix)".
            return new ArticleInfo("Response to Agency Request", Descriptions.ArticleResponse);
        }

        /// <summary>
        /// Creates a new <see cref="ArticleInfo"/> object for the given article.
        /// </summary>
        public static ArticleInfo CreateArticleGeneralInfo()
        {
            return new ArticleInfo("General", Descriptions.ArticleGeneral);
        }

        #endregion
    }

    /// <summary>
    /// Creates <see cref="ArticleInfo"/> arrays.
    /// </summary>
    public class ArticleFactory
    {
        #region Public Static Methods

        /// <summary>
        /// Creates an array of all article types.
        /// </summary>
        public static ArticleInfo[] CreateArticleInfos()
        {
            // The three lists are concatenated in a fixed order: entry, then declaration, then
            // submission. That gives 19 + 14 + 9 = 42 items.
            var infos = new List<ArticleInfo>();
            // Codes that appear in both the entry and declaration lists, such as "2.a.(i)", occur
            // twice in the combined array as separate objects. Any lookup by code over this array
            // will meet both of them.
            infos.AddRange(CreateEntryArticleInfos());
            infos.AddRange(CreateDeclarationArticleInfos());
            infos.AddRange(CreateSubmissionArticleInfos());
            // The result is a new array each time, so a caller may reorder or change it without
            // affecting later calls.
            return infos.ToArray();
        }

        /// <summary>
        /// Creates an array of the article types used in an entry into force.
        /// </summary>
        public static ArticleInfo[] CreateEntryArticleInfos()
        {
            // The entry list holds the sub-articles in place of their parents "2.a.(v)",
            // "2.a.(vi)", "2.a.(viii)" and "2.a.(ix)". It lists every sub-article regardless of
            // submission, and all other codes appear as themselves.
            return new ArticleInfo[]
            {
                ArticleInfoFactory.CreateArticle2a1Info(),
                ArticleInfoFactory.CreateArticle2a2Info(),
                ArticleInfoFactory.CreateArticle2a3Info(),
                ArticleInfoFactory.CreateArticle2a4Info(),
                ArticleInfoFactory.CreateArticle2a5MinePlantInfo(),
                ArticleInfoFactory.CreateArticle2a5TotalInfo(),
                ArticleInfoFactory.CreateArticle2a6aInfo(),
                ArticleInfoFactory.CreateArticle2a6bInfo(),
                ArticleInfoFactory.CreateArticle2a6cInfo(),
                ArticleInfoFactory.CreateArticle2a7Info(),
                ArticleInfoFactory.CreateArticle2a8LocationInfo(),
                ArticleInfoFactory.CreateArticle2a8ProcessingInfo(),
                ArticleInfoFactory.CreateArticle2a9aInfo(),
                ArticleInfoFactory.CreateArticle2a9bInfo(),
                ArticleInfoFactory.CreateArticle2a10Info(),
                ArticleInfoFactory.CreateArticle2b1Info(),
                ArticleInfoFactory.CreateArticle2b2Info(),
                ArticleInfoFactory.CreateArticle2cInfo(),
                ArticleInfoFactory.CreateArticleNoteInfo(),
            };
        }

        /// <summary>
        /// Creates an array of the article types used in a declaration.
        /// </summary>
        public static ArticleInfo[] CreateDeclarationArticleInfos()
        {
            // The declaration list is the entry list with each group of sub-articles collapsed
            // into its parent code, which gives 14 items instead of 19. Every code here is a valid
            // declarationArticle value for CreateDeclarationEntryArticleInfos.
            return new ArticleInfo[]
            {
                ArticleInfoFactory.CreateArticle2a1Info(),
                ArticleInfoFactory.CreateArticle2a2Info(),
                ArticleInfoFactory.CreateArticle2a3Info(),
                ArticleInfoFactory.CreateArticle2a4Info(),
                ArticleInfoFactory.CreateArticle2a5Info(),
                ArticleInfoFactory.CreateArticle2a6Info(),
                ArticleInfoFactory.CreateArticle2a7Info(),
                ArticleInfoFactory.CreateArticle2a8Info(),
                ArticleInfoFactory.CreateArticle2a9Info(),
                ArticleInfoFactory.CreateArticle2a10Info(),
                ArticleInfoFactory.CreateArticle2b1Info(),
                ArticleInfoFactory.CreateArticle2b2Info(),
                ArticleInfoFactory.CreateArticle2cInfo(),
                ArticleInfoFactory.CreateArticleNoteInfo(),
            };
        }

        /// <summary>
        /// Creates an array of the article types used in a submission.
        /// </summary>
        public static ArticleInfo[] CreateSubmissionArticleInfos()
        {
            // The submission list holds the codes that serve as submissionArticle values for
            // CreateDeclarationEntryArticleInfos. Only "3.a", "3.b", "3.c", "3.d", "3.g" and
            // "General" change its result.
            return new ArticleInfo[]
            {
                ArticleInfoFactory.CreateArticle3aInfo(),
                ArticleInfoFactory.CreateArticle3bInfo(),
                ArticleInfoFactory.CreateArticle3cInfo(),
                ArticleInfoFactory.CreateArticle3dInfo(),
                ArticleInfoFactory.CreateArticle3eInfo(),
                ArticleInfoFactory.CreateArticle3fInfo(),
                ArticleInfoFactory.CreateArticle3gInfo(),
                ArticleInfoFactory.CreateArticleResponseInfo(),
                ArticleInfoFactory.CreateArticleGeneralInfo(),
            };
        }

        /// <summary>
        /// Creates an array of all articles for use in both the EntryInfo and the Declaration forms in reporter.
        /// </summary>
        public static ArticleInfo[] CreateDeclarationEntryArticleInfos(string declarationArticle, string submissionArticle)
        {
            // The switch maps one declaration-list code to the entry-list items that replace it.
            // Plain articles return a one-element array holding themselves. Parents return their
            // sub-articles, and any other string throws ArgumentException. The submissionArticle
            // argument is read only for "2.a.(vi)" and "2.a.(ix)", so for the other codes it may
            // hold any value, including null.
            switch (declarationArticle)
            {
                // For example, ("2.a.(i)", anything) returns one new "2.a.(i)" object.
                case "2.a.(i)":
                    return new ArticleInfo[]
                    {
                        ArticleInfoFactory.CreateArticle2a1Info(),
                    };

                case "2.a.(ii)":
                    return new ArticleInfo[]
                    {
                        ArticleInfoFactory.CreateArticle2a2Info(),
                    };

                case "2.a.(iii)":
                    return new ArticleInfo[]
                    {
                        ArticleInfoFactory.CreateArticle2a3Info(),
                    };

                case "2.a.(iv)":
                    return new ArticleInfo[]
                    {
                        ArticleInfoFactory.CreateArticle2a4Info(),
                    };

                // Both "2.a.(v)" sub-articles are always returned, and the submission code is
                // ignored.
                case "2.a.(v)":
                    return new ArticleInfo[]
                    {
                        ArticleInfoFactory.CreateArticle2a5MinePlantInfo(),
                        ArticleInfoFactory.CreateArticle2a5TotalInfo(),
                    };

                // The inner switch picks sub-articles by submission code. A submission code not
                // listed here, including null, reaches the inner default and throws, even though
                // "2.a.(vi)" itself is recognized.
                case "2.a.(vi)":
                    switch (submissionArticle)
                    {
                        // "3.a" and "3.b" fall through to the same branch, so both give only the
                        // (a) sub-article.
                        case "3.a":
                        case "3.b":
                            return new ArticleInfo[]
                            {
                                ArticleInfoFactory.CreateArticle2a6aInfo(),
                            };

                        // For example, ("2.a.(vi)", "3.c") returns two items in this order:
                        // "2.a.(vi)(b)" and then "2.a.(vi)(c)".
                        case "3.c":
                            return new ArticleInfo[]
                            {
                                ArticleInfoFactory.CreateArticle2a6bInfo(),
                                ArticleInfoFactory.CreateArticle2a6cInfo(),
                            };

                        // "General" returns the union of the branches above in (a), (b), (c)
                        // order. This is the same set of three items that the entry list holds for
                        // this parent.
                        case "General":
                            return new ArticleInfo[]
                            {
                                ArticleInfoFactory.CreateArticle2a6aInfo(),
                                ArticleInfoFactory.CreateArticle2a6bInfo(),
                                ArticleInfoFactory.CreateArticle2a6cInfo(),
                            };

                        // Unlike the outer default, this message names both codes, so a caller can
                        // tell that the submission code was the one not matched.
                        default:
                            throw new ArgumentException(String.Format("Declaration article type '{0}' in submission '{1}' not recognized by article factory",
                                declarationArticle, submissionArticle));
                    }

                case "2.a.(vii)":
                    return new ArticleInfo[]
                    {
                        ArticleInfoFactory.CreateArticle2a7Info(),
                    };

                // Both "2.a.(viii)" sub-articles are always returned, and the submission code is
                // ignored, in the same way as for "2.a.(v)".
                case "2.a.(viii)":
                    return new ArticleInfo[]
                    {
                        ArticleInfoFactory.CreateArticle2a8LocationInfo(),
                        ArticleInfoFactory.CreateArticle2a8ProcessingInfo(),
                    };

                // This works like "2.a.(vi)" but with different submission codes. Only "3.d",
                // "3.g" and "General" are accepted, and anything else throws.
                case "2.a.(ix)":
                    switch (submissionArticle)
                    {
                        // For example, ("2.a.(ix)", "3.d") returns only "2.a.(ix)(a)". By
                        // contrast, ("2.a.(ix)", "3.a") is accepted for "2.a.(vi)" but throws
                        // here.
                        case "3.d":
                            return new ArticleInfo[]
                            {
                                ArticleInfoFactory.CreateArticle2a9aInfo(),
                            };

                        // "3.g" selects only the (b) sub-article.
                        case "3.g":
                            return new ArticleInfo[]
                            {
                                ArticleInfoFactory.CreateArticle2a9bInfo(),
                            };

                        // "General" again returns every sub-article of this parent in (a), (b)
                        // order.
                        case "General":
                            return new ArticleInfo[]
                            {
                                ArticleInfoFactory.CreateArticle2a9aInfo(),
                                ArticleInfoFactory.CreateArticle2a9bInfo(),
                            };

                        // The message repeats the one used for "2.a.(vi)" and names both the
                        // declaration code and the submission code.
                        default:
                            throw new ArgumentException(String.Format("Declaration article type '{0}' in submission '{1}' not recognized by article factory",
                                declarationArticle, submissionArticle));
                    }

                case "2.a.(x)":
                    return new ArticleInfo[]
                    {
                        ArticleInfoFactory.CreateArticle2a10Info(),
                    };

                case "2.b.(i)":
                    return new ArticleInfo[]
                    {
                        ArticleInfoFactory.CreateArticle2b1Info(),
                    };

                case "2.b.(ii)":
                    return new ArticleInfo[]
                    {
                        ArticleInfoFactory.CreateArticle2b2Info(),
                    };

                case "2.c":
                    return new ArticleInfo[]
                    {
                        ArticleInfoFactory.CreateArticle2cInfo(),
                    };

                case "Note":
                    return new ArticleInfo[]
                    {
                        ArticleInfoFactory.CreateArticleNoteInfo(),
                    };

                // This branch is reached for unknown strings, for null, for sub-article codes and
                // for submission-list codes. The message names only the declaration code, because
                // the submission code played no part in reaching it.
                default:
                    throw new ArgumentException(String.Format("Declaration article type '{0}' not recognized by article factory",
                        declarationArticle));
            }
        }

        #endregion
    }
}
