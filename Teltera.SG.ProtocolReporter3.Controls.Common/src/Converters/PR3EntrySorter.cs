/*
 * Orders PR3Entry objects by walking the base class's sort descriptions in turn and comparing one
 * property for each. The first description that finds a difference decides the result; later ones
 * only break ties, and a pair with no difference, or no descriptions at all, compares as 0.
 * Article labels are not ordered as text but by a fixed table that maps each label to an ascending
 * integer rank. Before each comparison the current description's direction is stored in
 * SortDirection, and the article comparison reads it to reverse its order.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Converters
{
    public class PR3EntrySorter : PR3SorterBase, IComparer
    {
        /// <summary>
        /// Maps rank to article label, and the keys ascend in the order the articles should sort,
        /// so comparing keys gives article order. Lookups go by label and run in ascending key
        /// order, so a label listed twice would only ever give its smaller key.
        /// </summary>
        private SortedDictionary<int, string> _romanNumbers;

        /// <summary>
        /// Initializes a new instance of the <see cref="PR3EntrySorter"/> class.
        /// </summary>
        public PR3EntrySorter()
            : base()
        {
            // The table has to exist before any comparison, because APArticle2Compare reads it.
            this.InitializeRomanNumbers();
        }

        /// <summary>
        /// Inits the roman numbers.
        /// </summary>
        private void InitializeRomanNumbers()
        {
            // Sub-items use the units digit of their parent's key, for example 2.a.(ii) is 20 and
            // 2.a.(ii)(b) is 22, so a sub-item sorts right after its parent and before the next
            // article at 30.
            this._romanNumbers = new SortedDictionary<int, string>();
            this._romanNumbers.Add(10, "2.a.(i)");
            this._romanNumbers.Add(11, "2.a.(i)(a)");
            this._romanNumbers.Add(12, "2.a.(i)(b)");
            this._romanNumbers.Add(13, "2.a.(i)(c)");
            this._romanNumbers.Add(20, "2.a.(ii)");
            this._romanNumbers.Add(21, "2.a.(ii)(a)");
            this._romanNumbers.Add(22, "2.a.(ii)(b)");
            this._romanNumbers.Add(23, "2.a.(ii)(c)");
            this._romanNumbers.Add(30, "2.a.(iii)");
            this._romanNumbers.Add(31, "2.a.(iii)(a)");
            this._romanNumbers.Add(32, "2.a.(iii)(b)");
            this._romanNumbers.Add(33, "2.a.(iii)(c)");
            this._romanNumbers.Add(40, "2.a.(iv)");
            this._romanNumbers.Add(41, "2.a.(iv)(a)");
            this._romanNumbers.Add(42, "2.a.(iv)(b)");
            this._romanNumbers.Add(43, "2.a.(iv)(c)");
            this._romanNumbers.Add(50, "2.a.(v)");
            this._romanNumbers.Add(51, "2.a.(v)(a)");
            this._romanNumbers.Add(52, "2.a.(v)(b)");
            this._romanNumbers.Add(53, "2.a.(v)(c)");
            this._romanNumbers.Add(60, "2.a.(vi)");
            this._romanNumbers.Add(61, "2.a.(vi)(a)");
            this._romanNumbers.Add(62, "2.a.(vi)(b)");
            this._romanNumbers.Add(63, "2.a.(vi)(c)");
            this._romanNumbers.Add(70, "2.a.(vii)");
            this._romanNumbers.Add(71, "2.a.(vii)(a)");
            this._romanNumbers.Add(72, "2.a.(vii)(b)");
            this._romanNumbers.Add(73, "2.a.(vii)(c)");
            this._romanNumbers.Add(80, "2.a.(viii)");
            this._romanNumbers.Add(81, "2.a.(viii)(a)");
            this._romanNumbers.Add(82, "2.a.(viii)(b)");
            this._romanNumbers.Add(83, "2.a.(viii)(c)");
            this._romanNumbers.Add(90, "2.a.(ix)");
            this._romanNumbers.Add(91, "2.a.(ix)(a)");
            this._romanNumbers.Add(92, "2.a.(ix)(b)");
            this._romanNumbers.Add(93, "2.a.(ix)(c)");
            this._romanNumbers.Add(100, "2.a.(x)");
            this._romanNumbers.Add(101, "2.a.(x)(a)");
            this._romanNumbers.Add(102, "2.a.(x)(b)");
            this._romanNumbers.Add(103, "2.a.(x)(c)");
            // The 2.b group follows 2.a.(x) at 100 to 103, and 2.b.(i) with its sub-items takes
            // 111 to 114, so all of them still fall between 2.b at 110 and 2.b.(ii) at 120.
            this._romanNumbers.Add(110, "2.b");
            this._romanNumbers.Add(111, "2.b.(i)");
            this._romanNumbers.Add(112, "2.b.(i)(a)");
            this._romanNumbers.Add(113, "2.b.(i)(b)");
            this._romanNumbers.Add(114, "2.b.(i)(c)");
            this._romanNumbers.Add(120, "2.b.(ii)");
            this._romanNumbers.Add(121, "2.b.(ii)(a)");
            this._romanNumbers.Add(122, "2.b.(ii)(b)");
            this._romanNumbers.Add(123, "2.b.(ii)(c)");
            this._romanNumbers.Add(130, "2.c");
            // Note has the highest key, so it ranks after every article.
            this._romanNumbers.Add(140, "Note");
        }

        /// <summary>
        /// Compares the specified x.
        /// </summary>
        /// <param name="X">The x.</param>
        /// <param name="Y">The y.</param>
        /// <returns>An integer of value</returns>
        int IComparer.Compare(object X, object Y)
        {
            // Because the implementation is explicit, this comparison can only be reached through
            // an IComparer reference.
            return this.EntryCompare(X, Y);
        }

        /// <summary>
        /// Compares the specified x.
        /// </summary>
        /// <param name="X">The x.</param>
        /// <param name="Y">The y.</param>
        /// <returns></returns>
        private int EntryCompare(object X, object Y)
        {
            // Stays 0 until a description finds a difference. Each case checks it first, so once
            // it is set it is never overwritten, and it is the value that gets returned.
            int retV = 0;
            string strX, strY;
            bool boolX, boolY;
            DateTime? dtX, dtY;
            int? intX, intY;

            foreach (System.ComponentModel.SortDescription sd in this.SortDescriptions)
            {
                // This is set even when the result is already decided, so after the loop it holds
                // the last description's direction. During the loop it tells APArticle2Compare
                // which way to order.
                this.SortDirection = sd.Direction;

                // Property names must match exactly as written in the SortDescription, including
                // the dotted path Contributor.Organization. A name not listed here falls to
                // default and leaves the result unchanged.
                switch (sd.PropertyName)
                {
                    //String values
                    case "ObjectTitle":
                        if (retV != 0) break;
                        // Both items are cast to PR3Entry, so sorting any other object type throws
                        // InvalidCastException.
                        strX = ((PR3Entry)X).ObjectTitle;
                        strY = ((PR3Entry)Y).ObjectTitle;
                        retV = StringCompare(strX, strY);
                        break;
                    case "APArticle":
                        if (retV != 0) break;
                        // Articles are compared by their rank in the table rather than as text. As
                        // text, 2.a.(ix) would come before 2.a.(v); by rank, 50 comes before 90.
                        retV = APArticle2Compare(X, Y);                        
                        break;
                    case "LocalID":
                        if (retV != 0) break;
                        strX = ((PR3Entry)X).LocalID;
                        strY = ((PR3Entry)Y).LocalID;
                        retV = StringCompare(strX, strY);
                        break;
                    case "Status":
                        if (retV != 0) break;
                        // Status is compared by the text that GetDescription returns for it, not
                        // by the value itself.
                        strX = ((PR3Entry)X).Status.GetDescription();
                        strY = ((PR3Entry)Y).Status.GetDescription();
                        retV = StringCompare(strX, strY);
                        break;
                    case "EntryType":
                        if (retV != 0) break;
                        strX = ((PR3Entry)X).EntryType.ToString();
                        strY = ((PR3Entry)Y).EntryType.ToString();
                        retV = StringCompare(strX, strY);
                        break;
                    case "SubmissionTitle":
                        if (retV != 0) break;
                        strX = ((PR3Entry)X).SubmissionTitle;
                        strY = ((PR3Entry)Y).SubmissionTitle;
                        retV = StringCompare(strX, strY);
                        break;
                    case "DeclarationNumber":
                        if (retV != 0) break;
                        // Declaration and entry numbers are nullable ints compared by IntCompare,
                        // so 10 sorts after 9 rather than before it as it would as text.
                        intX = ((PR3Entry)X).DeclarationNumber;
                        intY = ((PR3Entry)Y).DeclarationNumber;
                        retV = IntCompare(intX, intY);
                        break;
                    case "EntryNumber":
                        if (retV != 0) break;
                        intX = ((PR3Entry)X).EntryNumber;
                        intY = ((PR3Entry)Y).EntryNumber;
                        retV = IntCompare(intX, intY);
                        break;
                    case "DataTemplateCode":
                        if (retV != 0) break;
                        strX = ((PR3Entry)X).DataTemplateCode;
                        strY = ((PR3Entry)Y).DataTemplateCode;
                        retV = StringCompare(strX, strY);
                        break;
                    case "State":
                        if (retV != 0) break;
                        strX = ((PR3Entry)X).State;
                        strY = ((PR3Entry)Y).State;
                        retV = StringCompare(strX, strY);
                        break;
                    case "Contributor.Organization":
                        if (retV != 0) break;
                        strX = ((PR3Entry)X).Contributor.Organization;
                        strY = ((PR3Entry)Y).Contributor.Organization;
                        retV = StringCompare(strX, strY);
                        break;

                    //Bool values
                    case "FinalReport":
                        if (retV != 0) break;
                        boolX = ((PR3Entry)X).FinalReport;
                        boolY = ((PR3Entry)Y).FinalReport;
                        retV = BoolCompare(boolX, boolY);
                        break;

                    //DateTime values
                    case "Created":
                        if (retV != 0) break;
                        dtX = ((PR3Entry)X).Created;
                        dtY = ((PR3Entry)Y).Created;
                        retV = DateTimeCompare(dtX, dtY);
                        break;
                    case "LastModified":
                        if (retV != 0) break;
                        dtX = ((PR3Entry)X).LastModified;
                        dtY = ((PR3Entry)Y).LastModified;
                        retV = DateTimeCompare(dtX, dtY);
                        break;
                    case "ReportingPeriodStart":
                        if (retV != 0) break;
                        dtX = ((PR3Entry)X).ReportingPeriodStart;
                        dtY = ((PR3Entry)Y).ReportingPeriodStart;
                        retV = DateTimeCompare(dtX, dtY);
                        break;
                    case "ReportingPeriodEnd":
                        if (retV != 0) break;
                        dtX = ((PR3Entry)X).ReportingPeriodEnd;
                        dtY = ((PR3Entry)Y).ReportingPeriodEnd;
                        retV = DateTimeCompare(dtX, dtY);
                        break;
                    default:
                        break;
                }

            }
            // The sign of this value gives the order, as IComparer requires. It is also 0 when no
            // description names a property handled above.
            return retV;
        }

        /// <summary>
        /// Ranks two entries by the first space-separated token of APArticle, so any text after the
        /// label is ignored: "2.a.(ii)(b) text" is looked up as "2.a.(ii)(b)" and ranks 22.
        /// </summary>
        private int APArticle2Compare(object X, object Y)
        {
            /* we are interested in articles only, 
             * subarticles should be moved up zith their parents 
             */
            var strX = ((PR3Entry)X).APArticle.Split(' ')[0];
            // Both entries need a non-null APArticle for Split to work.
            var strY = ((PR3Entry)Y).APArticle.Split(' ')[0];

            /* searching for the relevant roman numbers in the
             * pre-initialized list, we need a number token for
             * subsorting
             */
            var X_RomanN = _romanNumbers.FirstOrDefault(d => d.Value == strX).Key;
            // A label missing from the table gives the default pair, whose key is 0. Unknown
            // labels therefore rank before every listed article (the lowest key is 10) when
            // ascending, and two unknown labels compare as equal.
            var Y_RomanN = _romanNumbers.FirstOrDefault(d => d.Value == strY).Key;

            // reverse the order if the direction is descending
            if (SortDirection == System.ComponentModel.ListSortDirection.Ascending)
            {
                return X_RomanN.CompareTo(Y_RomanN);    
            }
            else
            {
                // Swapping the operands reverses the order: comparing 30 with 110 gives -1 when
                // ascending and 1 when descending.
                return Y_RomanN.CompareTo(X_RomanN);
            }
        }
    }
}
