/*
 * Shows one UIElement in the adorner layer above the adorned element by making it the adorner's
 * sole visual child; measure forwards the constraint to it and arrange stretches it over the
 * adorner's full final size.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Adorner that shows one element (its Content, e.g. set in XAML) over the adorned element,
    /// laid out to the size of the adorner.
    /// </summary>
    [ContentProperty("Content")]
    public class AdornerContentPresenter : Adorner
    {
        private UIElement _content;

        public AdornerContentPresenter(UIElement adornedElement) : base(adornedElement)
        {
        }

        public UIElement Content
        {
            get { return _content; }
            // The old child is detached before the new one is attached, which keeps the adorner at
            // no more than one visual child.
            set
            {
                if (_content != null)
                    RemoveVisualChild(_content);
                _content = value;
                if (_content != null)
                    AddVisualChild(_content);
            }
        }

        protected override int VisualChildrenCount
        {
            get { return _content == null ? 0 : 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _content;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (_content != null)
                _content.Measure(constraint);
            // The content is measured, but the adorner's own desired size still comes from the
            // base Adorner, not from the content.
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_content != null)
                _content.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
