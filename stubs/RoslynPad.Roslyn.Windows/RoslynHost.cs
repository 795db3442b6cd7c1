// Stand-in for RoslynPad.Roslyn, which no registry here serves: keeps each edited script as a document of a real Roslyn workspace (the served Microsoft.CodeAnalysis.CSharp.Workspaces).
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.Text;

namespace RoslynPad.Roslyn
{
    public class DocumentCreationArgs
    {
        public DocumentCreationArgs(string text, string workingDirectory, Action<SourceText> onTextUpdated = null, string name = null)
        {
            Text = text ?? string.Empty;
            WorkingDirectory = workingDirectory;
            OnTextUpdated = onTextUpdated;
            Name = name;
        }

        public string Text { get; }

        public string WorkingDirectory { get; }

        public Action<SourceText> OnTextUpdated { get; }

        public string Name { get; }
    }

    public class RoslynHostReferences
    {
        private RoslynHostReferences(ImmutableArray<MetadataReference> references, ImmutableArray<string> imports)
        {
            References = references;
            Imports = imports;
        }

        public static RoslynHostReferences Empty { get; } =
            new RoslynHostReferences(ImmutableArray<MetadataReference>.Empty, ImmutableArray<string>.Empty);

        /// <summary>
        /// The core library, LINQ and their usual namespaces.
        /// </summary>
        public static RoslynHostReferences NamespaceDefault { get; } = Empty.With(
            imports: new[] { "System", "System.Collections.Generic", "System.Linq", "System.Text", "System.Threading.Tasks" },
            assemblyReferences: new[] { typeof(object).Assembly, typeof(Enumerable).Assembly });

        public ImmutableArray<MetadataReference> References { get; }

        public ImmutableArray<string> Imports { get; }

        public RoslynHostReferences With(IEnumerable<MetadataReference> references = null, IEnumerable<string> imports = null,
            IEnumerable<Assembly> assemblyReferences = null)
        {
            var assemblyMetadata = (assemblyReferences ?? Enumerable.Empty<Assembly>())
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                .Select(a => (MetadataReference)MetadataReference.CreateFromFile(a.Location));

            return new RoslynHostReferences(
                References.AddRange(references ?? Enumerable.Empty<MetadataReference>()).AddRange(assemblyMetadata).Distinct().ToImmutableArray(),
                Imports.AddRange(imports ?? Enumerable.Empty<string>()).Distinct().ToImmutableArray());
        }
    }

    public class RoslynHost
    {
        private readonly AdhocWorkspace _workspace;
        private readonly Dictionary<DocumentId, Action<SourceText>> _textUpdatedHandlers = new Dictionary<DocumentId, Action<SourceText>>();
        private readonly ImmutableArray<string> _disabledDiagnostics;

        public RoslynHost(IEnumerable<Assembly> additionalAssemblies = null, RoslynHostReferences references = null, ImmutableArray<string>? disabledDiagnostics = null)
        {
            references ??= RoslynHostReferences.Empty;
            DefaultReferences = references.References;
            DefaultImports = references.Imports;
            _disabledDiagnostics = disabledDiagnostics ?? ImmutableArray<string>.Empty;
            var hostAssemblies = MefHostServices.DefaultAssemblies.AddRange(additionalAssemblies ?? Enumerable.Empty<Assembly>()).Distinct();
            _workspace = new AdhocWorkspace(MefHostServices.Create(hostAssemblies));
        }

        protected ImmutableArray<MetadataReference> DefaultReferences { get; }

        protected ImmutableArray<string> DefaultImports { get; }

        /// <summary>
        /// Adds the script as a document of a new project and returns its id.
        /// </summary>
        public DocumentId AddDocument(DocumentCreationArgs args)
        {
            var compilationOptions = new CSharpCompilationOptions(
                OutputKind.DynamicallyLinkedLibrary,
                usings: DefaultImports,
                specificDiagnosticOptions: _disabledDiagnostics.Select(id => new KeyValuePair<string, ReportDiagnostic>(id, ReportDiagnostic.Suppress)));
            var project = CreateProject(_workspace.CurrentSolution, args, compilationOptions);
            var documentId = DocumentId.CreateNewId(project.Id, args.Name);
            var solution = project.Solution.AddDocument(documentId, args.Name ?? "Program", SourceText.From(args.Text));
            if (!_workspace.TryApplyChanges(solution))
                throw new InvalidOperationException("The script document could not be added to the workspace.");

            if (args.OnTextUpdated != null)
                _textUpdatedHandlers[documentId] = args.OnTextUpdated;
            return documentId;
        }

        public Document GetDocument(DocumentId documentId) => _workspace.CurrentSolution.GetDocument(documentId);

        /// <summary>
        /// Puts the changed document into the workspace and hands its text to the editor showing it.
        /// </summary>
        public void UpdateDocument(Document document)
        {
            if (!_workspace.TryApplyChanges(document.Project.Solution))
                return;

            if (_textUpdatedHandlers.TryGetValue(document.Id, out var handler) && document.TryGetText(out var text))
                handler(text);
        }

        protected virtual Project CreateProject(Solution solution, DocumentCreationArgs args, CompilationOptions compilationOptions, Project previousProject = null)
        {
            var name = args.Name ?? "Program";
            var projectId = ProjectId.CreateNewId(name);
            solution = solution.AddProject(ProjectInfo.Create(projectId, VersionStamp.Create(), name, name, LanguageNames.CSharp,
                compilationOptions: compilationOptions,
                parseOptions: new CSharpParseOptions(LanguageVersion.Latest, kind: SourceCodeKind.Script),
                metadataReferences: DefaultReferences,
                isSubmission: true));
            return solution.GetProject(projectId);
        }
    }
}
