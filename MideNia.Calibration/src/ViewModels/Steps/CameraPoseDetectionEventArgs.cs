/*
 * Event arguments that carry a single error message string, set once in the constructor.
 */
using System;

namespace MideNia.Calibration.ViewModels.Steps
{
    public class CameraPoseDetectionEventArgs : EventArgs
    {
        public CameraPoseDetectionEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }
}
