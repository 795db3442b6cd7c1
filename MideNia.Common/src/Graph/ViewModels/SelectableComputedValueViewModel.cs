using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Options;
using MideNia.Common.Resources;

namespace MideNia.Common.Graph.ViewModels
{
	public class SelectableComputedValueViewModel : INotifyPropertyChanged
	{
		public const int TimeStampIndex = -1;

		private bool _isCheckedForYAxis;
		private System.Windows.Media.SolidColorBrush? _seriesBrush;

		public SelectableComputedValueViewModel(IComputedValuesDescriptionDto description, int index)
		{
			Index = index;

			var measurementValue = description.ValueType.ToComputedQuantityItem(description.UnitName);
			var item = new ProbeComputedQuantityItem(description.ProbeId, measurementValue);
			item.CustomDescription = description.CustomDescription;
			DisplayName = item.DescriptionProbeValueUnit;
			ValueType = description.ValueType;
			ProbeId = description.ProbeId;
			UnitName = description.UnitName;
		}

		private SelectableComputedValueViewModel(string probeId, string unitName)
		{
			Index = TimeStampIndex;
			DisplayName = $"{probeId} [{unitName}]";
			ProbeId = probeId;
			UnitName = unitName;
			ValueType = ComputedValueTypeDto.RelativeFrameTimeStampSeconds;
		}

		public static SelectableComputedValueViewModel CreateTimeStampEntry()
		{
			return new SelectableComputedValueViewModel(Strings.Time, "s");
		}

		/// <summary>
		/// Zero-based index corresponding to <see cref="ComputedValuesDto.Values"/> or
		/// <see cref="TimeStampIndex"/> for the "Time" entry.
		/// </summary>
		public int Index { get; }

		public string ProbeId { get; }

		public string DisplayName { get; }

		public string UnitName { get; }

		public bool IsCheckedForYAxis
		{
			get => _isCheckedForYAxis;
			set
			{
				if (_isCheckedForYAxis == value)
				{
					return;
				}

				_isCheckedForYAxis = value;
				RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsCheckedForYAxis)));
			}
		}

		public ComputedValueTypeDto ValueType { get; }

		public System.Windows.Media.SolidColorBrush? SeriesBrush
		{
			get => _seriesBrush;
			set
			{
				if (object.Equals(_seriesBrush, value))
				{
					return;
				}

				_seriesBrush = value;
				RaisePropertyChanged(new PropertyChangedEventArgs(nameof(SeriesBrush)));
			}
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		[GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
		[DebuggerNonUserCode]
		protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChanged?.Invoke(this, eventArgs);
		}
	}
}
