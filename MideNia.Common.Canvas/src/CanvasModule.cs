/*
 * Prism module for the canvas library; both hooks are empty, so loading it registers nothing and
 * runs no startup code.
 */
using MideNia.Common.Canvas.Views;
using Prism.Ioc;
using Prism.Modularity;
using Utils.Wpf.Ui.Contracts;

namespace MideNia.Common.Canvas
{
    public class CanvasModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

    }
}
