// Stand-in for MaterialDesignThemes.Wpf, which no registry here serves: content controls that lay a second piece of content (badge, drawer) over their main content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MaterialDesignThemes.Wpf
{
    internal static class LayerTemplate
    {
        /// <summary>
        /// A grid holding the control's Content and, above it, the content of overlayProperty, shown while visibleProperty
        /// (when given) is true.
        /// </summary>
        public static ControlTemplate Create(System.Type owner, string overlayProperty, string visibleProperty, HorizontalAlignment alignment)
        {
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            var overlay = new FrameworkElementFactory(typeof(ContentPresenter));
            overlay.SetBinding(ContentPresenter.ContentProperty, new Binding(overlayProperty) { RelativeSource = RelativeSource.TemplatedParent });
            overlay.SetValue(FrameworkElement.HorizontalAlignmentProperty, alignment);
            if (visibleProperty != null)
                overlay.SetBinding(UIElement.VisibilityProperty, new Binding(visibleProperty)
                {
                    RelativeSource = RelativeSource.TemplatedParent,
                    Converter = new BooleanToVisibilityConverter()
                });
            grid.AppendChild(overlay);

            return new ControlTemplate(owner) { VisualTree = grid };
        }
    }

    /// <summary>
    /// The badge is laid right-aligned over the content with no colour zone or placement settings,
    /// unlike MaterialDesignThemes, whose badge is a coloured, placed marker.
    /// </summary>
    public class Badged : ContentControl
    {
        public static readonly DependencyProperty BadgeProperty = DependencyProperty.Register(
            nameof(Badge), typeof(object), typeof(Badged), new PropertyMetadata(null));

        public Badged()
        {
            Template = LayerTemplate.Create(typeof(Badged), nameof(Badge), null, HorizontalAlignment.Right);
        }

        public object Badge
        {
            get => GetValue(BadgeProperty);
            set => SetValue(BadgeProperty, value);
        }
    }

    /// <summary>
    /// The drawer just appears at the left over the content while IsLeftDrawerOpen is true, with no
    /// slide animation or dimmed overlay as in MaterialDesignThemes.
    /// </summary>
    public class DrawerHost : ContentControl
    {
        public static readonly DependencyProperty IsLeftDrawerOpenProperty = DependencyProperty.Register(
            nameof(IsLeftDrawerOpen), typeof(bool), typeof(DrawerHost), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty LeftDrawerContentProperty = DependencyProperty.Register(
            nameof(LeftDrawerContent), typeof(object), typeof(DrawerHost), new PropertyMetadata(null));

        public DrawerHost()
        {
            Template = LayerTemplate.Create(typeof(DrawerHost), nameof(LeftDrawerContent), nameof(IsLeftDrawerOpen), HorizontalAlignment.Left);
        }

        public bool IsLeftDrawerOpen
        {
            get => (bool)GetValue(IsLeftDrawerOpenProperty);
            set => SetValue(IsLeftDrawerOpenProperty, value);
        }

        public object LeftDrawerContent
        {
            get => GetValue(LeftDrawerContentProperty);
            set => SetValue(LeftDrawerContentProperty, value);
        }
    }

    /// <summary>
    /// Adds nothing to ContentControl, so no rounded, shadowed card surface is drawn as
    /// MaterialDesignThemes does.
    /// </summary>
    public class Card : ContentControl
    {
    }

    public enum ColorZoneMode
    {
        Standard, Inverted, PrimaryLight, PrimaryMid, PrimaryDark, SecondaryLight, SecondaryMid, SecondaryDark, Light, Dark, Custom
    }

    /// <summary>
    /// Mode is stored but changes no colours here, unlike MaterialDesignThemes, where it sets the
    /// zone's background and foreground.
    /// </summary>
    public class ColorZone : ContentControl
    {
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
            nameof(Mode), typeof(ColorZoneMode), typeof(ColorZone), new PropertyMetadata(ColorZoneMode.Standard));

        public ColorZoneMode Mode
        {
            get => (ColorZoneMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }
    }

    /// <summary>
    /// Shows its content; FlipCommand turns IsFlipped over and raises IsFlippedChanged.
    /// </summary>
    public class Flipper : ContentControl
    {
        public static readonly System.Windows.Input.RoutedCommand FlipCommand = new System.Windows.Input.RoutedCommand();

        public static readonly DependencyProperty IsFlippedProperty = DependencyProperty.Register(
            nameof(IsFlipped), typeof(bool), typeof(Flipper), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsFlippedChanged));

        public static readonly RoutedEvent IsFlippedChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(IsFlippedChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(Flipper));

        public Flipper()
        {
            CommandBindings.Add(new System.Windows.Input.CommandBinding(FlipCommand, (s, e) => IsFlipped = !IsFlipped));
        }

        public event RoutedPropertyChangedEventHandler<bool> IsFlippedChanged
        {
            add => AddHandler(IsFlippedChangedEvent, value);
            remove => RemoveHandler(IsFlippedChangedEvent, value);
        }

        public bool IsFlipped
        {
            get => (bool)GetValue(IsFlippedProperty);
            set => SetValue(IsFlippedProperty, value);
        }

        private static void OnIsFlippedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Flipper)d).RaiseEvent(new RoutedPropertyChangedEventArgs<bool>((bool)e.OldValue, (bool)e.NewValue) { RoutedEvent = IsFlippedChangedEvent });
    }
}
