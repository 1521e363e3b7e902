/*
 * Closes this control's search drop-down when a pointer press lands outside its popup. The
 * constructor gets services from the app host, loads the XAML and then finds the popup by name.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.ViewModels.Controls;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;
using Avalonia.Input;
using DorbeTix.Helpers.Localizer;
using Microsoft.Win32;
using System.Security.AccessControl;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using DorbeTix.Models;
using Avalonia.Controls.Primitives;
using DynamicData;
using Avalonia.Animation;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using Serilog;

namespace DorbeTix.Views.Controls
{
  public partial class LocalPrinterFunctionView : UserControl
  {


    private Popup _searchPopup;
    private MainWindow _mainWindow;
    private readonly IGlobalEvent _globalEvent;
    public LocalPrinterFunctionView()
    {
      _globalEvent = App.Host.Services.GetRequiredService<IGlobalEvent>();

      InitializeComponent();
      // This must run after InitializeComponent, because named controls exist only once the XAML
      // is loaded.
      _searchPopup = this.FindControl<Popup>("SearchPopup");
      _mainWindow = App.Host.Services.GetRequiredService<MainWindow>();
    }

    private Task MainWindow_PointerPressed(object? sender, PointerPressedEventArgs e)
    {

      if (_searchPopup != null && _searchPopup.IsOpen)
      {
        var mousePoint = e.GetPosition(_searchPopup);


        // The point is relative to the popup's top-left corner, so with a width of 200, X = 250 or
        // X = -5 counts as outside.
        if (mousePoint.X < 0 || mousePoint.Y < 0 || mousePoint.X > _searchPopup.Bounds.Width || mousePoint.Y > _searchPopup.Bounds.Height)
        {
          // 鼠标位置不在 SearchPopup 内部，关闭 Popup
          if (DataContext is LocalPrinterFunctionViewModel vm)
          {
            // The drop-down is closed by clearing the view model flag, not by closing the popup
            // directly.
            vm.IsDropDownOpen = false;
          }
        }
      }


      return Task.CompletedTask;
    }

  }
}
