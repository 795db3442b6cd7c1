/*
 * Hosts a wizard's step area and navigation buttons. StepperWizard attaches a scoped Prism region
 * manager of its own and exposes dependency properties for the steps, the current and entry step,
 * button captions, button commands and enabled flags. Assigning Steps, CurrentStep or EntryStep
 * reruns UpdateButtons, which decides which of the four XAML buttons are visible.
 * StepperWizardNavigationParameters carries an AsyncNavigationIntent inside Prism
 * NavigationParameters under the key "Intent", and the extension method turns received parameters
 * back into that typed form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommonServiceLocator;
using Prism.Regions;

namespace MideNia.Common.Wizard
{
    /// <summary>
    /// Interaction logic for StepperWizard.xaml
    /// </summary>
    public partial class StepperWizard : UserControl
    {
        /// <summary>
        /// Because this is a const, its value is compiled into every referencing assembly, and
        /// changing it requires rebuilding those callers.
        /// </summary>
        public const string StepRegionName = "StepperWizardRegion";

        public StepperWizard()
        {
            InitializeComponent();

            // In a designer the constructor returns before touching ServiceLocator.Current, so no
            // scoped region manager is attached there.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            var mainRegionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // CreateRegionManager returns a new child manager. Attaching it to this control makes
            // regions declared inside the control register with the child, so several
            // StepperWizard instances can each own a region named StepRegionName.
            RegionManager.SetRegionManager(this, mainRegionManager.CreateRegionManager());
        }

        /// <summary>
        /// All three change callbacks lead into UpdateButtons. They fire when a property's value is
        /// replaced, not when items are added to or removed from an existing Steps collection.
        /// </summary>
        static void OnEntryStepChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            UpdateButtons((StepperWizard) d);
        }

        static void OnCurrentStepChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            UpdateButtons((StepperWizard) d);
        }

        static void OnStepsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            UpdateButtons((StepperWizard)d);
        }
        /// <summary>
        /// Example: Steps = [A, B, C], EntryStep unset, CurrentStep = B gives entry A and last C,
        /// so Back and Continue are visible and Finish is hidden. With CurrentStep = C, Continue
        /// hides and Finish shows.
        /// </summary>
        static void UpdateButtons(StepperWizard wizard) {
            if (wizard == null) throw new ArgumentNullException(nameof(wizard));
            // Until both Steps and CurrentStep are set, the buttons keep whatever visibility they
            // already had, whichever binding arrives first.
            if (wizard.Steps == null || wizard.CurrentStep == null) return;

            // An explicit EntryStep replaces the first step as the one on which Back is hidden.
            // With a single step, entry and last coincide: Back and Continue are hidden and Finish
            // is shown.
            WizardStepInfo entryStep = wizard.EntryStep ?? System.Linq.Enumerable.FirstOrDefault(wizard.Steps);
            WizardStepInfo lastStep = wizard.Steps.LastOrDefault();

            wizard.TheBackButton.Visibility = BoolToVisibility(entryStep != wizard.CurrentStep);
            wizard.TheCancelButton.Visibility = BoolToVisibility(true);
            wizard.TheContinueButton.Visibility = BoolToVisibility(lastStep != wizard.CurrentStep);
            // Continue and Finish are never visible together. If Steps is empty, lastStep is null,
            // so a non-null CurrentStep shows Continue and hides Finish.
            wizard.TheFinishButton.Visibility = BoolToVisibility(lastStep == wizard.CurrentStep);
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the button's layout space, so the remaining buttons do
        /// not shift when one disappears.
        /// </summary>
        static Visibility BoolToVisibility(bool isShown) {
            return isShown ? Visibility.Visible : Visibility.Hidden;
        }

        #region Dependency properties

        public static readonly DependencyProperty EntryStepProperty =
            DependencyProperty.Register("EntryStep",
                                        typeof(WizardStepInfo),
                                        typeof(StepperWizard),
                                        new PropertyMetadata(OnEntryStepChanged));

        public WizardStepInfo EntryStep {
            get { return (WizardStepInfo)GetValue(EntryStepProperty); }
            set { SetValue(EntryStepProperty, value); }
        }

        public static readonly DependencyProperty CurrentStepProperty =
            DependencyProperty.Register("CurrentStep",
                                        typeof(WizardStepInfo),
                                        typeof(StepperWizard),
                                        new PropertyMetadata(OnCurrentStepChanged));

        public WizardStepInfo CurrentStep {
            get { return (WizardStepInfo)GetValue(CurrentStepProperty); }
            set { SetValue(CurrentStepProperty, value); }
        }

        public static readonly DependencyProperty StepsProperty =
            DependencyProperty.Register("Steps",
                                        typeof(IEnumerable<WizardStepInfo>),
                                        typeof(StepperWizard),
                                        new PropertyMetadata(OnStepsChanged));

        public IEnumerable<WizardStepInfo> Steps {
            get { return (IEnumerable<WizardStepInfo>)GetValue(StepsProperty); }
            set { SetValue(StepsProperty, value); }
        }
        /// <summary>
        /// The four caption properties are typed object and default to the strings Back, Cancel,
        /// Continue and Finish, so a caller may assign any object as a caption.
        /// </summary>
        public static readonly DependencyProperty BackProperty =
            DependencyProperty.Register("Back",
                                        typeof(object),
                                        typeof(StepperWizard),
                                        new PropertyMetadata("Back"));

        public object Back {
            get { return GetValue(BackProperty); }
            set { SetValue(BackProperty, value); }
        }

        public static readonly DependencyProperty CancelProperty =
            DependencyProperty.Register("Cancel",
                                        typeof(object),
                                        typeof(StepperWizard),
                                        new PropertyMetadata("Cancel"));

        public object Cancel {
            get { return GetValue(CancelProperty); }
            set { SetValue(CancelProperty, value); }
        }

        public static readonly DependencyProperty ContinueProperty =
            DependencyProperty.Register("Continue",
                                        typeof(object),
                                        typeof(StepperWizard),
                                        new PropertyMetadata("Continue"));

        public object Continue {
            get { return GetValue(ContinueProperty); }
            set { SetValue(ContinueProperty, value); }
        }

        public static readonly DependencyProperty FinishProperty =
            DependencyProperty.Register("Finish",
                                        typeof(object),
                                        typeof(StepperWizard),
                                        new PropertyMetadata("Finish"));

        public object Finish {
            get { return GetValue(FinishProperty); }
            set { SetValue(FinishProperty, value); }
        }

        /// <summary>
        /// The command properties have no default metadata, so they stay null until bound or set.
        /// </summary>
        public static readonly DependencyProperty BackCommandProperty =
            DependencyProperty.Register("BackCommand",
                                        typeof(ICommand),
                                        typeof(StepperWizard));

        public ICommand BackCommand {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }

        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register("CancelCommand",
                                        typeof(ICommand),
                                        typeof(StepperWizard));

        public ICommand CancelCommand {
            get { return (ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public static readonly DependencyProperty ContinueCommandProperty =
            DependencyProperty.Register("ContinueCommand",
                                        typeof(ICommand),
                                        typeof(StepperWizard));

        public ICommand ContinueCommand {
            get { return (ICommand)GetValue(ContinueCommandProperty); }
            set { SetValue(ContinueCommandProperty, value); }
        }

        public static readonly DependencyProperty FinishCommandProperty =
            DependencyProperty.Register("FinishCommand",
                                        typeof(ICommand),
                                        typeof(StepperWizard));

        public ICommand FinishCommand {
            get { return (ICommand)GetValue(FinishCommandProperty); }
            set { SetValue(FinishCommandProperty, value); }
        }

        /// <summary>
        /// The enabled flags default to true. This class never reads them, and UpdateButtons
        /// changes only visibility.
        /// </summary>
        public static readonly DependencyProperty IsBackCommandEnabledProperty =
            DependencyProperty.Register("IsBackCommandEnabled",
                                        typeof(bool),
                                        typeof(StepperWizard),
                                        new PropertyMetadata(true));

        public bool IsBackCommandEnabled {
            get { return (bool)GetValue(IsBackCommandEnabledProperty); }
            set { SetValue(IsBackCommandEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsCancelCommandEnabledProperty =
            DependencyProperty.Register("IsCancelCommandEnabled",
                                        typeof(bool),
                                        typeof(StepperWizard),
                                        new PropertyMetadata(true));

        public bool IsCancelCommandEnabled {
            get { return (bool)GetValue(IsCancelCommandEnabledProperty); }
            set { SetValue(IsCancelCommandEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsContinueCommandEnabledProperty =
            DependencyProperty.Register("IsContinueCommandEnabled",
                                        typeof(bool),
                                        typeof(StepperWizard),
                                        new PropertyMetadata(true));

        public bool IsContinueCommandEnabled {
            get { return (bool)GetValue(IsContinueCommandEnabledProperty); }
            set { SetValue(IsContinueCommandEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsFinishCommandEnabledProperty =
            DependencyProperty.Register("IsFinishCommandEnabled",
                                        typeof(bool),
                                        typeof(StepperWizard),
                                        new PropertyMetadata(true));

        public bool IsFinishCommandEnabled {
            get { return (bool)GetValue(IsFinishCommandEnabledProperty); }
            set { SetValue(IsFinishCommandEnabledProperty, value); }
        }

        #endregion
    }


    public class StepperWizardNavigationParameters {
        public AsyncNavigationIntent Intent { get; }

        public StepperWizardNavigationParameters(AsyncNavigationIntent intent) {
            Intent = intent;
        }

        /// <summary>
        /// Reads the "Intent" key that ToNavigationParameter writes. The cast throws
        /// InvalidCastException if the stored object is of another type.
        /// </summary>
        internal static StepperWizardNavigationParameters CreateFrom(NavigationParameters pars) {
            if(pars == null) throw new ArgumentNullException(nameof(pars));

            return new StepperWizardNavigationParameters((AsyncNavigationIntent) pars["Intent"]);
        }

        /// <summary>
        /// Builds new parameters holding only the intent, under the key CreateFrom reads, so a
        /// round trip through both returns the same Intent.
        /// </summary>
        public NavigationParameters ToNavigationParameter() {
            return new NavigationParameters { {"Intent", Intent} };
        }
    }

    public static class StepperWizardNavigationParametersExtensions {
        /// <summary>
        /// Public entry point for receivers, since CreateFrom is internal; it checks for null
        /// before delegating.
        /// </summary>
        public static StepperWizardNavigationParameters ToStepperWizardNavigationParameters(this NavigationParameters parameters) {
            if(parameters == null) throw new ArgumentNullException(nameof(parameters));

            return StepperWizardNavigationParameters.CreateFrom(parameters);
        }
    }
}
