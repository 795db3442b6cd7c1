/*
 * Code-behind for a user control that carries three measurements: thickness, diameter and
 * distance. Each has a nullable decimal value, a visibility flag, a command to change it and that
 * command's parameter. A shared unit name and a flag for changing the plane offset complete the
 * set. Every item is a dependency property so XAML can bind it, and each CLR wrapper also raises
 * INotifyPropertyChanged after checking that the value really changed. Bindings, styles and
 * animations write through SetValue and bypass these wrappers, so PropertyChanged fires only for
 * assignments made in code.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MideNia.Common.Controls.Views
{
    /// <summary>
    /// Interaction logic for PlaneOffsetChip.xaml
    /// </summary>
    public partial class PlaneOffsetChip : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// InitializeComponent loads the XAML part of the control; the static dependency properties
        /// are already registered by the time it runs.
        /// </summary>
        public PlaneOffsetChip()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised only from the wrapper setters below; no dependency property change callbacks are
        /// registered that would raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter calls this with no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Null by default; the thickness, diameter and distance commands each pair with a separate
        /// parameter property.
        /// </summary>
        public static readonly DependencyProperty ChangeThicknessCommandProperty = DependencyProperty.Register(
            "ChangeThicknessCommand", typeof (ICommand), typeof (PlaneOffsetChip), new PropertyMetadata(default(ICommand)));

        /// <summary>
        /// The getter reads through GetValue, so it returns whatever a binding has set even when
        /// this setter never ran.
        /// </summary>
        public ICommand ChangeThicknessCommand
        {
            get { return (ICommand) GetValue(ChangeThicknessCommandProperty); }
            set
            {
                // Static object.Equals compares references here unless the command type overrides
                // Equals, so assigning the same command again raises nothing.
                if (Equals(ChangeThicknessCommand, value)) return;
                // The value is stored before OnPropertyChanged, so handlers reading
                // ChangeThicknessCommand already see the new command.
                SetValue(ChangeThicknessCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Typed as object with a null default; default(ICommand) is simply null here.
        /// </summary>
        public static readonly DependencyProperty ChangeThicknessCommandParameterProperty = DependencyProperty.Register(
            "ChangeThicknessCommandParameter", typeof (object), typeof (PlaneOffsetChip), new PropertyMetadata(default(ICommand)));

        public object ChangeThicknessCommandParameter
        {
            get { return GetValue(ChangeThicknessCommandParameterProperty); }
            set
            {
                if (Equals(ChangeThicknessCommandParameter, value)) return;
                SetValue(ChangeThicknessCommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False by default, like CanSeeDiameter, CanSeeDistance and CanChangePlaneOffset, so each
        /// of these flags stays false until a binding or code sets it.
        /// </summary>
        public static readonly DependencyProperty CanSeeThicknessProperty = DependencyProperty.Register(
            "CanSeeThickness", typeof (bool), typeof (PlaneOffsetChip), new PropertyMetadata(default(bool)));

        public bool CanSeeThickness
        {
            get { return (bool) GetValue(CanSeeThicknessProperty); }
            set
            {
                // Value equality on bool: setting the current value again is a no-op with no
                // notification.
                if (CanSeeThickness == value) return;
                SetValue(CanSeeThicknessProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null by default, meaning no value; the wrapper casts the stored boxed value back to
        /// decimal?.
        /// </summary>
        public static readonly DependencyProperty ThicknessValueProperty = DependencyProperty.Register(
            "ThicknessValue", typeof (decimal?), typeof (PlaneOffsetChip), new PropertyMetadata(default(decimal?)));

        public decimal? ThicknessValue
        {
            get { return (decimal?) GetValue(ThicknessValueProperty); }
            set
            {
                // Equals on the boxed values compares by value, so 1.0m and 1.00m count as equal
                // and null equals null; either case returns without notifying.
                if (Equals(ThicknessValue, value)) return;
                SetValue(ThicknessValueProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same shape as the thickness group: command, parameter, visibility flag and value.
        /// </summary>
        public static readonly DependencyProperty ChangeDiameterCommandProperty = DependencyProperty.Register(
            "ChangeDiameterCommand", typeof (ICommand), typeof (PlaneOffsetChip), new PropertyMetadata(default(ICommand)));

        public ICommand ChangeDiameterCommand
        {
            get { return (ICommand) GetValue(ChangeDiameterCommandProperty); }
            set
            {
                if (Equals(ChangeDiameterCommand, value)) return;
                SetValue(ChangeDiameterCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly DependencyProperty ChangeDiameterCommandParameterProperty = DependencyProperty.Register(
            "ChangeDiameterCommandParameter", typeof (object), typeof (PlaneOffsetChip), new PropertyMetadata(default(ICommand)));

        public object ChangeDiameterCommandParameter
        {
            get { return GetValue(ChangeDiameterCommandParameterProperty); }
            set
            {
                if (Equals(ChangeDiameterCommandParameter, value)) return;
                SetValue(ChangeDiameterCommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly DependencyProperty CanSeeDiameterProperty = DependencyProperty.Register(
            "CanSeeDiameter", typeof (bool), typeof (PlaneOffsetChip), new PropertyMetadata(default(bool)));

        public bool CanSeeDiameter
        {
            get { return (bool) GetValue(CanSeeDiameterProperty); }
            set
            {
                if (CanSeeDiameter == value) return;
                SetValue(CanSeeDiameterProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same null default and value-based change check as ThicknessValue.
        /// </summary>
        public static readonly DependencyProperty DiameterValueProperty = DependencyProperty.Register(
            "DiameterValue", typeof (decimal?), typeof (PlaneOffsetChip), new PropertyMetadata(default(decimal?)));

        public decimal? DiameterValue
        {
            get { return (decimal?) GetValue(DiameterValueProperty); }
            set
            {
                if (Equals(DiameterValue, value)) return;
                SetValue(DiameterValueProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The distance group repeats the thickness and diameter pattern exactly.
        /// </summary>
        public static readonly DependencyProperty ChangeDistanceCommandProperty = DependencyProperty.Register(
            "ChangeDistanceCommand", typeof (ICommand), typeof (PlaneOffsetChip), new PropertyMetadata(default(ICommand)));

        public ICommand ChangeDistanceCommand
        {
            get { return (ICommand) GetValue(ChangeDistanceCommandProperty); }
            set
            {
                if (Equals(ChangeDistanceCommand, value)) return;
                SetValue(ChangeDistanceCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly DependencyProperty ChangeDistanceCommandParameterProperty = DependencyProperty.Register(
            "ChangeDistanceCommandParameter", typeof (object), typeof (PlaneOffsetChip), new PropertyMetadata(default(ICommand)));

        public object ChangeDistanceCommandParameter
        {
            get { return GetValue(ChangeDistanceCommandParameterProperty); }
            set
            {
                if (Equals(ChangeDistanceCommandParameter, value)) return;
                SetValue(ChangeDistanceCommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly DependencyProperty CanSeeDistanceProperty = DependencyProperty.Register(
            "CanSeeDistance", typeof (bool), typeof (PlaneOffsetChip), new PropertyMetadata(default(bool)));

        public bool CanSeeDistance
        {
            get { return (bool) GetValue(CanSeeDistanceProperty); }
            set
            {
                // As with the other flags, an unchanged bool returns before SetValue.
                if (CanSeeDistance == value) return;
                SetValue(CanSeeDistanceProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly DependencyProperty DistanceValueProperty = DependencyProperty.Register(
            "DistanceValue", typeof (decimal?), typeof (PlaneOffsetChip), new PropertyMetadata(default(decimal?)));

        public decimal? DistanceValue
        {
            get { return (decimal?) GetValue(DistanceValueProperty); }
            set
            {
                if (Equals(DistanceValue, value)) return;
                SetValue(DistanceValueProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the three groups, this flag has no command or value of its own in this class.
        /// </summary>
        public static readonly DependencyProperty CanChangePlaneOffsetProperty = DependencyProperty.Register(
            "CanChangePlaneOffset", typeof (bool), typeof (PlaneOffsetChip), new PropertyMetadata(default(bool)));

        public bool CanChangePlaneOffset
        {
            get { return (bool) GetValue(CanChangePlaneOffsetProperty); }
            set
            {
                if (CanChangePlaneOffset == value) return;
                SetValue(CanChangePlaneOffsetProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null by default; the wrapper compares with ordinal, case-sensitive matching, so "mm" and
        /// "MM" count as different and trigger a notification.
        /// </summary>
        public static readonly DependencyProperty UnitNameProperty = DependencyProperty.Register(
            "UnitName", typeof (string), typeof (PlaneOffsetChip), new PropertyMetadata(default(string)));

        public string UnitName
        {
            get { return (string) GetValue(UnitNameProperty); }
            set
            {
                if (String.Equals(UnitName, value, StringComparison.Ordinal)) return;
                SetValue(UnitNameProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
