using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Base of the editors that edit one subfield value (a document, reference, coordinates...)
    /// held in Value, for a host that shows the editor in its own window. Not abstract, because
    /// XAML roots need a usable parameterless constructor.
    /// </summary>
    public class SubfieldEditorBase : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(SubfieldEditorBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        /// <summary>
        /// The value being edited.
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Raised when Value is replaced, and when a derived editor reports a change made inside it.
        /// </summary>
        public event DependencyPropertyChangedEventHandler ValuePropertyChanged;

        /// <summary>
        /// The object that owns the edited value, e.g. the entry of a reference.
        /// </summary>
        public IDeclarationData ParentObject { get; set; }

        /// <summary>
        /// The IDs already chosen by the other items of the parent list.
        /// </summary>
        public IEnumerable<string> ParentSelectionIDs { get; set; }

        public virtual bool IsBusy { get; protected set; }

        public virtual string WindowTitle
        {
            get { return null; }
        }

        /// <summary>
        /// The value a new item starts with.
        /// </summary>
        public virtual object DefaultValue
        {
            get { return null; }
        }

        /// <summary>
        /// The element to focus when the editor is shown.
        /// </summary>
        public virtual IInputElement GetInitialFocus()
        {
            return null;
        }

        public virtual bool IsValueEmpty()
        {
            return Value == null;
        }

        /// <summary>
        /// Takes the editor parameter given by the data template.
        /// </summary>
        public virtual void SetParameter(string parameter)
        {
        }

        /// <summary>
        /// First value of a key of a parsed parameter, or null when the key is absent.
        /// </summary>
        protected static string GetParameterValue(NameValueCollection parameters, string key)
        {
            var values = parameters.GetValues(key);
            return values == null ? null : values.First();
        }

        /// <summary>
        /// Tells the listeners that the value was changed inside (the object itself stays the same).
        /// </summary>
        protected void OnTriggerValueUpdated()
        {
            if (ValuePropertyChanged != null)
                ValuePropertyChanged(this, new DependencyPropertyChangedEventArgs(ValueProperty, Value, Value));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (SubfieldEditorBase)d;
            if (editor.ValuePropertyChanged != null)
                editor.ValuePropertyChanged(editor, e);
        }
    }
}
