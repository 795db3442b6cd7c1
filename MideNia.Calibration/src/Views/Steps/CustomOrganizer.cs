/*
 * Extends the Dragablz horizontal organiser so that, after each base layout pass, the requesting
 * items control is asked to measure again.
 */
using System.Collections.Generic;
using System.Windows;
using Dragablz;

namespace MideNia.Calibration.Views.Steps
{
    public class CustomOrganizer : HorizontalOrganiser
    {
        public override void Organise(DragablzItemsControl requestor, Size measureBounds, IEnumerable<DragablzItem> items)
        {
            base.Organise(requestor, measureBounds, items);
            requestor.InvalidateMeasure();
        }
    }
}
