using System;

namespace MideNia.MethodDefinition.ViewModels
{
    /// <summary>
    /// Marks a property that views bind to. PropertyChanged.Fody raises the notifications, also for
    /// the computed properties that depend on it; PreventConditionChecks marks properties whose
    /// setters do their own equality check.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class BindablePropertyAttribute : Attribute
    {
        public bool PreventConditionChecks { get; set; }
    }
}
