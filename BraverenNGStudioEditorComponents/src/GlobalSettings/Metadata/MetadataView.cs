using System.Windows;
using System.Windows.Data;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.Metadata
{
    /// <summary>
    /// MetadataView instances MetadataControl
    /// </summary>
    public class MetadataView : View
    {
        /// <summary>
        /// Identifies this view for MVC
        /// </summary>
        public const string ViewId = "MetadataView";

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataView"/> class
        /// </summary>
        public MetadataView()
        {
            // One control per view, created eagerly; Model and Initialize both act on it.
            _userControl = new MetadataControl();
        }

        /// <summary>
        /// Gets or sets the model for this view
        /// </summary>
        public override IModel Model
        {
            set
            {
                base.Model = value;
                // The bindings set in Initialize resolve against this DataContext, so the model's
                // properties feed the control whichever of the two runs first.
                _userControl.DataContext = value;
            }
        }

        /// <summary>
        /// Gets the view name
        /// </summary>
        public override string ViewName
        {
            get { return ViewId; }
        }

        /// <summary>
        /// Gets the UI element
        /// </summary>
        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        /// <summary>
        /// Initialize MetadataView's MetadataControl dependency properties' bindings
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            // Two-way, so the control's coerced value flows back into the model and from there to
            // the control panel adapter.
            var tagNameBinding = new Binding("CurrentTag")
            {
                Mode = BindingMode.TwoWay
            };

            _userControl.SetBinding(
                MetadataControl.TagNameProperty,
                tagNameBinding);

            var collectionNameBinding = new Binding("CurrentCollection")
            {
                Mode = BindingMode.TwoWay,
            };

            _userControl.SetBinding(
                MetadataControl.CollectionNameProperty,
                collectionNameBinding);
        }

        private readonly MetadataControl _userControl;
    }
}
