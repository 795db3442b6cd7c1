/*
 * MediatR notification announcing that a named script's active state changed. The constructor
 * throws ArgumentNullException for a null script name.
 */
using System;
using MediatR;

namespace Privenex.Application.Requests.Measurement.Notifications
{
    public class CustomValueSelectionChanged : INotification
    {
        public CustomValueSelectionChanged(string scriptName, bool isActive)
        {
            ScriptName = scriptName ?? throw new ArgumentNullException(nameof(scriptName));
            IsActive = isActive;
        }

        public string ScriptName { get; }
        public bool IsActive { get; }
    }
}
