/*
 * Builds a view model that needs no container. DesignStepperWizardViewModel hands its
 * StepperWizardViewModel base a DummyMediator, a DummyDialogService, a new
 * ApiCommandAvailabilityService, two fixed steps and a new StepperWizardSharedDataLocator, then
 * makes the first step current. Every member of the two dummy classes throws
 * NotImplementedException. The view model therefore works only as long as no request, notification
 * or dialog is routed through them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MaterialDesignThemes.Wpf;
using MediatR;
using Prism.Commands;
using Prism.Regions;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Wizard
{
#pragma warning disable 67, 1998
    /// <summary>
    /// Implements every IMediator overload, including the object-typed and stream ones. None of
    /// these members is async, so each throws NotImplementedException at the call itself, before
    /// any task or stream is returned to await or enumerate.
    /// </summary>
    public class DummyMediator : IMediator
    {
        public Task<TResponse> Send<TResponse>(IRequest<TResponse> request, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken()) {
            throw new NotImplementedException();
        }

        public Task Send<TRequest>(TRequest request, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken()) where TRequest : IRequest {
            throw new NotImplementedException();
        }

        public Task Publish<TNotification>(TNotification notification, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken()) where TNotification : INotification {
            throw new NotImplementedException();
        }

        public Task<object> Send(object request, System.Threading.CancellationToken cancellationToken = default) => throw new NotImplementedException();

        public Task Publish(object notification, System.Threading.CancellationToken cancellationToken = default) => throw new NotImplementedException();

        public System.Collections.Generic.IAsyncEnumerable<TResponse> CreateStream<TResponse>(IStreamRequest<TResponse> request, System.Threading.CancellationToken cancellationToken = default) => throw new NotImplementedException();

        public System.Collections.Generic.IAsyncEnumerable<object> CreateStream(object request, System.Threading.CancellationToken cancellationToken = default) => throw new NotImplementedException();
    }

    /// <summary>
    /// Each dialog member, including the IsDialogOpen getter, throws NotImplementedException. Even
    /// code that only checks whether a dialog is open fails when it runs against this instance.
    /// </summary>
    public class DummyDialogService : IDialogService
    {
        public void RegisterDialogHost(IDialogHost dialogHost) {
            throw new NotImplementedException();
        }

        public Task<DialogResult> ShowQuestion(string title, string message, QuestionDialogSettings dialogSettings = null) {
            throw new NotImplementedException();
        }

        public Task<DialogResult> ShowQuestion(IDialogHost dialogHost, string title, string message, QuestionDialogSettings questionDialogSettings = null) {
            throw new NotImplementedException();
        }

        public Task ShowInfo(string title, string message, DialogSettings dialogSettings = null) {
            throw new NotImplementedException();
        }

        public Task ShowInfo(IDialogHost dialogHost, string title, string message, DialogSettings dialogSettings = null)
        {
            throw new NotImplementedException();
        }

        public Task<DialogResult> ShowCustomDialog(ICustomDialogViewModel viewModel, DialogSettings dialogSettings = null) {
            throw new NotImplementedException();
        }

        public OpenDirectoryDialogResult ShowOpenDirectoryDialog(OpenDirectoryDialogSettings dialogSettings = null) {
            throw new NotImplementedException();
        }

        public FileDialogResult ShowOpenFileDialog(OpenFileDialogSettings dialogSettings = null) {
            throw new NotImplementedException();
        }

        public FileDialogResult ShowSaveFileDialog(SaveFileDialogSettings dialogSettings = null) {
            throw new NotImplementedException();
        }

        public Utils.Wpf.Interfaces.Dialogs.IProgressDialog ShowProgressDialog(string message, bool isIndeterminate = true, System.Threading.CancellationTokenSource cts = null, System.Action onClosing = null) {
            throw new NotImplementedException();
        }

        public bool IsDialogOpen { get {
                throw new NotImplementedException();
            } }
    }

#pragma warning restore 67, 1998

    public class DesignStepperWizardViewModel : StepperWizardViewModel<DummySharedWizardData>
    {
        /// <summary>
        /// Nothing is registered in the locator passed here, so any Resolve call on it throws
        /// KeyNotFoundException. The two steps carry OrderNumber 1 and 2 and view names that the
        /// base receives as given.
        /// </summary>
        public DesignStepperWizardViewModel()
            : base(new DummyMediator(), new DummyDialogService(), new Services.ApiCommandAvailabilityService(), new[] { new WizardStepInfo("Step A", "SomeViewNameA") { OrderNumber = 1, IconKind = PackIconKind.Wizard }
                                                                                                                                   , new WizardStepInfo("Step B", "SomeViewNameB") { OrderNumber = 2, IconKind = PackIconKind.WizardHat } }, new StepperWizardSharedDataLocator()) {
            // First throws InvalidOperationException if StepInfos is empty; otherwise the step
            // ordered first in that sequence becomes current.
            CurrentStepInfo = StepInfos.First();
        }


        /// <summary>
        /// Finishing throws NotImplementedException synchronously instead of returning a task, so
        /// any finish attempt fails at the call.
        /// </summary>
        protected override Task<bool> OnTryFinishAsync() {
            throw new NotImplementedException();
        }
    }
}
