/*
 * A WPF adorner that overlays a FrameworkElement with a validation border and message, drawn from
 * a nested model that serves as its DataContext. It builds a dotted validation path by joining the
 * ValidationPath values found on the element's ancestors with the element's own relative path. It
 * then filters incoming PR3ValidationResult sets against that path and writes the first message
 * type in enum order, plus the combined texts, into the model. It adds itself to the adorner layer
 * on the first layout pass where both a layer and a window exist. After an unload, it hooks Loaded
 * so it can re-register in the window's adorner list, re-add itself and refresh its results.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Data;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Interaction logic for PR3ValidationAdorner.xaml
    /// </summary>
    public partial class PR3ValidationAdorner : AdornerContentPresenter
    {
        // member vars
        private string _validationPath;
        /// <summary>
        /// Kept so that ReparentValidationPath can rebuild the full path later with the same
        /// relative part.
        /// </summary>
        private string _relativePath;
        private ValidationAdornerModel model;

        /// <summary>
        /// Format for parent path, separator and relative path.
        /// </summary>
        private const string VALIDATION_PATH_CONCAT = "{0}{1}{2}";

        /// <summary>
        /// Set once the adorner has been added to the adorner layer from LayoutUpdated, so that
        /// handler adds it only once.
        /// </summary>
        private bool isAttached = false;
        /// <summary>
        /// Ensures the Loaded handler is subscribed only once, even if Unloaded fires repeatedly.
        /// </summary>
        private bool isLoadedAttached = false;

        /// <summary>
        /// tries to find the current full validation path
        /// </summary>
        /// <param name="relativePath"></param>
        private string GetFullValidationPath(string relativePath)
        {
            // The walk starts in the logical tree; whichever helper finds the first parent is then
            // used for the whole climb.
            Func<DependencyObject, DependencyObject> getVisualOrLogicalParent = LogicalTreeHelper.GetParent;

            DependencyObject parent = model != null ? getVisualOrLogicalParent(model.AdornedElementAsFrameworkElement) : null;
            // An element without a logical parent, such as one inside a template, is resolved
            // through the visual tree instead.
            if (parent == null)
            {
                getVisualOrLogicalParent = VisualTreeHelper.GetParent;
                parent = getVisualOrLogicalParent(model.AdornedElementAsFrameworkElement);
            }

            List<string> parentPathSegments = new List<string>();
            while (parent != null)
            {
                // Reads the attached ValidationPath of each ancestor; null or whitespace values
                // add no segment.
                string validationPath = parent.GetValue(PR3ValidationUI.ValidationPathProperty) as string;
                if (!string.IsNullOrWhiteSpace(validationPath))
                {
                    parentPathSegments.Add(validationPath);
                }

                parent = getVisualOrLogicalParent(parent);
            }

            // correct the order, we add in reverse because we go up in the tree to calc the full path
            parentPathSegments.Reverse();

            // Segments are gathered nearest-first, for example "Address" then "Customer", so after
            // reversing this gives "Customer.Address".
            string parentPath = string.Join(".", parentPathSegments.ToArray());

            // With parent "Customer.Address" and relative "Street" the result is
            // "Customer.Address.Street"; if either part is blank, the relative path is returned
            // unchanged, even if it is null.
            if (!string.IsNullOrWhiteSpace(parentPath) && !string.IsNullOrWhiteSpace(relativePath))
            {
                return string.Format(VALIDATION_PATH_CONCAT, parentPath, ".", relativePath);
            }
            else
            {
                return relativePath;
            }
        }

        /// <summary>
        /// sets the current validation path
        /// </summary>
        /// <param name="relativePath"></param>
        public void SetCurrentValidationPath(string relativePath)
        {
            _relativePath = relativePath;
            // The full path depends on the ancestors at the time of this call, so it goes stale if
            // the element moves in the tree.
            _validationPath = GetFullValidationPath(relativePath);
        }

        /// <summary>
        /// updates the reference to the parent to trigger a search through the tree for the parent full pathing information
        /// </summary>
        public void ReparentValidationPath()
        {
            // Recomputes from the stored relative path against the current ancestors.
            _validationPath = GetFullValidationPath(_relativePath);
        }

        /// <summary>
        /// updates this validation adorner with the specified results (if it's a match)
        /// </summary>
        /// <param name="results"></param>
        public void UpdateValidationResult(IEnumerable<PR3ValidationResult> results)
        {
            // Null when there is no resolved path or no results; ShowMessagesForChildren on the
            // adorned element decides whether results for descendant paths count or only exact
            // matches.
            IEnumerable<PR3ValidationResult> relevantResults = string.IsNullOrWhiteSpace(_validationPath) || results == null ? null :
                (PR3ValidationUI.GetShowMessagesForChildren((FrameworkElement)AdornedElement) ? results.Where(r => r.MatchesChildPath(_validationPath)) : results.Where(r => r.MatchesExactPath(_validationPath)));

            if (relevantResults == null || !relevantResults.Any())
            {
                // Only the type is cleared; this hides the border colour but leaves MessageText as
                // it was.
                model.MessageType = null;
            }
            else
            {
                // Ordering ascending and taking First picks the lowest enum value among the
                // matching types.
                model.MessageType = relevantResults
                                    .Select(r => r.MessageType)
                                    .OrderBy(t => t)
                                    .First();

                // Texts are ordered by their type and duplicates removed, so two results with the
                // same text show once; entries are separated by a blank line.
                model.MessageText = string.Join(Environment.NewLine + Environment.NewLine,
                                                relevantResults.OrderBy(r => r.MessageType)
                                                   .Select(r => r.MessageText)
                                                   .Distinct().ToArray());
            }
        }

        /// <summary>
        /// Builds a model with no adorned element and hooks no events; the path stays null, so
        /// UpdateValidationResult always clears the message type.
        /// </summary>
        public PR3ValidationAdorner() : base(null)
        {
            InitializeComponent();

            model = new ValidationAdornerModel();
            this.DataContext = model;
        }

        /// <summary>
        /// inits an adorner 
        /// </summary>
        /// <param name="adornedElement"></param>
        public PR3ValidationAdorner(FrameworkElement adornedElement) : base(adornedElement)
        {
            InitializeComponent();

            // One-way bindings to ActualWidth and ActualHeight keep the overlay the same size as
            // the adorned element.
            this.SetBinding(FrameworkElement.WidthProperty,
                new Binding() { Path = new PropertyPath("ActualWidth"), Source = adornedElement, Mode = BindingMode.OneWay });
            this.SetBinding(FrameworkElement.HeightProperty,
                new Binding() { Path = new PropertyPath("ActualHeight"), Source = adornedElement, Mode = BindingMode.OneWay });

            AdornedElement.IsVisibleChanged += AdornedElement_IsVisibleChanged;

            // setup the model
            model = new ValidationAdornerModel();
            model.AdornedElementAsFrameworkElement = adornedElement;
            // Only Unloaded is hooked here; the Loaded handler is added after the first unload.
            model.AdornedElementAsFrameworkElement.Unloaded += PR3ValidationAdorner_Unloaded;
            // set validation path
            SetCurrentValidationPath(PR3ValidationUI.GetValidationPath(adornedElement));

            DataContext = model;
            // Adding to the adorner layer is deferred to layout passes, because the layer and
            // window may not exist yet during construction.
            LayoutUpdated += PR3ValidationAdorner_LayoutUpdated;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        void PR3ValidationAdorner_LayoutUpdated(object sender, EventArgs e)
        {
            // The model can be null here only if construction has not finished.
            if (model == null)
            {
                return;
            }

            // try to add ourself to the visual tree of the adorner... if possible
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(model.AdornedElementAsFrameworkElement);
            // Assigned on every pass, even before attaching; the Loaded and Unloaded handlers do
            // nothing while this is null.
            attachedWindow = Window.GetWindow(model.AdornedElementAsFrameworkElement);
            if (adornerLayer != null && attachedWindow != null && !isAttached)
            {
                isAttached = true;
                adornerLayer.Add(this);

                // Unsubscribing after a successful add stops later layout passes from repeating
                // this work.
                LayoutUpdated -= PR3ValidationAdorner_LayoutUpdated;

                // also update the validation path - now that we have the layout, we can resolve the proper path
                SetCurrentValidationPath(PR3ValidationUI.GetValidationPath(model.AdornedElementAsFrameworkElement));

                // Also set the current validation results if they are available
                IEnumerable<PR3ValidationResult> currentResults = PR3ValidationUI.GetLastValidationResults(attachedWindow);
                if (currentResults != null)
                {
                    UpdateValidationResult(currentResults);
                }
            }
        }

        /// <summary>
        /// The window found during layout; it gives access to the window-wide adorner list and the
        /// last validation results.
        /// </summary>
        Window attachedWindow = null;
        private void AdornedElement_Loaded(object sender, RoutedEventArgs e)
        {
            // Nothing can be registered until a layout pass has found a window.
            if (attachedWindow == null || model == null || model.AdornedElementAsFrameworkElement == null)
            {
                return;
            }

            // update validation path
            SetCurrentValidationPath(PR3ValidationUI.GetValidationPath(AdornedElement));

            // Registers this adorner on the element and in the window's list; the Contains check
            // keeps the list free of duplicates.
            PR3ValidationUI.SetValidationAdorner(model.AdornedElementAsFrameworkElement, this);
            IList<PR3ValidationAdorner> containedAdorners = PR3ValidationUI.GetContainedValidationAdorners(attachedWindow);
            // add us if we are not contained yet
            if (!containedAdorners.Contains(this))
            {
                containedAdorners.Add(this);
            }

            // try to add again
            if (LogicalTreeHelper.GetParent(this) == null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(model.AdornedElementAsFrameworkElement);
                if (adornerLayer != null)
                {
                    adornerLayer.Add(this);
                }
            }

            // update if possible
            UpdateValidationResult(PR3ValidationUI.GetLastValidationResults(attachedWindow));
        }

        private void PR3ValidationAdorner_Unloaded(object sender, RoutedEventArgs e)
        {
            if (attachedWindow == null || model == null || model.AdornedElementAsFrameworkElement == null)
            {
                return;
            }

            // remove unused (unloaded) adorners
            IList<PR3ValidationAdorner> containedAdorners = PR3ValidationUI.GetContainedValidationAdorners(attachedWindow);
            // ToList takes a snapshot so the list can be changed inside the loop; it removes each
            // adorner whose element is no longer in any window, which may include this one.
            foreach (PR3ValidationAdorner unused in containedAdorners.Where(x => Window.GetWindow(x.AdornedElement) == null).ToList())
            {
                containedAdorners.Remove(unused);
            }

            // Hooking Loaded here means a later reload of the element runs the re-registration
            // path.
            if (!isLoadedAttached)
            {
                model.AdornedElementAsFrameworkElement.Loaded += AdornedElement_Loaded;
                isLoadedAttached = true;
            }
        }

        void AdornedElement_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (model != null)
            {
                // NewValue carries the boxed bool value of IsVisible.
                model.IsParentVisible = (bool)e.NewValue;
            }
        }

        /// <summary>
        /// returns the resolved validation path
        /// </summary>
        public string ResolvedValidationPath
        {
            // Null until a path is set, or when both the relative path and the parent segments are
            // empty.
            get { return _validationPath; }
        }

        /// <summary>
        /// Holds display state for the adorner's bindings; setters raise change notifications for
        /// their own property and for any derived properties.
        /// </summary>
        public class ValidationAdornerModel : PropertyChangeBase
        {
            private FrameworkElement _adornedElementAsFrameworkElement;
            public FrameworkElement AdornedElementAsFrameworkElement
            {
                get { return _adornedElementAsFrameworkElement; }
                set
                {
                    _adornedElementAsFrameworkElement = value;
                    OnPropertyChanged("AdornedElementAsFrameworkElement");
                }
            }

            private string _validationPathDebug;
            public string ValidationPathDebug
            {
                get { return _validationPathDebug; }
                set
                {
                    _validationPathDebug = value;
                    OnPropertyChanged("ValidationPathDebug");
                }
            }

            /// <summary>
            /// Computed from MessageType and has no backing field; it is refreshed through the
            /// notification raised by the MessageType setter.
            /// </summary>
            public Brush BorderBrush
            {
                get
                {
                    if (MessageType != null)
                    {
                        // A missing type, or any value other than these three, falls through to
                        // Transparent.
                        switch (MessageType.Value)
                        {
                            case ValidationMessageType.Error: return Brushes.Red;
                            case ValidationMessageType.Warning: return Brushes.Gold;
                            case ValidationMessageType.Info: return Brushes.Gray;
                        }
                    }

                    return Brushes.Transparent;
                }
            }

            /// <summary>
            /// Starts as visible so the adorner shows before any IsVisibleChanged event arrives.
            /// </summary>
            private bool _isParentVisible = true;
            public bool IsParentVisible
            {
                get { return _isParentVisible; }
                set
                {
                    _isParentVisible = value;
                    // Raises AdornerVisibility rather than its own name, because the derived
                    // visibility is what changes.
                    OnPropertyChanged("AdornerVisibility");
                }
            }

            /// <summary>
            /// Collapsed whenever the adorned element is not visible, and Visible otherwise.
            /// </summary>
            public Visibility AdornerVisibility
            {
                get
                {
                    if (!_isParentVisible)
                    {
                        return Visibility.Collapsed;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }
                }
            }

            private ValidationMessageType? _messageType;
            public ValidationMessageType? MessageType
            {
                get { return _messageType; }
                set
                {
                    _messageType = value;
                    // Notifies the dependent BorderBrush and AdornerVisibility along with
                    // MessageType itself.
                    OnPropertyChanged("MessageType");
                    OnPropertyChanged("BorderBrush");
                    OnPropertyChanged("AdornerVisibility");
                }
            }

            /// <summary>
            /// Joined text from the matching results; it is left unchanged when no results match.
            /// </summary>
            private string _messageText;
            public string MessageText
            {
                get { return _messageText; }
                set
                {
                    _messageText = value;
                    OnPropertyChanged("MessageText");
                }
            }
        }
    }
}
