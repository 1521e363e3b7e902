/*
 * Page view model whose only member, a private expression-bodied property, returns a fixed
 * external link address.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.ViewModels.Controls;

namespace DorbeTix.ViewModels.Pages;

public partial class ToolboxViewModel : ViewModelBase
{
    private string WebUrl => "https://faq.example/outerExternalLink/";

    public ToolboxViewModel()
    {

    }
}
