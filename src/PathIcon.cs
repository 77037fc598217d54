using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MovieMaker.Themes {
    /// <summary>
    /// Draws the Geometry in Data through the default style keyed to this type.
    /// </summary>
    public class PathIcon : Control {

        public static readonly DependencyProperty DataProperty;
        static PathIcon() {
            DataProperty = DependencyProperty.Register(nameof(Data), typeof(Geometry), typeof(PathIcon), new PropertyMetadata(null));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PathIcon), new FrameworkPropertyMetadata(typeof(PathIcon)));
            // Not focusable, so Tab skips the icon.
            FocusableProperty.OverrideMetadata(typeof(PathIcon), new FrameworkPropertyMetadata(false));
        }

        public Geometry Data {
            get => (Geometry) GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
    }
}
