/*
 * Exposes one command that sends a SignOut request through MediatR and, after it completes,
 * navigates the MainContent region to the home page.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using Prism.Commands;
using Prism.Regions;
using Privenex.Application.Requests.Accounts.Commands;
using Privenex.Infrastructure;

namespace MideNia.Accounts.ViewModels
{
    public class SignOutPanelViewModel : ISignOutPanelViewModel
    {
        private readonly IMediator _mediator;
        private readonly IRegionManager _regionManager;

        public SignOutPanelViewModel(IMediator mediator, IRegionManager regionManager)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            SignOutCommand = new DelegateCommand(SignOut);
        }

        public DelegateCommand SignOutCommand { get; }

        /// <summary>
        /// Uses async void because DelegateCommand takes a plain Action. Navigation happens only
        /// after Send completes, and ConfigureAwait(true) keeps that step on the UI thread.
        /// </summary>
        private async void SignOut()
        {
            await _mediator.Send(new SignOut()).ConfigureAwait(true);
            _regionManager.RequestNavigate("MainContent", MainContentNames.HomePage);
        }
    }
}
