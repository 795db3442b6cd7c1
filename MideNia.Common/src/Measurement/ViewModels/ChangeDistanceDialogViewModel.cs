/*
 * Dialog state for a single plane offset value and the kind of value it stands for: distance to
 * the measuring plane, flat specimen thickness or round specimen diameter. The Change flags are
 * computed from PlaneOffsetType so the view can pick which input to show. Thickness and diameter
 * are entered as twice the stored distance.
 */
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using PropertyChanged;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Common.Measurement.ViewModels
{
    [AddINotifyPropertyChangedInterface]
    public class ChangeDistanceDialogViewModel : ICustomDialogViewModel
    {
        #region Constructor

        /// <param name="distanceToMeasuringPlaneOrLoadingAxis">distance between the measuring plane and the image capture plane (the plane where the image sensor is located).</param>
        public ChangeDistanceDialogViewModel(decimal distanceToMeasuringPlaneOrLoadingAxis,
                                             string unitName,
                                             PlaneOffsetTypeDto planeOffsetType)
        {
            DistanceToMeasuringPlane = distanceToMeasuringPlaneOrLoadingAxis;
            UnitName = unitName;
            PlaneOffsetType = planeOffsetType;
        }

        #endregion

        #region PublicProperties

        public decimal DistanceToMeasuringPlane { get; set; }

        public string UnitName { get; }

        public PlaneOffsetTypeDto PlaneOffsetType { get; set; }

        public bool ChangeDistance => PlaneOffsetType == PlaneOffsetTypeDto.DistanceToMeasuringPlane;

        public bool ChangeThickness => PlaneOffsetType == PlaneOffsetTypeDto.FlatSpecimenThickness;

        public bool ChangeDiameter => PlaneOffsetType == PlaneOffsetTypeDto.RoundSpecimenDiameter;

        /// <summary>
        /// True for both specimen types, which share the doubled input.
        /// </summary>
        public bool ChangeType => PlaneOffsetType != PlaneOffsetTypeDto.DistanceToMeasuringPlane;

        public decimal SpecimenThicknessOrDiameter
        {
            get
            {
                // The stored distance is half the specimen size. For example, entering 10 stores
                // 5, and the getter then gives 10 again.
                return DistanceToMeasuringPlane * 2;
            }
            set
            {
                DistanceToMeasuringPlane = value / 2;
            }
        }

        bool ICustomDialogViewModel.ShowCustomCloseButton { get; set; }

        string ICustomDialogViewModel.CustomCloseButtonText { get; set; }

        public IDialogHost DialogHost { get; set; }

        #endregion

        #region PublicMethods

        /// <summary>
        /// Closing is allowed for every result, and no input is checked here.
        /// </summary>
        public bool OnClosing(DialogResult result)
        {
            return true;
        }

        #endregion
    }
}
