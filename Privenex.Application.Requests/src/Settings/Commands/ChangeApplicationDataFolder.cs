/*
 * MediatR command whose response is a list of strings. It carries the new application data folder
 * and a progress dialog; both are required, and a null one throws ArgumentNullException at
 * construction.
 */
using System;
using System.Collections.Generic;
using MediatR;
using Utils.Wpf.Interfaces.Dialogs;

namespace Privenex.Application.Requests.Settings.Commands
{
    public class ChangeApplicationDataFolder : IRequest<IList<string>>
    {
        public ChangeApplicationDataFolder(string appDataFolder, IProgressDialog progress)
        {
            AppDataFolder = appDataFolder ?? throw new ArgumentNullException(nameof(appDataFolder));
            Progress = progress ?? throw new ArgumentNullException(nameof(progress));
        }

        public string AppDataFolder { get; }
        public IProgressDialog Progress { get; }
    }
}
