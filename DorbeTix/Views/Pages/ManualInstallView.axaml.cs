/*
 * Closes the search drop-down when a pointer press lands outside its popup: the constructor finds
 * the popup by name and registers a press handler with the global event service, and the handler
 * clears the view model's open flag for presses beyond the popup's bounds.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using DorbeTix.Helpers;
using DorbeTix.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.Views.Pages
{
    public partial class ManualInstallView : UserControl
    {
        private Popup? _searchPopup = null;
        private readonly IGlobalEvent _globalEvent;
        public ManualInstallView()
        {
            _globalEvent = App.Host.Services.GetRequiredService<IGlobalEvent>();
            InitializeComponent();
            _searchPopup = this.FindControl<Popup>("SearchPopup");
            _globalEvent.Bind_DropDownCalk(MainWindow_PointerPressed, true);
        }

        private Task MainWindow_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
           if (_searchPopup != null && _searchPopup.IsOpen)
            {
                var point = e.GetPosition(_searchPopup);
                // Positions are relative to the popup's top-left corner, so a press at (-5, 10) or
                // past the width or height counts as outside.
                if (point.X < 0 || point.Y < 0 || point.X > _searchPopup.Bounds.Width || point.Y > _searchPopup.Bounds.Height)
                {
                    if (this.DataContext is ManualInstallViewModel viewModel)
                    {
                        viewModel.IsDropDownOpen = false;
                    }
                }
            }
            return Task.CompletedTask;
        }
    }
}
