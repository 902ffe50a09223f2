using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    public class EntryColumn
    {
        public Binding Binding { get; set; }

        public string HeaderText { get; set; }
        
        public string StringFormat { get; set; }
        /// <summary>
        /// Gets or sets the ID for this column in the Entry View. This should be a unique value per column, preferrably
        /// the binding path. It is used in order to persist the user's decisions to display/hide columns in the entry view.
        /// </summary>
        public string ColumnID { get; set; }
        public EntryColumn(Binding binding, string headerText, string columnId)
        {
            Binding = binding;
            HeaderText = headerText;
            ColumnID = columnId;
        }

        public EntryColumn(string bindingPath, string headerText)
        {
            Binding = new Binding(bindingPath);
            HeaderText = headerText;
            ColumnID = bindingPath;
        }

        public EntryColumn(string bindingPath, string stringFormat, string headerText)
        {
            Binding = new Binding(bindingPath);
            Binding.StringFormat = stringFormat;
            HeaderText = headerText;
            ColumnID = bindingPath;
        }

        public EntryColumn(string bindingPath, IValueConverter converter, string headerText)
        {
            Binding = new Binding(bindingPath);
            Binding.Converter = converter;
            HeaderText = headerText;
            ColumnID = bindingPath;
        }

        public EntryColumn(string bindingPath, string stringFormat, IValueConverter converter, CultureInfo converterCulture, string headerText)
        {
            Binding = new Binding(bindingPath);
            Binding.StringFormat = stringFormat;
            Binding.Converter = converter;
            Binding.ConverterCulture = converterCulture;
            HeaderText = headerText;
            ColumnID = bindingPath;
        }


    }// EntryColumn
}
