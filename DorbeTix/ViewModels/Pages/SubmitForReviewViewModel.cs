/*
 * A page view model with no state, commands or constructor logic.
 */
namespace DorbeTix.ViewModels.Pages;

public class SubmitForReviewViewModel : ViewModelBase
{
    public SubmitForReviewViewModel()
    {
    }
}
