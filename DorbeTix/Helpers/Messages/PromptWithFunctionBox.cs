/*
 * Request message that carries a prompt view model holding the given text and awaits a bool reply
 * from its handler.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using DorbeTix.ViewModels.MessageBox;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.Helpers.Messages
{
    public class PromptWithFunctionBox : AsyncRequestMessage<bool>
    {
        public readonly PromptViewModel DataContext;

        public PromptWithFunctionBox(string message)
        {
            // The view model comes from the app's service container, so the container registration
            // decides whether instances are shared.
            var context = App.Host.Services.GetRequiredService<PromptViewModel>();
            context.Message = message;
            DataContext = context;
        }
    }
}
