// Stand-in for Prism.Forms' Prism.Services.IPageDialogService / PageDialogService.
using System.Threading.Tasks;
using Prism.Common;

namespace Prism.Services
{
    /// <summary>
    /// The interface here has only these three members. Prism.Forms' IPageDialogService also has
    /// overloads, such as DisplayActionSheetAsync taking IActionSheetButton items.
    /// </summary>
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }

    /// <summary>
    /// Shows alerts and action sheets on the current page through Xamarin.Forms' Page.DisplayAlert / DisplayActionSheet.
    /// </summary>
    public class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return PageUtilities.GetCurrentPage().DisplayAlert(title, message, cancelButton);
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return PageUtilities.GetCurrentPage().DisplayAlert(title, message, acceptButton, cancelButton);
        }

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
        {
            return PageUtilities.GetCurrentPage().DisplayActionSheet(title, cancelButton, destroyButton, otherButtons);
        }
    }
}
