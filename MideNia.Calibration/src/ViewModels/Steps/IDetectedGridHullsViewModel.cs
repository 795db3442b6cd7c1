/*
 * Exposes a settable WPF Size for the coverage canvas.
 */
using System.Windows;

namespace MideNia.Calibration.ViewModels.Steps;

public interface IDetectedGridHullsViewModel
{
    Size CoverageCanvasSize { get; set; }
}
