/*
 * Builds the Roslyn projects that RoslynPad uses for script submissions. Each submission becomes a
 * C# script project whose script class is named after the document. Only the first submission gets
 * the default metadata references. Each later one gets a project reference to the previous project
 * instead. GlobalsType is read every time a project is created, so it must be set before the
 * document that needs it is opened.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using RoslynPad.Roslyn;

namespace MideNia.Common.Scripts.Views
{
    public class CustomRoslynHost : RoslynHost
    {
        public CustomRoslynHost(IEnumerable<Assembly> additionalAssemblies = null, RoslynHostReferences references = null, ImmutableArray<string>? disabledDiagnostics = null) : base(additionalAssemblies, references, disabledDiagnostics)
        { }

        /// <summary>
        /// Passed on as the submission's host object type, which is the type whose members the
        /// script can use as globals.
        /// </summary>
        public Type GlobalsType { get; set; }

        protected override Project CreateProject(
            Solution solution,
            DocumentCreationArgs args,
            CompilationOptions compilationOptions,
            Project previousProject = null)
        {
            // A document without a name produces a project and a script class both called
            // "Program".
            var name = args.Name ?? "Program";
            var projectId = ProjectId.CreateNewId(name);
            var parseOptions = new CSharpParseOptions(LanguageVersion.Latest, kind: SourceCodeKind.Script);
            compilationOptions = compilationOptions.WithScriptClassName(name);
            // The first submission (previousProject null) gets DefaultReferences and no project
            // references. A later submission gets an empty reference list plus a project reference
            // to its predecessor, which chains the submissions in order.
            solution = solution.AddProject(ProjectInfo.Create(projectId, VersionStamp.Create(), name, name,
                "C#",
                parseOptions: parseOptions, compilationOptions: compilationOptions,
                projectReferences: previousProject == null
                    ? null
                    : new[] {new ProjectReference(previousProject.Id)},
                metadataReferences: previousProject == null ? DefaultReferences : ImmutableArray<MetadataReference>.Empty,
                isSubmission: true,
                hostObjectType: GlobalsType));
            var project = solution.GetProject(projectId);
            // AddProject returns a new solution, so the project is looked up in that returned
            // solution and not in the one passed in.
            if (project == null) throw new InvalidOperationException("Logic error - project not found as a part of the solution.");
            return project;
        }
    }
}
