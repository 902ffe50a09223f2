/*
 * Builds WPF Styles for the Xceed toolkit MessageBox that replace its button captions with
 * FormLabels text, so each button names the action it confirms. Each method creates and returns a
 * new Style with no TargetType and only these setters, so a caller may still add setters to it.
 * All other appearance stays at the MessageBox defaults. Only the captions change, so the buttons
 * still return their usual Yes, No, OK or Cancel results.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Common.Extensions
{
    using System.Windows;
    using System.Windows.Controls;
    using Xceed.Wpf.Toolkit;
    using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

    public static class MessageBoxStyleHelper
    {
        /// <summary>
        /// Yes gets the Save label and No gets the DontSave label; the Cancel caption is left as it
        /// is.
        /// </summary>
        public static Style YesNoToSaveDontSave()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.YesButtonContentProperty, FormLabels.Save));
            style.Setters.Add(new Setter(MessageBox.NoButtonContentProperty, FormLabels.DontSave));
            
            return style;
        }
        /// <summary>
        /// Sets only the OK caption. Each method down to OkToReplace has this same single-setter
        /// shape with a different label.
        /// </summary>
        public static Style OkToSave()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.OkButtonContentProperty, FormLabels.Save));

            return style;
        }
        public static Style OkToReset()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.OkButtonContentProperty, FormLabels.Reset));

            return style;
        }
        public static Style OkToRemove()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.OkButtonContentProperty, FormLabels.Remove));

            return style;
        }
        public static Style OkToUninstall()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.OkButtonContentProperty, FormLabels.Uninstall));

            return style;
        }
        
        public static Style OkToDelete()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.OkButtonContentProperty, FormLabels.Delete));

            return style;
        }
        public static Style OkToChange()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.OkButtonContentProperty, FormLabels.Change));

            return style;
        }
        public static Style OkToEdit()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.OkButtonContentProperty, FormLabels.Edit));

            return style;
        }
        public static Style OkToOpen()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.OkButtonContentProperty, FormLabels.Open));

            return style;
        }
        public static Style OkToReplace()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.OkButtonContentProperty, FormLabels.Replace));

            return style;
        }

        public static Style OkToChangeLookupFile()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.OkButtonContentProperty, FormLabels.ChangeLookupFile));
            style.Setters.Add(new Setter(MessageBox.MaxHeightProperty, System.Convert.ToDouble("600")));
            return style;
        }

        /// <summary>
        /// Same two setters as OkToChangeLookupFile, with the RepairDatabase label on the OK
        /// button.
        /// </summary>
        public static Style OkToRepairDatabase()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.OkButtonContentProperty, FormLabels.RepairDatabase));
            style.Setters.Add(new Setter(MessageBox.MaxHeightProperty, System.Convert.ToDouble("600")));
            return style;
        }

        /// <summary>
        /// Chooses captions by count: itemsCount above 1 uses the grouped labels, and any other
        /// value, including 0 or a negative one, uses Delete and Review. Example: 3 picks the
        /// grouped pair, 1 picks Delete/Review.
        /// </summary>
        public static Style DataManagerDeleteEntries(int itemsCount)
        {
            Style style = new Style();
            if (itemsCount > 1)
            {
                style.Setters.Add(new Setter(MessageBox.YesButtonContentProperty, FormLabels.DeleteEntriesWithReference_GroupedYes));
                style.Setters.Add(new Setter(MessageBox.NoButtonContentProperty, FormLabels.DeleteEntriesWithReference_GroupedNo));
            }
            else
            {
                style.Setters.Add(new Setter(MessageBox.YesButtonContentProperty, FormLabels.Delete));
                style.Setters.Add(new Setter(MessageBox.NoButtonContentProperty, FormLabels.Review));
            }
            return style;


        }

        /// <summary>
        /// A Yes result therefore stands for the empty-submission choice and a No result for the
        /// assistant choice.
        /// </summary>
        public static Style CreateSubmission()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.YesButtonContentProperty, FormLabels.CreateEmptySubmission));
            style.Setters.Add(new Setter(MessageBox.NoButtonContentProperty, FormLabels.OpenPrepareUpdateEntriesAssitant));
            return style;
        }

        /// <summary>
        /// Yes carries the continue label and No the select-new label, both taken from the
        /// DatabaseLock_ entries.
        /// </summary>
        public static Style DatabaseLock()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.YesButtonContentProperty, FormLabels.DatabaseLock_Continue));
            style.Setters.Add(new Setter(MessageBox.NoButtonContentProperty, FormLabels.DatabaseLock_SelectNew));
            
            return style;
        }

        /// <summary>
        /// Sets both the OK and Cancel captions, so it fits a dialog that shows OK and Cancel
        /// buttons; both labels come from the SqliteDatabaseFailedLoad_ entries.
        /// </summary>
        public static Style OptimizeDatabase()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(MessageBox.OkButtonContentProperty, FormLabels.SqliteDatabaseFailedLoad_OK));
            style.Setters.Add(new Setter(MessageBox.CancelButtonContentProperty, FormLabels.SqliteDatabaseFailedLoad_Cancel));
            
            return style;
        }
    }
}
