// Stand-in for MaterialDesignThemes.Wpf, which no registry here serves: the icon control and the icon names the views use (the icon shapes are not drawn).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf.Converters")]
[assembly: XmlnsPrefix("http://materialdesigninxaml.net/winfx/xaml/themes", "materialDesign")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Only the kinds listed here exist, so their numeric values differ from MaterialDesignThemes'
    /// far larger enum.
    /// </summary>
    public enum PackIconKind
    {
        AlertCircleOutline, AngleBisect, AngleLeft, Axis, Axis2Arrow, AxisArrow, AxisXYArrow, Camera, CameraAccount,
        CameraEnhance, CameraFlip, CameraOrientationVariant, CameraOutline, CloseCircleOutline, Cog, CompassOutline,
        ContentSave, CrosshairsQuestion, EyeCheck, ImageMultipleOutline, Information, InformationOutline, LightbulbOff,
        LightbulbOn, LightbulbOutline, Matrix, MatrixSingleSourceMultipleDestination, PencilRuler, Photo, Pulse, Refresh,
        RulerSquare, SelectGroup, SettingsSlider, SignalCellular1, SignalCellular2, SignalCellular3, SignalCellularOutline,
        SortIncreasingOrder, TargetCross, ToggleSwitchVariant, TrashCanOutline, Warning, WarningOutline, WindowMaximize,
        Wizard, WizardHat, Home, Key, Login, Logout, Record
    }

    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(default(PackIconKind)));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public override string ToString() => Kind.ToString();
    }
}
