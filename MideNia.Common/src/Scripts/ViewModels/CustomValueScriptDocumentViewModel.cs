using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Scripts.Commands;
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Application.Requests.Scripts.Services;
using MediatR;

namespace MideNia.Common.Scripts.ViewModels
{
    /// <summary>
    /// A custom value script: its unit, the method it belongs to and whether the open method
    /// computes it. Saves through the request pipeline as a SaveCustomValueScript request.
    /// </summary>
    public class CustomValueScriptDocumentViewModel : ScriptDocumentViewModel
    {
        private readonly CustomValueScriptDocumentDto _dto;
        private bool? _isMethodSpecific;
        private bool _isActive;

        public CustomValueScriptDocumentViewModel(CustomValueScriptDocumentDto dto, IScriptingService scriptingService,
            IMediator mediator, bool isReadOnly) : base(dto, scriptingService, mediator)
        {
            _dto = dto;
        }

        public string Unit
        {
            get => _dto.Unit;
            set
            {
                _dto.Unit = value;
                RaisePropertyChanged();
            }
        }

        public string AssociatedMethodId
        {
            get => _dto.AssociatedMethodId;
            set => _dto.AssociatedMethodId = value;
        }

        public bool IsAssociatedMethod3D
        {
            get => _dto.IsAssociatedMethod3D;
            set => _dto.IsAssociatedMethod3D = value;
        }

        /// <summary>
        /// True for a script of the open method, false for a shared one, null for a script of
        /// another method.
        /// </summary>
        public bool? IsMethodSpecific
        {
            get => _isMethodSpecific;
            set => SetProperty(ref _isMethodSpecific, value);
        }

        /// <summary>
        /// True while the open method computes this custom value.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value);
        }

        public override async Task SaveChanges()
        {
            await Mediator.Send(new SaveCustomValueScript(GetDto())).ConfigureAwait(true);
        }

        public CustomValueScriptDocumentDto GetDto()
        {
            return new CustomValueScriptDocumentDto
            {
                Name = Name,
                Code = Code,
                AssemblyReferences = AssemblyReferences.ToList(),
                GlobalsType = GlobalsType,
                Imports = Imports.ToList(),
                ScriptFolderPath = ScriptFolderPath,
                Unit = Unit,
                AssociatedMethodId = AssociatedMethodId,
                IsAssociatedMethod3D = IsAssociatedMethod3D
            };
        }

        /// <summary>
        /// The value config that selects this script's value; custom values are matched by the
        /// script name in ProbeId.
        /// </summary>
        public ValueConfigDto CreateValueConfigDto(decimal averagingDuration)
        {
            return new ValueConfigDto
            {
                ProbeId = Name,
                ComputedValueType = ComputedValueTypeDto.CustomValue,
                UnitName = Unit,
                AveragingSec = averagingDuration
            };
        }
    }
}
