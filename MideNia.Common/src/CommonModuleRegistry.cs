/*
 * Configures the StructureMap container for this assembly. It registers a named wizard page for
 * region navigation and singletons for workflow, commands and command availability. It also routes
 * one interface to another's singleton and scans the assembly for the remaining types.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Privenex.Application.Requests.Common.Services;
using MideNia.Common.Commands;
using MideNia.Common.Services;
using MideNia.Common.Wizard;
using MideNia.Common.Workflow;
using JetBrains.Annotations;
using StructureMap;

namespace MideNia.Common;

/// <summary>
/// Dependency injection provider.
/// </summary>
public class CommonModuleRegistry : Registry
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CommonModuleRegistry"/> class.
    /// </summary>
    [UsedImplicitly]
    [SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression", Justification = "Compiler generated.")]
    public CommonModuleRegistry()
    {
        // Registered as object under the page's view name so that navigation requests by that name
        // can resolve it.
        this.For<object>().Use<DummyStepperWizardPage>()
            .Named(DummyStepperWizardPage.PageInfo.RegisteredViewName);
        this.For<StepperWizardSharedDataLocator>().Singleton();
        
        this.For<IUiWorkflowManager>().Singleton().Use<UiWorkflowManager>();
        this.For<IApplicationCommands>().Singleton().Use<ApplicationCommands>();
        
        this.For<IApiCommandAvailabilityService>().Singleton().Use<ApiCommandAvailabilityService>();
        // Resolves through IApiCommandAvailabilityService, so both interfaces share the one
        // singleton instead of creating a second instance.
        this.For<IUserInteractionService>().Use(c => c.GetInstance<IApiCommandAvailabilityService>());

        this.Scan(scanner =>
            {
                scanner.TheCallingAssembly();
                scanner.WithDefaultConventions();
            });
    }
}
