/*
 * Async request message whose bool reply comes from the receiver; it carries a PromptViewModel
 * taken from the app's service container with the message text set on it.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using DorbeTix.ViewModels.MessageBox;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.Helpers.Messages
{
    public class PromptBox : AsyncRequestMessage<bool>
    {
        public readonly PromptViewModel DataContext;

        public PromptBox(string message)
        {
            var data = App.Host.Services.GetRequiredService<PromptViewModel>();
            data.Message = message;
            DataContext = data;
        }
    }
}
