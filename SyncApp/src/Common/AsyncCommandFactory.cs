/*
 * Builds async relay commands that await an action behind a cancellable progress dialog and can
 * then show a success dialog. Any exception from the action or the success step is logged, then
 * handed to an optional onError callback or shown as an error dialog. The generic overload shows
 * the action's result as text instead of a fixed success message. Every dialog goes through
 * SafeShowDialog, which logs and swallows dialog failures so they don't escape the command.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using SyncApp.Resources;
using Utils.Wpf.Ui.Dialogs;

namespace SyncApp.Common
{
	public static class AsyncCommandFactory
	{
		public static IAsyncRelayCommand CreateWithProgress(
			ILogger logger,
			IDialogService dialogService,
			Func<Task> action,
			string progressMessage,
			string? successTitle = null,
			string? successMessage = null,
			string? errorMessage = null,
			Func<Task>? onError = null)
		{
			return new AsyncRelayCommand(async () =>
			{
				try
				{
					// The using block disposes the progress dialog when the action finishes or
					// throws, so it is gone before any success or error dialog appears.
					using (dialogService.ShowProgressDialog($"{progressMessage}...", cancellable: true))
					{
						await action();
					}

					// Both texts must be non-blank or no success dialog is shown; a period is
					// appended, so "Saved" becomes "Saved.".
					if (!string.IsNullOrWhiteSpace(successTitle) && !string.IsNullOrWhiteSpace(successMessage))
					{
						await SafeShowDialog(logger, dialogService, successTitle!, $"{successMessage}.");
					}
				}
				catch (Exception exception)
				{
					// A null or blank errorMessage falls back to the generic text; "Sync failed"
					// becomes "Sync failed.".
					var message = !string.IsNullOrWhiteSpace(errorMessage) ? $"{errorMessage}." : "An unexpected error occurred.";
					logger.Error(exception, message);

					// A supplied onError replaces the error dialog; a generic dialog appears only
					// if onError itself throws.
					if (onError != null)
					{
						try
						{
							await onError();
						}
						catch (Exception handlerException)
						{
							logger.Error(handlerException, "Unhandled exception occurred inside onError handler.");
							await SafeShowDialog(logger, dialogService, Strings.Error, "An unexpected error occurred.");
						}
					}
					else
					{
						await SafeShowDialog(logger, dialogService, Strings.Error, message);
					}
				}
			});
		}

		public static IAsyncRelayCommand CreateWithProgress<T>(
			ILogger logger,
			IDialogService dialogService,
			Func<Task<T>> action,
			string progressMessage,
			string? successTitle = null,
			string? errorMessage = null,
			Func<Task>? onError = null)
		{
			return new AsyncRelayCommand(async () =>
			{
				try
				{
					T result;
					using (dialogService.ShowProgressDialog($"{progressMessage}...", cancellable: true))
					{
						result = await action();
					}

					// A blank title or null result skips the dialog; otherwise the result's
					// ToString is the message.
					if (!string.IsNullOrWhiteSpace(successTitle) && result != null)
					{
						await SafeShowDialog(logger, dialogService, successTitle!, result.ToString()!);
					}
				}
				catch (Exception exception)
				{
					var message = !string.IsNullOrWhiteSpace(errorMessage) ? $"{errorMessage}." : "An unexpected error occurred.";
					logger.Error(exception, message);

					if (onError != null)
					{
						try
						{
							await onError();
						}
						catch (Exception handlerException)
						{
							logger.Error(handlerException, "Unhandled exception occurred inside onError handler.");
							await SafeShowDialog(logger, dialogService, Strings.Error, "An unexpected error occurred.");
						}
					}
					else
					{
						await SafeShowDialog(logger, dialogService, Strings.Error, message);
					}
				}
			});
		}

		/// <summary>
		/// Exceptions from ShowInfo are logged as a warning without exception details and not
		/// rethrown.
		/// </summary>
		private static async Task SafeShowDialog(ILogger logger, IDialogService dialogService, string title, string message)
		{
			try
			{
				await dialogService.ShowInfo(title, message);
			}
			catch (Exception)
			{
				logger.Warning("Failed to show dialog.");
			}
		}
	}
}
