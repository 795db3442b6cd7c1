/*
 * Picks the multi-strategy top panel template for items implementing
 * IStereoPoseMultiStrategyTopPanelVm and returns null for every other item.
 */
using System.Windows;
using System.Windows.Controls;
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
   public class SmallTopPanelTemplateSelector : DataTemplateSelector
   {
      public DataTemplate MultiTopPanelTemplate { get; set; }

      public override DataTemplate SelectTemplate(object item, DependencyObject container)
      {
         return item is IStereoPoseMultiStrategyTopPanelVm ? this.MultiTopPanelTemplate : null;
      }
   }
}
