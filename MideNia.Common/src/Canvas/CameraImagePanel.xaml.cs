/*
 * Implements a WPF panel of toggle buttons for an image canvas. Each bool dependency property
 * either shows or collapses a button, or mirrors its checked state. A button click writes the
 * button's new state back into its property, so clicks and external bindings both go through the
 * same change callback. Some callbacks forward the state to the `IImageCanvasView` given through
 * `SetParentCanvas` and refresh it; others raise an event, and the two coordinate-system toggles
 * keep each other consistent. While loaded, the panel also listens on its host window for Shift+S
 * and asks a data context that implements `IDebugImagesSavingViewModel` to save the visible
 * images.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Infrastructure;
using MideNia.Common.Notifications;

namespace MideNia.Common.Canvas
{
    public partial class CameraImagePanel : UserControl
    {
        /// <summary>
        /// Window whose `KeyDown` this panel is currently subscribed to; non-null means a
        /// subscription exists. `OnLoaded` and `OnUnloaded` keep the subscription and this field
        /// paired.
        /// </summary>
        private Window _keyEventWindow;
        /// <summary>
        /// Upper end of the 1..`MaxLineWidthMultiplier` cycle stepped through by
        /// `OnLineWidthMultiplierButtonClick`.
        /// </summary>
        private const int MaxLineWidthMultiplier = 3;

        #region Dependency Properties

        /// <summary>
        /// A `PropertyChangedCallback` runs only when the value changes, never for the registered
        /// default. Until one of these properties is first set to a different value, the matching
        /// button keeps the visibility, checked or enabled state declared in XAML.
        /// </summary>
        public static readonly DependencyProperty IsEnableAntiAliasingButtonVisibleProperty =
            DependencyProperty.Register(nameof(IsEnableAntiAliasingButtonVisible), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsEnableAntiAliasingButtonVisibleChanged));

        public static readonly DependencyProperty IsEnableAntiAliasingButtonCheckedProperty =
            DependencyProperty.Register(nameof(IsEnableAntiAliasingButtonChecked), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsEnableAntiAliasingButtonCheckedChanged));

        public static readonly DependencyProperty IsShowAlignmentGridButtonVisibleProperty =
            DependencyProperty.Register(nameof(IsShowAlignmentGridButtonVisible), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsShowAlignmentGridButtonVisibleChanged));

        public static readonly DependencyProperty IsShowAlignmentGridButtonCheckedProperty =
            DependencyProperty.Register(nameof(IsShowAlignmentGridButtonChecked), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsShowAlignmentGridButtonCheckedChanged));

        public static readonly DependencyProperty IsShowCoordinateSystemButtonVisibleProperty =
            DependencyProperty.Register(nameof(IsShowCoordinateSystemButtonVisible), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsShowCoordinateSystemButtonVisibleChanged));

        public static readonly DependencyProperty IsShowCoordinateSystemButtonEnabledProperty =
            DependencyProperty.Register(nameof(IsShowCoordinateSystemButtonEnabled), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsShowCoordinateSystemButtonEnabledChanged));

        public static readonly DependencyProperty IsShowCoordinateSystemButtonCheckedProperty =
            DependencyProperty.Register(nameof(IsShowCoordinateSystemButtonChecked), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsShowCoordinateSystemButtonCheckedChanged));

        public static readonly DependencyProperty IsUnlockCoordinateSystemButtonVisibleProperty =
            DependencyProperty.Register(nameof(IsUnlockCoordinateSystemButtonVisible), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsUnlockCoordinateSystemButtonVisibleChanged));

        public static readonly DependencyProperty IsUnlockCoordinateSystemButtonEnabledProperty =
            DependencyProperty.Register(nameof(IsUnlockCoordinateSystemButtonEnabled), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsUnlockCoordinateSystemButtonEnabledChanged));

        public static readonly DependencyProperty IsUnlockCoordinateSystemButtonCheckedProperty =
            DependencyProperty.Register(nameof(IsUnlockCoordinateSystemButtonChecked), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsUnlockCoordinateSystemButtonCheckedChanged));

        public static readonly DependencyProperty IsShowSecondaryCamerasButtonVisibleProperty =
            DependencyProperty.Register(nameof(IsShowSecondaryCamerasButtonVisible), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsShowSecondaryCamerasButtonVisibleChanged));

        public static readonly DependencyProperty IsShowSecondaryCamerasButtonCheckedProperty =
            DependencyProperty.Register(nameof(IsShowSecondaryCamerasButtonChecked), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsShowSecondaryCamerasButtonCheckedChanged));

        public static readonly DependencyProperty
            ShowSecondaryCamerasButtonHasWarningProperty = DependencyProperty.Register(
                nameof(ShowSecondaryCamerasButtonHasWarning), typeof(bool), typeof(CameraImagePanel),
                new PropertyMetadata(false, OnShowSecondaryCamerasButtonHasWarningChanged));

        public static readonly DependencyProperty IsShowBrightnessIndicatorButtonVisibleProperty =
            DependencyProperty.Register(nameof(IsShowBrightnessIndicatorButtonVisible), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsShowBrightnessIndicatorButtonVisibleChanged));

        /// <summary>
        /// Defaults to true, unlike the other enabled flags. Because the callback does not run for
        /// the default, the button's `IsEnabled` comes from XAML until this property is set to
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsShowBrightnessIndicatorButtonEnabledProperty =
            DependencyProperty.Register(nameof(IsShowBrightnessIndicatorButtonEnabled), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(true, OnIsShowBrightnessIndicatorButtonEnabledChanged));

        public static readonly DependencyProperty IsShowBrightnessIndicatorButtonCheckedProperty =
            DependencyProperty.Register(nameof(IsShowBrightnessIndicatorButtonChecked), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsShowBrightnessIndicatorButtonCheckedChanged));

        public static readonly DependencyProperty IsMapPointsToFirstCameraButtonVisibleProperty =
            DependencyProperty.Register(nameof(IsMapPointsToFirstCameraButtonVisible), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsMapPointsToFirstCameraButtonVisibleChanged));

        public static readonly DependencyProperty IsMapPointsToFirstCameraButtonCheckedProperty =
            DependencyProperty.Register(nameof(IsMapPointsToFirstCameraButtonChecked), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsMapPointsToFirstCameraButtonCheckedChanged));

        /// <summary>
        /// Defaults to true, so the line-width button is only touched by code once this is set to
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsLineWidthMultiplierButtonVisibleProperty =
            DependencyProperty.Register(nameof(IsLineWidthMultiplierButtonVisible), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(true, OnIsLineWidthMultiplierButtonVisibleChanged));

        /// <summary>
        /// Defaults to 1. As with the other properties, the callback does not run for the default,
        /// so the "1x" label and the canvas multiplier are only written on the first real change.
        /// </summary>
        public static readonly DependencyProperty LineWidthMultiplierProperty =
            DependencyProperty.Register(nameof(LineWidthMultiplier), typeof(int),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(1, OnLineWidthMultiplierChanged));

        public static readonly DependencyProperty IsMultipleProbeSelectionButtonVisibleProperty =
            DependencyProperty.Register(nameof(IsMultipleProbeSelectionButtonVisible), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsMultipleProbeSelectionButtonVisibleChanged));

        public static readonly DependencyProperty IsMultipleProbeSelectionButtonCheckedProperty =
            DependencyProperty.Register(nameof(IsMultipleProbeSelectionButtonChecked), typeof(bool),
                                        typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsMultipleProbeSelectionButtonCheckedChanged));

        /// <summary>
        /// Focus-tool and highlights buttons have no visibility property here, so their visibility
        /// is controlled only by XAML.
        /// </summary>
        public static readonly DependencyProperty IsShowFocusToolButtonCheckedProperty =
            DependencyProperty.Register(nameof(IsShowFocusToolButtonChecked), typeof(bool), typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsShowFocusToolButtonCheckedChanged));

        /// <summary>
        /// The callback is named for "enabled" but handles the checked state of the highlights
        /// button.
        /// </summary>
        public static readonly DependencyProperty IsShowHighlightsButtonCheckedProperty =
            DependencyProperty.Register(nameof(IsShowHighlightsButtonChecked), typeof(bool), typeof(CameraImagePanel),
                                        new PropertyMetadata(false, OnIsShowHighlightsEnabledChanged));

        #endregion

        /// <summary>
        /// Canvas the toggles act on. It stays null until `SetParentCanvas` is called, and every
        /// method that uses it checks for null first.
        /// </summary>
        private IImageCanvasView ImageCanvasView { get; set; }

        /// <summary>
        /// These four events are raised from the change callbacks, with the panel as sender, after
        /// the button state has been updated. They fire only on a real value change, whether it
        /// came from a click or from code.
        /// </summary>
        public event EventHandler ShowAlignmentGridButtonCheckedChanged;
        public event EventHandler ShowCoordinateSystemButtonCheckedChanged;
        public event EventHandler UnlockCoordinateSystemButtonCheckedChanged;
        public event EventHandler MultipleProbeSelectionButtonCheckedChanged;

        /// <summary>
        /// Loaded and Unloaded can each fire more than once as the control enters and leaves the
        /// visual tree. The window key hook is therefore attached and detached per load instead of
        /// once in the constructor.
        /// </summary>
        public CameraImagePanel()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }
        
        /// <summary>
        /// Only stores the reference. Properties already checked before this call are not pushed to
        /// the canvas; the canvas learns of them only on their next change.
        /// </summary>
        public void SetParentCanvas(IImageCanvasView imageCanvasView)
        {
            ImageCanvasView = imageCanvasView;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Prevents a second `KeyDown` subscription if Loaded fires again without an Unloaded
            // in between.
            if (_keyEventWindow != null)
            {
                return;
            }

            // `GetWindow` returns null when the panel is not hosted in a window. In that case the
            // field stays null, so the next Loaded tries again.
            _keyEventWindow = Window.GetWindow(this);
            if (_keyEventWindow != null)
            {
                _keyEventWindow.KeyDown += ParentWindow_OnKeyDown;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_keyEventWindow == null)
            {
                return;
            }

            // Detaching stops the window from calling into, and holding a reference to, a panel
            // that has left the tree.
            _keyEventWindow.KeyDown -= ParentWindow_OnKeyDown;
            _keyEventWindow = null;
        }

        private void ParentWindow_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Shift is tested as a bit in the modifier mask, so Ctrl+Shift+S also passes. Plain S,
            // or any other key, returns at once.
            if (!(e.Key == System.Windows.Input.Key.S
                  && (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift)
                  == System.Windows.Input.ModifierKeys.Shift))
            {
                return;
            }

            // Skips the shortcut while a `TextBox` or `RichTextBox` has keyboard focus, so typing
            // a capital S is not turned into a save request.
            if (System.Windows.Input.Keyboard.FocusedElement is System.Windows.Controls.Primitives.TextBoxBase)
            {
                return;
            }

            // Acts only when the panel is visible and enabled and its data context implements the
            // save interface. `Handled` is set only when a save was actually requested, so every
            // other key press passes on untouched.
            if (IsVisible && IsEnabled && DataContext is IDebugImagesSavingViewModel vm)
            {
                vm.RequestSaveVisibleImages();
                e.Handled = true;
            }
        }

        #region Enable Anti-Aliasing Button

        /// <summary>
        /// The CLR wrappers only forward to `GetValue` and `SetValue`; bindings bypass them. Any
        /// logic for a property therefore belongs in its static change callback, not in the setter.
        /// </summary>
        public bool IsEnableAntiAliasingButtonVisible
        {
            get => (bool)GetValue(IsEnableAntiAliasingButtonVisibleProperty);
            set => SetValue(IsEnableAntiAliasingButtonVisibleProperty, value);
        }

        private static void OnIsEnableAntiAliasingButtonVisibleChanged(DependencyObject d,
                                                                       DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because each property is registered with `CameraImagePanel` as its
            // owner type.
            var panel = (CameraImagePanel)d;
            // `Collapsed` rather than `Hidden` is used, so a hidden button takes no layout space.
            panel.EnableAntiAliasingBtn.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool IsEnableAntiAliasingButtonChecked
        {
            get => (bool)GetValue(IsEnableAntiAliasingButtonCheckedProperty);
            set => SetValue(IsEnableAntiAliasingButtonCheckedProperty, value);
        }

        private static void OnIsEnableAntiAliasingButtonCheckedChanged(DependencyObject d,
                                                                       DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            // Setting `IsChecked` from code does not raise the button's `Click` event. This keeps
            // the click handler from writing the value back and looping.
            panel.EnableAntiAliasingBtn.IsChecked = (bool)e.NewValue;
        }

        private void OnEnableAntiAliasingButtonClick(object sender, RoutedEventArgs e)
        {
            // `Click` runs after the toggle has flipped, so `IsChecked` already holds the new
            // state. Comparing with true maps the nullable null (indeterminate) state to false.
            // This property only updates the button; anything else must observe the dependency
            // property itself.
            IsEnableAntiAliasingButtonChecked = true == EnableAntiAliasingBtn.IsChecked;
        }

        #endregion

        #region Show Alignment Grid Button

        public bool IsShowAlignmentGridButtonVisible
        {
            get => (bool)GetValue(IsShowAlignmentGridButtonVisibleProperty);
            set => SetValue(IsShowAlignmentGridButtonVisibleProperty, value);
        }

        private static void OnIsShowAlignmentGridButtonVisibleChanged(DependencyObject d,
                                                                      DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            panel.ShowAlignmentGridBtn.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool IsShowAlignmentGridButtonChecked
        {
            get => (bool)GetValue(IsShowAlignmentGridButtonCheckedProperty);
            set => SetValue(IsShowAlignmentGridButtonCheckedProperty, value);
        }

        private static void OnIsShowAlignmentGridButtonCheckedChanged(DependencyObject d,
                                                                      DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            panel.ShowAlignmentGridBtn.IsChecked = (bool)e.NewValue;
            // Raised after the button is updated, so a handler that reads the button or the
            // property sees the new value.
            panel.ShowAlignmentGridButtonCheckedChanged?.Invoke(panel, EventArgs.Empty);
        }

        private void OnShowAlignmentGridButtonClick(object sender, RoutedEventArgs e)
        {
            IsShowAlignmentGridButtonChecked = true == ShowAlignmentGridBtn.IsChecked;
        }

        #endregion

        #region Show Coordinate System Button

        /// <summary>
        /// For this toggle there are separate properties for visibility, enabled state and checked
        /// state. The checked state is tied to the unlock toggle through the callbacks below.
        /// </summary>
        public bool IsShowCoordinateSystemButtonVisible
        {
            get => (bool)GetValue(IsShowCoordinateSystemButtonVisibleProperty);
            set => SetValue(IsShowCoordinateSystemButtonVisibleProperty, value);
        }

        private static void OnIsShowCoordinateSystemButtonVisibleChanged(DependencyObject d,
                                                                         DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            panel.ShowCoordinateSystemBtn.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool IsShowCoordinateSystemButtonEnabled
        {
            get => (bool)GetValue(IsShowCoordinateSystemButtonEnabledProperty);
            set => SetValue(IsShowCoordinateSystemButtonEnabledProperty, value);
        }

        private static void OnIsShowCoordinateSystemButtonEnabledChanged(DependencyObject d,
                                                                         DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            // Disabling this button leaves its checked state as it is, unlike the unlock and
            // brightness buttons, which are unchecked when disabled.
            panel.ShowCoordinateSystemBtn.IsEnabled = (bool)e.NewValue;
        }

        public bool IsShowCoordinateSystemButtonChecked
        {
            get => (bool)GetValue(IsShowCoordinateSystemButtonCheckedProperty);
            set => SetValue(IsShowCoordinateSystemButtonCheckedProperty, value);
        }

        private static void OnIsShowCoordinateSystemButtonCheckedChanged(DependencyObject d,
                                                                         DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            var isChecked = (bool)e.NewValue;
            panel.ShowCoordinateSystemBtn.IsChecked = isChecked;
            // Keeps the rule that unlock may be checked only while show is checked. Tracing show
            // true→false with unlock true: unlock is set to false, its callback unchecks its own
            // button, does not touch show, and raises its event. Only then is
            // `ShowCoordinateSystemButtonCheckedChanged` raised, so the unlock event arrives
            // first.
            if (!isChecked)
            {
                panel.IsUnlockCoordinateSystemButtonChecked = false;
            }

            panel.ShowCoordinateSystemButtonCheckedChanged?.Invoke(panel, EventArgs.Empty);
        }

        private void OnShowCoordinateSystemButtonClick(object sender, RoutedEventArgs e)
        {
            IsShowCoordinateSystemButtonChecked = true == ShowCoordinateSystemBtn.IsChecked;
        }

        #endregion

        #region Unlock Coordinate System Button

        public bool IsUnlockCoordinateSystemButtonVisible
        {
            get => (bool)GetValue(IsUnlockCoordinateSystemButtonVisibleProperty);
            set => SetValue(IsUnlockCoordinateSystemButtonVisibleProperty, value);
        }

        private static void OnIsUnlockCoordinateSystemButtonVisibleChanged(DependencyObject d,
                                                                           DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            var isVisible = (bool)e.NewValue;
            // Visibility alone does not change the checked state, so a collapsed unlock button can
            // still be checked.
            panel.UnlockCoordinateSystemBtn.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool IsUnlockCoordinateSystemButtonEnabled
        {
            get => (bool)GetValue(IsUnlockCoordinateSystemButtonEnabledProperty);
            set => SetValue(IsUnlockCoordinateSystemButtonEnabledProperty, value);
        }

        private static void OnIsUnlockCoordinateSystemButtonEnabledChanged(DependencyObject d,
                                                                           DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            var isEnabled = (bool)e.NewValue;
            panel.UnlockCoordinateSystemBtn.IsEnabled = isEnabled;
            // Disabling also unchecks, and through the unlock callback raises
            // `UnlockCoordinateSystemButtonCheckedChanged`. Re-enabling does not restore the
            // previous checked state.
            if (!isEnabled)
            {
                panel.IsUnlockCoordinateSystemButtonChecked = false;
            }
        }

        public bool IsUnlockCoordinateSystemButtonChecked
        {
            get => (bool)GetValue(IsUnlockCoordinateSystemButtonCheckedProperty);
            set => SetValue(IsUnlockCoordinateSystemButtonCheckedProperty, value);
        }

        private static void OnIsUnlockCoordinateSystemButtonCheckedChanged(DependencyObject d,
                                                                           DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            var isChecked = (bool)e.NewValue;
            panel.UnlockCoordinateSystemBtn.IsChecked = isChecked;
            // Checking unlock forces show on. When show was off, its callback runs first, leaves
            // unlock alone because the new value is true, and raises the show event. The unlock
            // event follows, so subscribers see show before unlock. When show is already true,
            // nothing happens because the value does not change.
            if (isChecked)
            {
                panel.IsShowCoordinateSystemButtonChecked = true;
            }

            panel.UnlockCoordinateSystemButtonCheckedChanged?.Invoke(panel, EventArgs.Empty);
        }

        private void OnUnlockCoordinateSystemButtonClick(object sender, RoutedEventArgs e)
        {
            IsUnlockCoordinateSystemButtonChecked = true == UnlockCoordinateSystemBtn.IsChecked;
        }

        #endregion

        #region Show Secondary Cameras Button

        public bool IsShowSecondaryCamerasButtonVisible
        {
            get => (bool)GetValue(IsShowSecondaryCamerasButtonVisibleProperty);
            set => SetValue(IsShowSecondaryCamerasButtonVisibleProperty, value);
        }

        private static void OnIsShowSecondaryCamerasButtonVisibleChanged(DependencyObject d,
                                                                         DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            // Visibility is applied to the badged container around the button, not to the button
            // itself, so the warning badge is hidden together with it.
            panel.ShowSecondaryCamsBadged.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool IsShowSecondaryCamerasButtonChecked
        {
            get => (bool)GetValue(IsShowSecondaryCamerasButtonCheckedProperty);
            set => SetValue(IsShowSecondaryCamerasButtonCheckedProperty, value);
        }

        private static void OnIsShowSecondaryCamerasButtonCheckedChanged(DependencyObject d,
                                                                         DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            // Only mirrors the state into the button. No event is raised and the canvas is not
            // told, so consumers must read or bind the dependency property.
            panel.ShowSecondaryCamsBtn.IsChecked = (bool)e.NewValue;
        }

        public bool ShowSecondaryCamerasButtonHasWarning
        {
            get => (bool)GetValue(ShowSecondaryCamerasButtonHasWarningProperty);
            set => SetValue(ShowSecondaryCamerasButtonHasWarningProperty, value);
        }

        private static void OnShowSecondaryCamerasButtonHasWarningChanged(DependencyObject d,
                                                                          DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            var hasWarning = (bool)e.NewValue;
            // A new warning icon is created each time the flag turns true, and clearing the flag
            // removes the badge by setting it to null.
            panel.ShowSecondaryCamsBadged.Badge = hasWarning ? new MaterialDesignThemes.Wpf.PackIcon
            {
                Kind = MaterialDesignThemes.Wpf.PackIconKind.Warning
            } : null;
        }

        private void OnShowSecondaryCamerasButtonClick(object sender, RoutedEventArgs e)
        {
            IsShowSecondaryCamerasButtonChecked = true == ShowSecondaryCamsBtn.IsChecked;
        }

        #endregion

        #region Show Brightness Indicator Button

        public bool IsShowBrightnessIndicatorButtonVisible
        {
            get => (bool)GetValue(IsShowBrightnessIndicatorButtonVisibleProperty);
            set => SetValue(IsShowBrightnessIndicatorButtonVisibleProperty, value);
        }

        private static void OnIsShowBrightnessIndicatorButtonVisibleChanged(DependencyObject d,
                                                                            DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            panel.ShowBrightnessIndicatorBtn.Visibility =
                (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool IsShowBrightnessIndicatorButtonEnabled
        {
            get => (bool)GetValue(IsShowBrightnessIndicatorButtonEnabledProperty);
            set => SetValue(IsShowBrightnessIndicatorButtonEnabledProperty, value);
        }

        private static void OnIsShowBrightnessIndicatorButtonEnabledChanged(DependencyObject d,
                                                                            DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            var isEnabled = (bool)e.NewValue;
            panel.ShowBrightnessIndicatorBtn.IsEnabled = isEnabled;
            // Unchecking when disabled goes through the checked callback, which also turns the
            // indicator off on the canvas if one is set.
            if (!isEnabled)
            {
                panel.IsShowBrightnessIndicatorButtonChecked = false;
            }
        }

        public bool IsShowBrightnessIndicatorButtonChecked
        {
            get => (bool)GetValue(IsShowBrightnessIndicatorButtonCheckedProperty);
            set => SetValue(IsShowBrightnessIndicatorButtonCheckedProperty, value);
        }

        private static void OnIsShowBrightnessIndicatorButtonCheckedChanged(DependencyObject d,
                                                                            DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            var isChecked = (bool)e.NewValue;
            panel.ShowBrightnessIndicatorBtn.IsChecked = isChecked;
            // Without a canvas, only the button is updated. The value is not replayed when
            // `SetParentCanvas` is called later.
            if (panel.ImageCanvasView == null)
            {
                return;
            }

            // The flag is set before `RefreshCanvas`, so the redraw uses the new setting. The same
            // order is used by every toggle that affects the canvas.
            panel.ImageCanvasView.ShowBrightnessIndicator = isChecked;
            panel.ImageCanvasView.RefreshCanvas();
        }

        private void OnShowBrightnessIndicatorButtonClick(object sender, RoutedEventArgs e)
        {
            IsShowBrightnessIndicatorButtonChecked = true == ShowBrightnessIndicatorBtn.IsChecked;
        }

        #endregion

        #region Map Points To First Camera Button

        public bool IsMapPointsToFirstCameraButtonVisible
        {
            get => (bool)GetValue(IsMapPointsToFirstCameraButtonVisibleProperty);
            set => SetValue(IsMapPointsToFirstCameraButtonVisibleProperty, value);
        }
        
        private static void OnIsMapPointsToFirstCameraButtonVisibleChanged(DependencyObject d,
                                                                           DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            panel.MapPointsToFirstCameraBtn.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool IsMapPointsToFirstCameraButtonChecked
        {
            get => (bool)GetValue(IsMapPointsToFirstCameraButtonCheckedProperty);
            set => SetValue(IsMapPointsToFirstCameraButtonCheckedProperty, value);
        }

        private static void OnIsMapPointsToFirstCameraButtonCheckedChanged(DependencyObject d,
                                                                           DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            // Only mirrors the state into the button. No event is raised and no canvas member is
            // touched.
            panel.MapPointsToFirstCameraBtn.IsChecked = (bool)e.NewValue;
        }

        private void OnMapPointsToFirstCameraButtonClick(object sender, RoutedEventArgs e)
        {
            IsMapPointsToFirstCameraButtonChecked = true == MapPointsToFirstCameraBtn.IsChecked;
        }

        #endregion

        #region Line Width Multiplier Button

        public bool IsLineWidthMultiplierButtonVisible
        {
            get => (bool)GetValue(IsLineWidthMultiplierButtonVisibleProperty);
            set => SetValue(IsLineWidthMultiplierButtonVisibleProperty, value);
        }

        private static void OnIsLineWidthMultiplierButtonVisibleChanged(DependencyObject d,
                                                                        DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            panel.LineWidthMultiplierBtn.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public int LineWidthMultiplier
        {
            get => (int)GetValue(LineWidthMultiplierProperty);
            set => SetValue(LineWidthMultiplierProperty, value);
        }

        private static void OnLineWidthMultiplierChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            // The label shows the multiplier followed by "x", for example "2x". It is updated even
            // when no canvas is set.
            panel.LineWidthMultiplierBtn.Content = $"{e.NewValue}x";
            if (panel.ImageCanvasView == null)
            {
                return;
            }

            // The value is passed on without range checks, so a value set from code outside 1–3
            // reaches the canvas as it is.
            panel.ImageCanvasView.SetLineWidthMultiplier((int)e.NewValue);
            panel.ImageCanvasView.RefreshCanvas();
        }

        private void OnLineWidthMultiplierButtonClick(object sender, RoutedEventArgs e)
        {
            // Steps through the cycle: 1→2, 2→3, and 3→1 because 3 % 3 is 0. Values set from code
            // are folded back in: 5 gives 5 % 3 = 2, plus 1 = 3. Zero gives 1. -1 gives -1 % 3 =
            // -1 in C#, plus 1 = 0, and the next click then gives 1.
            LineWidthMultiplier = (LineWidthMultiplier % MaxLineWidthMultiplier) + 1;
        }

        #endregion

        #region Multiple Probe Selection Button

        private void OnCopyToClipboardButtonClick(object sender, RoutedEventArgs e)
        {
            // Does nothing while no canvas has been set.
            ImageCanvasView?.CopyImageToClipboard();
        }

        public bool IsMultipleProbeSelectionButtonVisible
        {
            get => (bool)GetValue(IsMultipleProbeSelectionButtonVisibleProperty);
            set => SetValue(IsMultipleProbeSelectionButtonVisibleProperty, value);
        }

        private static void OnIsMultipleProbeSelectionButtonVisibleChanged(DependencyObject d,
                                                                           DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            panel.MultipleProbeSelectionBtn.Visibility =
                (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool IsMultipleProbeSelectionButtonChecked
        {
            get => (bool)GetValue(IsMultipleProbeSelectionButtonCheckedProperty);
            set => SetValue(IsMultipleProbeSelectionButtonCheckedProperty, value);
        }

        private static void OnIsMultipleProbeSelectionButtonCheckedChanged(DependencyObject d,
                                                                           DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            panel.MultipleProbeSelectionBtn.IsChecked = (bool)e.NewValue;
            // Raised after the button is updated. This toggle has no other effect here, so
            // subscribers to this event or the property decide what it changes.
            panel.MultipleProbeSelectionButtonCheckedChanged?.Invoke(panel, EventArgs.Empty);
        }

        private void OnMultipleProbeSelectionButtonClick(object sender, RoutedEventArgs e)
        {
            IsMultipleProbeSelectionButtonChecked = true == MultipleProbeSelectionBtn.IsChecked;
        }

        #endregion

        #region Focus Tool Button

        public bool IsShowFocusToolButtonChecked
        {
            get => (bool)GetValue(IsShowFocusToolButtonCheckedProperty);
            set => SetValue(IsShowFocusToolButtonCheckedProperty, value);
        }

        private static void OnIsShowFocusToolButtonCheckedChanged(DependencyObject d,
                                                                  DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            var isChecked = (bool)e.NewValue;
            // The button is always updated. The canvas is updated only when one is set, so an
            // early change is lost for the canvas.
            panel.ShowFocusToolBtn.IsChecked = isChecked;
            if (panel.ImageCanvasView == null)
            {
                return;
            }

            panel.ImageCanvasView.ShowFocusTool = isChecked;
            panel.ImageCanvasView.RefreshCanvas();
        }

        private void OnShowFocusToolButtonClick(object sender, RoutedEventArgs e)
        {
            IsShowFocusToolButtonChecked = true == ShowFocusToolBtn.IsChecked;
        }

        #endregion

        #region Highlights Button

        public bool IsShowHighlightsButtonChecked
        {
            get => (bool)GetValue(IsShowHighlightsButtonCheckedProperty);
            set => SetValue(IsShowHighlightsButtonCheckedProperty, value);
        }

        private static void OnIsShowHighlightsEnabledChanged(DependencyObject d,
                                                             DependencyPropertyChangedEventArgs e)
        {
            var panel = (CameraImagePanel)d;
            var isChecked = (bool)e.NewValue;
            panel.ShowHighlightsBtn.IsChecked = isChecked;
            if (panel.ImageCanvasView == null)
            {
                return;
            }

            // Forwards the highlights toggle to the canvas's over- and under-exposure display,
            // then redraws.
            panel.ImageCanvasView.ShowOverUnderExposure = isChecked;
            panel.ImageCanvasView.RefreshCanvas();
        }

        private void OnShowHighlightsButtonClick(object sender, RoutedEventArgs e)
        {
            IsShowHighlightsButtonChecked = true == ShowHighlightsBtn.IsChecked;
        }

        #endregion

        #region Fit To Window Button

        /// <summary>
        /// Only changes which item the `Selector` shows as selected, and throws for enum values
        /// other than the three handled here. It does not change the canvas rotation, refresh the
        /// canvas or publish a notification; the rotate click handlers do that.
        /// </summary>
        public void SetCanvasRotation(ImageCanvasRotationDto rotation)
        {
            switch (rotation)
            {
                case ImageCanvasRotationDto.None:
                    Selector.SelectedItem = ResetRotation;
                    break;
                case ImageCanvasRotationDto.Left:
                    Selector.SelectedItem = RotateLeft;
                    break;
                case ImageCanvasRotationDto.Right:
                    Selector.SelectedItem = RotateRight;
                    break;
                default:
                    // Reached for any value cast to the enum that is not `None`, `Left` or
                    // `Right`.
                    throw new ArgumentOutOfRangeException(nameof(rotation), rotation, null);
            }
        }

        private void OnRotateLeftButtonClick(object sender, RoutedEventArgs e)
        {
            // Without a canvas, the click changes neither the rotation nor anything else, and no
            // notification is published.
            if (ImageCanvasView == null)
            {
                return;
            }

            ImageCanvasView.CanvasRotation = ImageCanvasRotationDto.Left;
            ImageCanvasView.RefreshCanvas();
            // Published only after the rotation has been applied and drawn, and only when a canvas
            // exists, so listeners can read the new rotation from it.
            EventNotifier.Publish(new CameraOrImageSetupChanged());
        }

        private void OnRotateRightButtonClick(object sender, RoutedEventArgs e)
        {
            if (ImageCanvasView == null)
            {
                return;
            }

            ImageCanvasView.CanvasRotation = ImageCanvasRotationDto.Right;
            ImageCanvasView.RefreshCanvas();
            EventNotifier.Publish(new CameraOrImageSetupChanged());
        }

        private void OnResetRotationButtonClick(object sender, RoutedEventArgs e)
        {
            if (ImageCanvasView == null)
            {
                return;
            }

            ImageCanvasView.CanvasRotation = ImageCanvasRotationDto.None;
            ImageCanvasView.RefreshCanvas();
            EventNotifier.Publish(new CameraOrImageSetupChanged());
        }

        private void OnFitToWindow(object sender, RoutedEventArgs e)
        {
            if (ImageCanvasView == null)
            {
                return;
            }

            // Resets the zoom and redraws. Unlike rotation, this does not publish a setup-changed
            // notification.
            ImageCanvasView.ResetZoom();
            ImageCanvasView.RefreshCanvas();
        }

        #endregion
        
        /// <summary>
        /// Keeps one rotation option selected at all times. When a selection change removes an item
        /// and adds none, for example deselecting RotateLeft, the removed item is selected again.
        /// Selecting it again raises a new change with an added item and no removed item, so it
        /// passes through. Ordinary changes from one item to another, and the first selection, are
        /// left alone.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                if (e.AddedItems == null || e.AddedItems.Count == 0)
                {
                    Selector.SelectedItem = e.RemovedItems[0];
                    // Marking the deselection event handled keeps it from bubbling to ancestor
                    // handlers, since the deselection has just been undone.
                    e.Handled = true;
                }
            }
        }
    }
}
