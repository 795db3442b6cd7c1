/*
 * Code-behind for the thermal info panel; its constructor only loads the content defined in
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas.ViewModels.Controls;

namespace MideNia.Common.Canvas.Views.Controls;

public partial class ThermalInfoPanel
{
    public ThermalInfoPanel()
    {
        InitializeComponent();
    }
}
