/*
 * Wires the method-definition module into a Prism and StructureMap host and supplies the WPF
 * code-behind for its views. When the module is initialized, MethodModule resolves a
 * resource-dictionary register and pairs each overview and dialog view with its view-model type as
 * a data template. MethodDefinitionModuleRegistry publishes the main page, the wizard pages and
 * the wizard steps under string names. The offline methods overview keeps its tree selection and
 * its view model's SelectedMethod, SelectedRecord and SelectedResults in step in both directions,
 * and one shared flag stops each direction from echoing into the other. Deeper nodes are selected
 * only after their item containers exist, waiting on generator events when needed. The realtime
 * overview scrolls its list to the selected method, and the main page copies branding values into
 * bindable dependency properties.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Branding;
using Privenex.Infrastructure;
using MideNia.Common;
using MideNia.MethodDefinition;
using MideNia.MethodDefinition.ViewModels;
using MideNia.MethodDefinition.Views.Steps;
using MideNia.MethodDefinition.Views;
using MaterialDesignThemes.Wpf;
using Prism.Ioc;
using Prism.Modularity;
using StructureMap;
using StructureMap.Graph;
using Utils.Wpf.Common.Generic;

namespace MideNia.MethodDefinition {
    public class MethodModule : IModule {
        
        /// <summary>
        /// Adds nothing to the Prism container; the named view registrations for this module are
        /// made in MethodDefinitionModuleRegistry.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry) {
        }
        
        public void OnInitialized(IContainerProvider containerProvider) {
            // The register is resolved when the module is initialized, so
            // IResourceDictionaryRegister must already be registered in the container by then.
            IResourceDictionaryRegister dictionaryRegister = containerProvider.Resolve<IResourceDictionaryRegister>();
            dictionaryRegister.RegisterDataTemplate<OfflineMethodsOverview, OfflineMethodsOverviewVm>();
            dictionaryRegister.RegisterDataTemplate<RealtimeMethodsOverview, RealtimeMethodsOverviewVm>();
            dictionaryRegister.RegisterDataTemplate<SelectItemsDialog, SelectItemsDialogViewModel>();
            dictionaryRegister.RegisterDataTemplate<RenameMethodDialog, RenameMethodDialogVm>();
            dictionaryRegister.RegisterDataTemplate<SwapCalibrationDialog, SwapCalibrationDialogVm>();
        }
    }
}

namespace MideNia.MethodDefinition {
    
    /// <summary>
    /// A StructureMap registry that binds each view type to a string key under the object service
    /// type, so a named lookup returns that view. The keys set here must match the strings callers
    /// use to resolve pages and steps.
    /// </summary>
    public class MethodDefinitionModuleRegistry : Registry {
        public MethodDefinitionModuleRegistry() {
            // The static name is assigned before the registration that reads it. Named takes the
            // value current at call time, so swapping the two lines would register the page under
            // whatever value the property held before.
            MainContentNames.MethodMainPage = "MethodMainPage";
            // No lifecycle is passed, so the registry's default lifecycle applies to these views.
            this.For<object>(lifecycle: null).Use<MideNia.MethodDefinition.Views.MethodMainPage>().Named(MainContentNames.MethodMainPage);
            MainContentNames.CreateMethod2dPage = "Method2dWizardPage";
            this.For<object>(lifecycle: null).Use<MideNia.MethodDefinition.Views.Method2dWizardPage>().Named(MainContentNames.CreateMethod2dPage);
            MainContentNames.CreateMethod3dPage = "Method3dWizardPage";
            this.For<object>(lifecycle: null).Use<MideNia.MethodDefinition.Views.Method3dWizardPage>().Named(MainContentNames.CreateMethod3dPage);
            // The wizard steps are keyed by literal strings equal to their type names, not by
            // MainContentNames, so resolving a step needs that exact string.
            this.For<object>(lifecycle: null).Use<MideNia.MethodDefinition.Views.Steps.Method2dDescriptionStep>().Named("Method2dDescriptionStep");
            this.For<object>(lifecycle: null).Use<MideNia.MethodDefinition.Views.Steps.Method2dCameraSetupStep>().Named("Method2dCameraSetupStep");
            this.For<object>(lifecycle: null).Use<MideNia.MethodDefinition.Views.Steps.Method3dDescriptionStep>().Named("Method3dDescriptionStep");
            this.For<object>(lifecycle: null).Use<MideNia.MethodDefinition.Views.Steps.Method3dCameraSetupStep>().Named("Method3dCameraSetupStep");
            // Scans the assembly that calls Scan, which is the one containing this registry.
            // StructureMap's default conventions pair an interface IFoo with a class Foo, which
            // makes such pairs from this assembly available for constructor injection.
            base.Scan(delegate (IAssemblyScanner scanner) {
                        scanner.TheCallingAssembly();
                        scanner.WithDefaultConventions();
                    });
        }
    }
}

namespace MideNia.MethodDefinition {
    
    public partial class App : System.Windows.Application {
    }
}

namespace MideNia.MethodDefinition.Views {
    
    public partial class SelectItemsDialog : System.Windows.Controls.UserControl {

        public SelectItemsDialog() {
            this.InitializeComponent();
        }
    }
}

namespace MideNia.MethodDefinition.Views {
    
    /// <summary>
    /// Picks the tree item template. Only OfflineMethodFileInfoDto items get
    /// MethodFileInfoTemplate; every other item, null included, gets
    /// TreeViewAssist.SuppressAdditionalTemplate.
    /// </summary>
    public class MethodFileInfoTemplateSelector : System.Windows.Controls.DataTemplateSelector {

        /// <summary>
        /// Assigned from XAML; if it is left unset, offline method items get a null template.
        /// </summary>
        public System.Windows.DataTemplate MethodFileInfoTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            if (item is OfflineMethodFileInfoDto) {
                return MethodFileInfoTemplate;
            }

            return TreeViewAssist.SuppressAdditionalTemplate;
        }
    }
}

namespace MideNia.MethodDefinition.Views {
    
    public partial class OfflineMethodsOverview : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// The view model currently subscribed to. It is kept so the handler can be detached from
        /// it when DataContext changes.
        /// </summary>
        private IOfflineMethodsOverviewVm _viewModel;

        /// <summary>
        /// Reentrancy guard shared by OnSelectedItemChanged and ViewModelOnPropertyChanged. While
        /// one of them propagates a selection, the other returns early, so a tree click that sets
        /// SelectedRecord does not turn back into a programmatic node selection that raises
        /// SelectedItemChanged again.
        /// </summary>
        private bool _syncInProgress;

        public OfflineMethodsOverview() {
            this.InitializeComponent();
            // Following DataContextChanged rather than Loaded lets the control pick up a view
            // model that is swapped in later.
            this.DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (_viewModel != null) {
                // Detaching from the previous view model first keeps it from driving this tree
                // after it is replaced.
                _viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            }

            // The direct cast expects DataContext to be null or to implement
            // IOfflineMethodsOverviewVm; any other object throws InvalidCastException.
            IOfflineMethodsOverviewVm viewModel = (IOfflineMethodsOverviewVm) DataContext;
            if (viewModel != null) {
                _viewModel = viewModel;
                _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
            }
        }

        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            // With no view model, the null-conditional yields null, the ?? turns it into false,
            // and the command is skipped.
            if ((_viewModel?.PostProcessMethodCommand.CanExecute(null) ?? false)) {
                _viewModel.PostProcessMethodCommand.Execute(null);
            }
        }

        /// <summary>
        /// Maps the newly selected tree item onto the view model by its type. A record-level item
        /// (method record, legacy record or error file) sets SelectedRecord and clears
        /// SelectedResults. A results item sets only SelectedResults and leaves the method and
        /// record as they are. A method file item sets SelectedMethod and clears both lower levels.
        /// Any other type, null included, changes nothing.
        /// </summary>
        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if (_syncInProgress || _viewModel == null) return;
            _syncInProgress = true;

            switch ( e.NewValue ) {
                case MethodRecordInfoDto _:
                case LegacyMethodRecordInfoDto _:
                case ErrorFileInfoDto _:
                    // The cast to FileInfoDto requires each of these matched types to derive from
                    // it.
                    _viewModel.SelectedRecord = (FileInfoDto) e.NewValue;
                    _viewModel.SelectedResults = null;
                    break;
                case MethodResultsInfoDto info:
                    _viewModel.SelectedResults = info;
                    break;
                case RealtimeMethodFileInfoDto _:
                case OfflineMethodFileInfoDto _:
                    _viewModel.SelectedMethod = (FileInfoDto) e.NewValue;
                    _viewModel.SelectedRecord = null;
                    _viewModel.SelectedResults = null;
                    break;
            }

            // Runs after every tree selection, unmatched types included, so the previews follow
            // whatever the view model now holds.
            _viewModel.UpdatePreviewImages();
            _syncInProgress = false;
        }

        /// <summary>
        /// Fills in sizes lazily. Expanded is a routed event, so OriginalSource can be a nested
        /// item, and items whose DataContext is not an offline method are ignored. A refresh by
        /// name is requested only while TotalRecordSizeMb has no value, so later expansions of a
        /// sized method request nothing.
        /// </summary>
        private void OnTreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            var treeViewItem = e.OriginalSource as TreeViewItem;
            if (treeViewItem == null) return;

            // Check you actually clicked on an OfflineMethodFileInfoDto.
            var offlineMethodFileInfoDto = treeViewItem.DataContext as OfflineMethodFileInfoDto;
            if (offlineMethodFileInfoDto == null) return;

            if (!offlineMethodFileInfoDto.TotalRecordSizeMb.HasValue)
            {
                _viewModel?.RefreshMethodListItem(offlineMethodFileInfoDto.Name, true);
            }
        }

        /// <summary>
        /// The reverse direction: a view-model selection change drives node selection. Each case
        /// passes the whole method, record and results chain, because deeper nodes are found by
        /// walking down from the method container. Other property names are ignored.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (_syncInProgress || _viewModel == null) return;
            _syncInProgress = true;

            switch ( e.PropertyName ) {
                // nameof yields the constant "SelectedMethod", the plain member name, which is
                // compared against PropertyName.
                case nameof(_viewModel.SelectedMethod):
                    SelectMethodNode(_viewModel.SelectedMethod);
                    break;

                case nameof(_viewModel.SelectedRecord):
                    SelectRecordNode(_viewModel.SelectedMethod, _viewModel.SelectedRecord);
                    break;
                
                case nameof(_viewModel.SelectedResults):
                    SelectResultsNode(_viewModel.SelectedMethod, _viewModel.SelectedRecord, _viewModel.SelectedResults);
                    break;
            }

            _syncInProgress = false;
        }

        /// <summary>
        /// ContainerFromItem returns null while a container has not been generated (for example
        /// while virtualized), and then nothing is selected. For a node that is not yet loaded, a
        /// one-shot handler marks its next RequestBringIntoView as handled, so the selection does
        /// not scroll the tree, and the handler removes itself after its first call.
        /// </summary>
        private void SelectMethodNode(FileInfoDto selectedMethod) {
            if (selectedMethod == null) return;
            var methodNode = (TreeViewItem) MethodsCollection.ItemContainerGenerator.ContainerFromItem(selectedMethod);
            if (methodNode == null) return;
            methodNode.IsSelected = true;
            if (!methodNode.IsLoaded) {
                RequestBringIntoViewEventHandler onRequestBringIntoView = null;
                onRequestBringIntoView = (sender, arg) => {
                    arg.Handled = true;
                    methodNode.RequestBringIntoView -= onRequestBringIntoView;
                };
                methodNode.RequestBringIntoView += onRequestBringIntoView;
            }
        }

        /// <summary>
        /// A null record falls back to selecting the method node. If the record container already
        /// exists, it is selected at once. Otherwise the code waits for the method node's generator
        /// to finish.
        /// </summary>
        private void SelectRecordNode(FileInfoDto selectedMethod, FileInfoDto selectedRecord) {
            if (selectedRecord == null) {
                SelectMethodNode(selectedMethod);
                return;
            }

            // Check method node container has loaded.
            var methodNode = (TreeViewItem) MethodsCollection.ItemContainerGenerator.ContainerFromItem(selectedMethod);
            if(methodNode == null) return;

            // Expand the node so containers are generated.
            methodNode.IsExpanded = true;
            var recordNode = (TreeViewItem) methodNode.ItemContainerGenerator.ContainerFromItem(selectedRecord);
            if (recordNode == null) {
                // Wait for containers to be generated.
                EventHandler onStatusChanged = null;
                // Ignores intermediate statuses and detaches itself only on a ContainersGenerated
                // pass. The record is found again by Name among the generated items, so an
                // instance that differs from selectedRecord but has the same name still matches.
                // Single throws if no item, or more than one item, has that name.
                onStatusChanged = (sender, e) => {
                    if (methodNode.ItemContainerGenerator.Status !=
                        GeneratorStatus.ContainersGenerated) return;

                    var newRecord = methodNode.ItemContainerGenerator.Items.OfType<FileInfoDto>()
                        .Single(item => item.Name == selectedRecord.Name);
                    var newRecordNode = (TreeViewItem) methodNode.ItemContainerGenerator.ContainerFromItem(newRecord);
                    if (newRecordNode != null) {
                        newRecordNode.IsSelected = true;
                    }

                    methodNode.ItemContainerGenerator.StatusChanged -= onStatusChanged;
                };
                methodNode.ItemContainerGenerator.StatusChanged += onStatusChanged;
            }
            else {
                // Container already generated.
                recordNode.IsSelected = true;
            }
        }

        /// <summary>
        /// Works through three levels. Trace: results R under record B under method A. If B's
        /// container exists but R's does not, it expands A and B and waits on B's generator. If B's
        /// container does not exist yet, it waits on A's generator, then expands B and either
        /// selects R or waits again on B's generator, with nested one-shot handlers.
        /// </summary>
        private void SelectResultsNode(FileInfoDto selectedMethod, FileInfoDto selectedRecord, MethodResultsInfoDto selectedResults) {
            if (selectedResults == null) {
                SelectRecordNode(selectedMethod, selectedRecord);
                return;
            }

            // Check method node container has loaded.
            var methodNode = (TreeViewItem) MethodsCollection.ItemContainerGenerator.ContainerFromItem(selectedMethod);
            if (methodNode == null) return;

            // Expand the node so containers are generated.
            methodNode.IsExpanded = true;
            var recordNode = (TreeViewItem) methodNode.ItemContainerGenerator.ContainerFromItem(selectedRecord);
            if (recordNode != null) {
                // Expand the node so containers are generated.
                recordNode.IsExpanded = true;
                var resultsNode = (TreeViewItem) recordNode.ItemContainerGenerator.ContainerFromItem(selectedResults);
                if (resultsNode == null) {
                    // Wait for containers to be generated.
                    EventHandler onRecordStatusChanged = null;
                    onRecordStatusChanged = (sender, e) => {
                        if (recordNode.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) return;

                        // Matched by ResultsName; Single throws if no results entry, or more than
                        // one, carries that name.
                        var newResults = recordNode.ItemContainerGenerator.Items.OfType<MethodResultsInfoDto>()
                            .Single(item => item.ResultsName == selectedResults.ResultsName);
                        var newResultsNode = (TreeViewItem) recordNode.ItemContainerGenerator.ContainerFromItem(newResults);
                        if (newResultsNode != null) {
                            newResultsNode.IsSelected = true;
                        }

                        recordNode.ItemContainerGenerator.StatusChanged -= onRecordStatusChanged;
                    };
                    recordNode.ItemContainerGenerator.StatusChanged += onRecordStatusChanged;
                }
                else {
                    // Container already generated.
                    resultsNode.IsSelected = true;
                }
            }
            else {
                // Wait for containers to be generated.
                EventHandler onMethodStatusChanged = null;
                onMethodStatusChanged = (sender, e) => {
                    if (methodNode.ItemContainerGenerator.Status !=
                        GeneratorStatus.ContainersGenerated) return;

                    // In this branch the record and the results are looked up by reference, unlike
                    // the name match above. If those item instances were replaced,
                    // ContainerFromItem returns null and nothing is selected.
                    var recordNodeNew = (TreeViewItem) methodNode.ItemContainerGenerator.ContainerFromItem(selectedRecord);
                    if (recordNodeNew != null) {
                        recordNodeNew.IsExpanded = true;

                        var resultsNode = (TreeViewItem) recordNodeNew.ItemContainerGenerator.ContainerFromItem(selectedResults);
                        if (resultsNode != null) {
                            resultsNode.IsSelected = true;
                        }
                        else {
                            // Wait for containers to be generated.
                            EventHandler onNewRecordStatusChanged = null;
                            onNewRecordStatusChanged = (sender2, e2) => {
                                if (recordNodeNew.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) return;

                                var resultsNodeNew = (TreeViewItem) recordNodeNew.ItemContainerGenerator.ContainerFromItem(selectedResults);
                                if (resultsNodeNew != null) {
                                    resultsNodeNew.IsSelected = true;
                                }

                                recordNodeNew.ItemContainerGenerator.StatusChanged -= onNewRecordStatusChanged;
                            };
                            recordNodeNew.ItemContainerGenerator.StatusChanged += onNewRecordStatusChanged;
                        }
                    }

                    // The outer handler detaches even when no record container was found, so it
                    // acts on one ContainersGenerated pass only.
                    methodNode.ItemContainerGenerator.StatusChanged -= onMethodStatusChanged;
                };
                methodNode.ItemContainerGenerator.StatusChanged += onMethodStatusChanged;
            }
        }
    }
}

namespace MideNia.MethodDefinition.Views {
    
    public partial class RealtimeMethodsOverview : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Set only in OnLoaded, and the handlers below dereference it without a null check, so
        /// they rely on Loaded having run.
        /// </summary>
        private IRealtimeMethodsOverviewVm _viewModel;

        public RealtimeMethodsOverview() {
            this.InitializeComponent();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            // The cast requires DataContext to implement IRealtimeMethodsOverviewVm when the
            // control loads.
            _viewModel = (IRealtimeMethodsOverviewVm) DataContext;
            _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }

        /// <summary>
        /// Sync runs one way only: a SelectedMethod change scrolls the list so that method is
        /// visible, and list clicks are not pushed back from here.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName != nameof(_viewModel.SelectedMethod)) return;
            MethodsCollection.ScrollIntoView(_viewModel.SelectedMethod);
        }

        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            // The command runs only when CanExecute allows it with a null parameter.
            if (_viewModel.OpenMethodCommand.CanExecute(null)) {
                _viewModel.OpenMethodCommand.Execute(null);
            }
        }
    }
}

namespace MideNia.MethodDefinition.Views {
    
    public partial class RenameMethodDialog : System.Windows.Controls.UserControl {

        public RenameMethodDialog() {
            this.InitializeComponent();
            // Selecting all text on load means the first keystroke replaces the current name.
            this.Loaded += (s, e) => {
                TextBox.SelectAll();
            };
        }
    }
}

namespace MideNia.MethodDefinition.Views {
    
    public partial class MethodMainPage : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// The defaults are Right and Uniform, but the constructor sets all four properties from
        /// the brand, so the defaults show only before that.
        /// </summary>
        public static readonly System.Windows.DependencyProperty WatermarkImageAlignmentXProperty = System.Windows.DependencyProperty.Register("WatermarkImageAlignmentX", typeof(System.Windows.Media.AlignmentX), typeof(MethodMainPage), new PropertyMetadata(System.Windows.Media.AlignmentX.Right));

        public static readonly System.Windows.DependencyProperty WatermarkImageStretchProperty = System.Windows.DependencyProperty.Register("WatermarkImageStretch", typeof(System.Windows.Media.Stretch), typeof(MethodMainPage), new PropertyMetadata(System.Windows.Media.Stretch.Uniform));

        public static readonly System.Windows.DependencyProperty WatermarkImageSourceProperty = System.Windows.DependencyProperty.Register("WatermarkImageSource", typeof(System.Windows.Media.ImageSource), typeof(MethodMainPage), new PropertyMetadata());

        public static readonly System.Windows.DependencyProperty CornerLogoImageSourceProperty = System.Windows.DependencyProperty.Register("CornerLogoImageSource", typeof(System.Windows.Media.ImageSource), typeof(MethodMainPage), new PropertyMetadata());

        /// <summary>
        /// Both arguments come from the container. DataContext is set in code so XAML bindings
        /// resolve against the view model. Brand values are copied once here, so later changes to
        /// the brand are not reflected. For example, WatermarkAlignmentRightNotLeft false gives
        /// Left, and WatermarkStretchUniformNotNone false gives Stretch.None.
        /// </summary>
        public MethodMainPage(IMethodMainPageVm viewModel, IBrand brand) {
            this.InitializeComponent();
            this.DataContext = viewModel;

            WatermarkImageAlignmentX = brand.WatermarkAlignmentRightNotLeft ? AlignmentX.Right : AlignmentX.Left;
            WatermarkImageStretch = brand.WatermarkStretchUniformNotNone ? Stretch.Uniform : Stretch.None;

            WatermarkImageSource = brand.WatermarkImageSource;
            CornerLogoImageSource = brand.CornerLogoImageSource;
        }

        /// <summary>
        /// Plain CLR wrapper. XAML bindings call GetValue and SetValue directly, so logic added to
        /// these accessors would not run for bound values.
        /// </summary>
        public AlignmentX WatermarkImageAlignmentX {
            get => (AlignmentX) GetValue(WatermarkImageAlignmentXProperty);
            set => SetValue(WatermarkImageAlignmentXProperty, value);
        }

        public Stretch WatermarkImageStretch {
            get => (Stretch) GetValue(WatermarkImageStretchProperty);
            set => SetValue(WatermarkImageStretchProperty, value);
        }

        public ImageSource WatermarkImageSource {
            get => (ImageSource) GetValue(WatermarkImageSourceProperty);
            set => SetValue(WatermarkImageSourceProperty, value);
        }

        public ImageSource CornerLogoImageSource {
            get => (ImageSource) GetValue(CornerLogoImageSourceProperty);
            set => SetValue(CornerLogoImageSourceProperty, value);
        }
    }
}
