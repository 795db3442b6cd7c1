/*
 * Abstract base view model for editing a script document DTO. It exposes the DTO's name, code,
 * assembly references, imports and globals type for binding, and reads and writes the DTO
 * directly. The compile command first calls the subclass's SaveChanges, then compiles the DTO
 * through the scripting service. The result ends up in CompilationErrors or in
 * ShowCompilationSuccess. Editing the code clears that status, so a result never stays on screen
 * for code that has changed since.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Application.Requests.Scripts.Services;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using Prism.Mvvm;
using Utils.Logger;

namespace MideNia.Common.Scripts.ViewModels
{
    /// <summary>
    /// Abstract view model for scripts (i.e. probe detection script and measurement computing script).
    /// </summary>
    public abstract class ScriptDocumentViewModel : BindableBase
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ScriptDocumentViewModel));

        protected IMediator Mediator { get; }

        private readonly ScriptDocumentDto _dto;
        private readonly IScriptingService _scriptingService;
        private string _compilationErrors;
        private bool _showCompilationSuccess;

        /// <summary>
        /// Implemented by subclasses. It runs before every compile attempt, and its exceptions are
        /// not caught by OnTryCompile.
        /// </summary>
        public abstract Task SaveChanges();

        protected ScriptDocumentViewModel(ScriptDocumentDto dto, IScriptingService scriptingService, IMediator mediator)
        {
            Mediator = mediator;
            _dto = dto ?? throw new ArgumentNullException(nameof(dto));
            _scriptingService = scriptingService ?? throw new ArgumentNullException(nameof(scriptingService));

            TryCompileCommand = new DelegateCommand(() => OnTryCompile().WithLogger(Log));
            OpenScriptFolderCommand = new DelegateCommand(OnOpenScriptFolder);
        }

        public string Name
        {
            get => _dto.Name;
            set
            {
                // An ordinal comparison skips the notification when the name is set to the same
                // text.
                if (string.Equals(Name, value, StringComparison.Ordinal))
                    return;
                _dto.Name = value;
                RaisePropertyChanged();
            }
        }

        public string Code
        {
            get => _dto.Code;
            set
            {
                // This raises a change notification on every assignment, even an unchanged one,
                // and always clears the compile status.
                _dto.Code = value;
                ClearCompilationStatus();
                RaisePropertyChanged();
            }
        }

        public IEnumerable<Assembly> AssemblyReferences => _dto.AssemblyReferences;

        public IEnumerable<string> Imports => _dto.Imports;

        public Type GlobalsType => _dto.GlobalsType;

        protected string ScriptFolderPath => _dto.ScriptFolderPath;

        public string CompilationErrors
        {
            get => _compilationErrors;
            private set
            {
                if (string.Equals(_compilationErrors, value, StringComparison.Ordinal))
                    return;

                _compilationErrors = value;
                // HasErrors is derived from this field, so it is notified together with the field.
                RaisePropertyChanged(nameof(HasErrors));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A null error text means no errors. An empty string still counts as an error.
        /// </summary>
        public bool HasErrors => CompilationErrors != null;

        public bool ShowCompilationSuccess
        {
            get => _showCompilationSuccess;
            private set
            {
                if (_showCompilationSuccess == value)
                    return;
                _showCompilationSuccess = value;
                RaisePropertyChanged();
            }
        }

        public ICommand TryCompileCommand { get; }
        public ICommand OpenScriptFolderCommand { get; }

        public void ClearCompilationStatus()
        {
            CompilationErrors = null;
            ShowCompilationSuccess = false;
        }

        private async Task OnTryCompile()
        {
            await SaveChanges().ConfigureAwait(true);

            try
            {
                // A null return from TryCompile leaves HasErrors false and reports success. Any
                // other text is shown as the error.
                CompilationErrors = _scriptingService.TryCompile(_dto);
            }
            catch (Exception e)
            {
                // If the compiler throws, the message is shown as a compile error, with the inner
                // exception's message preferred.
                CompilationErrors = e.InnerException?.Message ?? e.Message;
            }

            ShowCompilationSuccess = !HasErrors;
        }

        private void OnOpenScriptFolder()
        {
            // Nothing happens when the DTO has no folder path.
            if (string.IsNullOrEmpty(_dto.ScriptFolderPath))
                return;
            try
            {
                Process.Start(_dto.ScriptFolderPath);
            }
            catch (Exception e)
            {
                // A failure to open the folder is only logged; the user sees no message.
                Log.Error("Failed to open script folder.", e);
            }
        }
    }
}
