/*
 * Shows a list of probe types to pick from, each labeled with its description text and given a
 * tooltip built from that label. The host calls HideNotSupportedProbes to collapse buttons by
 * license and by 2D or 3D mode, and listens to SelectedProbeTypeChanged for the single chosen
 * type. While loaded, the panel listens to its parent window's keys and mouse. Escape or a right
 * click clears the selection, and holding Ctrl or Shift shows a badge for bulk or deletion mode.
 * Disabling the panel clears the selection and makes those window handlers do nothing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas.Resources;
using MaterialDesignThemes.Wpf;
using Sentinel.Licensing;
using Utils.Common.Extensions;

namespace MideNia.Common.Canvas.Views.Controls
{
    /// <summary>
    /// Interaction logic for ProbeTypeSelectionPanel.xaml
    /// </summary>
    public partial class ProbeTypeSelectionPanel
    {
        /// <summary>
        /// Registered with default false. The wrappers below only call GetValue and SetValue, and
        /// bindings set the value directly, so logic added to the wrappers would not run for bound
        /// values.
        /// </summary>
        public static readonly DependencyProperty ShowStereoInfoProperty = DependencyProperty.Register(
            nameof(ShowStereoInfo), typeof(bool), typeof(ProbeTypeSelectionPanel), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty ShowDeformedInfoProperty = DependencyProperty.Register(nameof(ShowDeformedInfo), 
            typeof(bool), typeof(ProbeTypeSelectionPanel), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Window found on load, kept so OnUnloaded detaches from the same window the handlers were
        /// attached to.
        /// </summary>
        private Window _parentWindow;

        public ProbeTypeSelectionPanel()
        {
            InitializeComponent();
            // In the designer the constructor stops after InitializeComponent, so no text is
            // filled in and no load, unload or enable handlers are hooked.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            UpdateLocalizableComponents();

            // Window events are hooked on load rather than here, since the panel has no parent
            // window until it is in a visual tree.
            Loaded += OnLoaded;

            Unloaded += OnUnloaded;

            IsEnabledChanged += OnIsEnabledChanged;
        }

        /// <summary>
        /// Runs once from the constructor. Each label takes its ProbeTypeDto member's description,
        /// and each tooltip reuses that label text, so labels must be set before tooltips.
        /// </summary>
        private void UpdateLocalizableComponents()
        {
            // Gets the components descriptions
            AnchorPointProbeTextBlock.Text = ProbeTypeDto.AnchorPoint.GetDescription();
            PointProbeTextBlock.Text = ProbeTypeDto.Point.GetDescription();
            LineProbeTextBlock.Text = ProbeTypeDto.Line.GetDescription();
            ExtremeLineTextBlock.Text = ProbeTypeDto.ExtremeLine.GetDescription();
            RodLineTextBlock.Text = ProbeTypeDto.RodLine.GetDescription();
            TransLineTextBlock.Text = ProbeTypeDto.TransLine.GetDescription();
            BendLineTextBlock.Text = ProbeTypeDto.BendLine.GetDescription();
            TorsionLineTextBlock.Text = ProbeTypeDto.TorsionLine.GetDescription();
            NetProbeTextBlock.Text = ProbeTypeDto.Net.GetDescription();
            RosetteProbeTextBlock.Text = ProbeTypeDto.Rosette.GetDescription();
            DicAreaTextBlock.Text = ProbeTypeDto.DicArea.GetDescription();
            CrackProbeTextBlock.Text = ProbeTypeDto.CrackProbe.GetDescription();
            ValsaBexoolTextBlock.Text = ProbeTypeDto.ValsaBexool.GetDescription();

            // The anchor point button uses its own format string. Every other button uses
            // AddProbeTooltipFormat, with its label text as the only format argument.
            AnchorPointProbeButton.ToolTip =
                string.Format(Strings.AddAnchorPointFormat, AnchorPointProbeTextBlock.Text);
            PointProbeButton.ToolTip =
                string.Format(Strings.AddProbeTooltipFormat, PointProbeTextBlock.Text);
            LineProbeButton.ToolTip =
                string.Format(Strings.AddProbeTooltipFormat, LineProbeTextBlock.Text);
            ExtremeLineButton.ToolTip =
                string.Format(Strings.AddProbeTooltipFormat, ExtremeLineTextBlock.Text);
            RodLineButton.ToolTip =
                string.Format(Strings.AddProbeTooltipFormat, RodLineTextBlock.Text);
            TransLineButton.ToolTip =
                string.Format(Strings.AddProbeTooltipFormat, TransLineTextBlock.Text);
            BendLineButton.ToolTip =
                string.Format(Strings.AddProbeTooltipFormat, BendLineTextBlock.Text);
            TorsionLineButton.ToolTip =
                string.Format(Strings.AddProbeTooltipFormat, TorsionLineTextBlock.Text);
            NetProbeButton.ToolTip =
                string.Format(Strings.AddProbeTooltipFormat, NetProbeTextBlock.Text);
            RosetteProbeButton.ToolTip =
                string.Format(Strings.AddProbeTooltipFormat, RosetteProbeTextBlock.Text);
            DicAreaButton.ToolTip =
                string.Format(Strings.AddProbeTooltipFormat, DicAreaTextBlock.Text);
            CrackProbeButton.ToolTip =
                string.Format(Strings.AddProbeTooltipFormat, CrackProbeTextBlock.Text);

            ValsaBexoolButton.ToolTip = string.Format(Strings.AddProbeTooltipFormat, ValsaBexoolTextBlock.Text);
        }

        public event EventHandler<ProbeTypeSelectionChangedEventArgs> SelectedProbeTypeChanged;

        public bool ShowStereoInfo
        {
            get => (bool) GetValue(ShowStereoInfoProperty);
            set => SetValue(ShowStereoInfoProperty, value);
        }

        public bool ShowDeformedInfo
        {
            get => (bool) GetValue(ShowDeformedInfoProperty);
            set => SetValue(ShowDeformedInfoProperty, value);
        }

        /// <summary>
        /// Sets every button to Visible or Collapsed on each call, so calling again with other
        /// arguments can show buttons hidden before. A null manager throws before any button is
        /// touched.
        /// </summary>
        public void HideNotSupportedProbes(ILicenseManager licenseManager, bool is3D, int cameraOrPairCount)
        {
            if (licenseManager == null)
            {
                throw new ArgumentNullException(nameof(licenseManager));
            }

            PointProbeButton.Visibility = licenseManager.IsFeatureAvailable(Feature.PointProbe)
                ? Visibility.Visible
                : Visibility.Collapsed;

            AnchorPointProbeButton.Visibility = licenseManager.IsFeatureAvailable(Feature.AnchorPointProbe)
                ? Visibility.Visible
                : Visibility.Collapsed;

            LineProbeButton.Visibility = licenseManager.IsFeatureAvailable(Feature.LineProbe)
                ? Visibility.Visible
                : Visibility.Collapsed;

            TransLineButton.Visibility = licenseManager.IsFeatureAvailable(Feature.TransProbe)
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Extreme line is offered only in 2D, even when licensed.
            ExtremeLineButton.Visibility = !is3D && licenseManager.IsFeatureAvailable(Feature.ExtremeLineProbe)
                ? Visibility.Visible
                : Visibility.Collapsed;

            RodLineButton.Visibility = licenseManager.IsFeatureAvailable(Feature.RodLineProbe)
                ? Visibility.Visible
                : Visibility.Collapsed;

            BendLineButton.Visibility = licenseManager.IsFeatureAvailable(Feature.BendProbe)
                ? Visibility.Visible
                : Visibility.Collapsed;

            TorsionLineButton.Visibility = licenseManager.IsFeatureAvailable(Feature.TorsionProbe)
                ? Visibility.Visible
                : Visibility.Collapsed;

            NetProbeButton.Visibility = licenseManager.IsFeatureAvailable(Feature.NetProbe)
                ? Visibility.Visible
                : Visibility.Collapsed;

            RosetteProbeButton.Visibility = licenseManager.IsFeatureAvailable(Feature.RosetteRJProbe)
                ? Visibility.Visible
                : Visibility.Collapsed;

            // The area button checks a different feature by mode: VolumeAnalysis in 3D,
            // AreaAnalysis in 2D.
            DicAreaButton.Visibility = licenseManager.IsFeatureAvailable(is3D ? Feature.VolumeAnalysis : Feature.AreaAnalysis)
                ? Visibility.Visible
                : Visibility.Collapsed;

            CrackProbeButton.Visibility = licenseManager.IsFeatureAvailable(Feature.CrackAnalysis)
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Needs 2D, exactly one camera or pair, and the license. For example, is3D false with
            // cameraOrPairCount 2 collapses it whatever the license says.
            ValsaBexoolButton.Visibility = !is3D && cameraOrPairCount == 1 && licenseManager.IsFeatureAvailable(Feature.ValsaBexool)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Clears the list box selection and removes any badge. Used by Escape, right click and
        /// disabling, and callable by the host.
        /// </summary>
        public void CancelSelection()
        {
            SelectedProbeTypeListBox.SelectedItem = null;
            HideBadge();
        }

        /// <summary>
        /// Only a single selected item yields a type, read from the Tag of its ListBoxItem. Zero or
        /// several selected items report the default ProbeTypeDto value. Items that are not
        /// ListBoxItem elements make the cast throw. The badge is dropped on every change before
        /// subscribers are told.
        /// </summary>
        private void SelectedProbeType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var probeTypeDto = default(ProbeTypeDto);
            if (SelectedProbeTypeListBox.SelectedItems.Count == 1)
            {
                probeTypeDto = (ProbeTypeDto) ((ListBoxItem) SelectedProbeTypeListBox.SelectedItems[0]).Tag;
            }

            HideBadge();

            SelectedProbeTypeChanged?.Invoke(this, new ProbeTypeSelectionChangedEventArgs(probeTypeDto));
        }

        private void HideBadge()
        {
            Badged.Badge = null;
        }

        /// <summary>
        /// Throws if the panel is loaded outside any window. OnUnloaded undoes these subscriptions,
        /// so a panel loaded again after being unloaded subscribes afresh.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _parentWindow = Window.GetWindow(this);

            if (_parentWindow == null)
            {
                throw new InvalidOperationException("Window should be assigned.");
            }

            _parentWindow.KeyDown += ParentWindow_OnKeyDown;
            _parentWindow.KeyUp += ParentWindow_OnKeyUp;
            _parentWindow.MouseUp += ParentWindow_OnMouseUp;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_parentWindow != null)
            {
                _parentWindow.KeyDown -= ParentWindow_OnKeyDown;
                _parentWindow.KeyUp -= ParentWindow_OnKeyUp;
                _parentWindow.MouseUp -= ParentWindow_OnMouseUp;
            }

            // Cleared here because a Ctrl or Shift release that would hide the badge can arrive
            // after the window handlers are removed.
            HideBadge();
        }

        /// <summary>
        /// Handles key presses anywhere in the parent window, not only when the panel has focus.
        /// </summary>
        private void ParentWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsEnabled)
            {
                return;
            }

            // With Alt held, WPF reports Key.System and puts the real key in SystemKey. For
            // example, Alt+Shift still arrives here as LeftShift or RightShift.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            switch (key)
            {
                case Key.Escape:
                    {
                        if (SelectedProbeTypeListBox.SelectedItem != null)
                        {
                            CancelSelection();
                        }
                    }
                    break;
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    {
                        // The bulk mode badge appears only while a type is selected. The null
                        // check keeps key auto-repeat from creating a new icon on each repeated
                        // KeyDown.
                        if (SelectedProbeTypeListBox.SelectedItem != null && Badged.Badge == null)
                        {
                            Badged.Badge = new PackIcon()
                            {
                                Kind = PackIconKind.ToggleSwitchVariant,
                                ToolTip = Strings.BulkModeActive
                            };
                        }
                    }
                    break;
                case Key.LeftShift:
                case Key.RightShift:
                    {
                        // The deletion mode badge is the opposite case: it appears only when
                        // nothing is selected.
                        if (SelectedProbeTypeListBox.SelectedItem == null && Badged.Badge == null)
                        {
                            Badged.Badge = new PackIcon()
                            {
                                Kind = PackIconKind.TrashCanOutline,
                                ToolTip = Strings.DeletionModeActive
                            };
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Each release hides the badge only in the selection state its press required. For
        /// example, releasing Ctrl with nothing selected leaves a deletion badge from Shift in
        /// place.
        /// </summary>
        private void ParentWindow_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (!IsEnabled)
            {
                return;
            }

            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            switch (key)
            {
                case Key.LeftShift:
                case Key.RightShift:
                    {
                        if (SelectedProbeTypeListBox.SelectedItem == null)
                        {
                            HideBadge();
                        }
                    }
                    break;
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    {
                        if (SelectedProbeTypeListBox.SelectedItem != null)
                        {
                            HideBadge();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Any right button release in the window cancels, even with nothing selected, which also
        /// removes a badge. The event is not marked handled.
        /// </summary>
        private void ParentWindow_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsEnabled)
            {
                return;
            }

            if (e.ChangedButton == MouseButton.Right)
            {
                CancelSelection();
            }
        }

        /// <summary>
        /// Disabling clears the selection and badge. Re-enabling restores nothing, so the selection
        /// stays empty.
        /// </summary>
        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsEnabled)
            {
                CancelSelection();
            }
        }
    }

    /// <summary>
    /// Carries the chosen type, or the default ProbeTypeDto value when no single item is selected.
    /// </summary>
    public class ProbeTypeSelectionChangedEventArgs : EventArgs
    {
        public ProbeTypeSelectionChangedEventArgs(ProbeTypeDto probeType) => ProbeType = probeType;

        public ProbeTypeDto ProbeType { get; }
    }
}
