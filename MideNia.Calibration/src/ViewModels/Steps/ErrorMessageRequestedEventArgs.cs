/*
 * Event data that carries a single error message string, set at construction.
 */
using System;

namespace MideNia.Calibration.ViewModels.Steps;

public class ErrorMessageRequestedEventArgs : EventArgs
{
    public ErrorMessageRequestedEventArgs(string errorMessage)
    {
        ErrorMessage = errorMessage;
    }

    public string ErrorMessage { get; }
}
