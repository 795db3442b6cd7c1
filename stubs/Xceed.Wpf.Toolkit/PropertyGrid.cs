// Stand-in for the Xceed WPF toolkit, which no registry here serves: lists the public properties of the selected object with their values, editable unless read-only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyItem
    {
        private readonly object _owner;
        private readonly PropertyDescriptor _descriptor;

        internal PropertyItem(object owner, PropertyDescriptor descriptor)
        {
            _owner = owner;
            _descriptor = descriptor;
        }

        public string DisplayName => _descriptor.DisplayName;

        public Type PropertyType => _descriptor.PropertyType;

        public bool IsExpanded { get; set; }

        public object Value
        {
            get => _descriptor.GetValue(_owner);
            set => _descriptor.SetValue(_owner, Convert.ChangeType(value, Nullable.GetUnderlyingType(PropertyType) ?? PropertyType));
        }
    }

    /// <summary>
    /// The Xceed grid groups properties by category and picks an editor per type by default; this
    /// stub shows one flat DataGrid row per browsable property.
    /// </summary>
    public class PropertyGrid : ContentControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            nameof(SelectedObject), typeof(object), typeof(PropertyGrid), new PropertyMetadata(null, OnSelectedObjectChanged));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            nameof(IsReadOnly), typeof(bool), typeof(PropertyGrid), new PropertyMetadata(false, (d, e) => ((PropertyGrid)d)._grid.IsReadOnly = (bool)e.NewValue));

        private readonly DataGrid _grid = new DataGrid { AutoGenerateColumns = true, CanUserAddRows = false };

        public PropertyGrid()
        {
            Content = _grid;
        }

        public object SelectedObject { get => GetValue(SelectedObjectProperty); set => SetValue(SelectedObjectProperty, value); }

        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

        public IList<PropertyItem> Properties { get; private set; } = new List<PropertyItem>();

        private static void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (PropertyGrid)d;
            grid.Properties = e.NewValue == null
                ? new List<PropertyItem>()
                : TypeDescriptor.GetProperties(e.NewValue).Cast<PropertyDescriptor>()
                    .Where(p => p.IsBrowsable)
                    .Select(p => new PropertyItem(e.NewValue, p))
                    .ToList();
            grid._grid.ItemsSource = grid.Properties;
        }
    }
}
