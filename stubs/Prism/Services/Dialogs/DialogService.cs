// Stand-in for Prism.Forms' Prism.Services.Dialogs (IDialogService, IDialogAware, parameters, results, DialogService).
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs.Xaml;
using Xamarin.Forms;

namespace Prism.Services.Dialogs
{
    public interface IDialogParameters : IParameters
    {
    }

    public class DialogParameters : ParametersBase, IDialogParameters
    {
    }

    public interface IDialogAware
    {
        event Action<IDialogParameters> RequestClose;
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogResult
    {
        Exception Exception { get; }
        IDialogParameters Parameters { get; }
    }

    public class DialogResult : IDialogResult
    {
        public Exception Exception { get; set; }
        public IDialogParameters Parameters { get; set; } = new DialogParameters();
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    /// <summary>
    /// The only extension here is ShowDialogAsync. Prism.Forms' extensions also have ShowDialog
    /// overloads that leave out the parameters or the callback, and calls to those do not compile
    /// against this stub.
    /// </summary>
    public static class IDialogServiceExtensions
    {
        public static Task<IDialogResult> ShowDialogAsync(this IDialogService dialogService, string name, IDialogParameters parameters = null)
        {
            var completion = new TaskCompletionSource<IDialogResult>();
            dialogService.ShowDialog(name, parameters, result => completion.TrySetResult(result));
            return completion.Task;
        }
    }

    /// <summary>
    /// Shows a registered dialog view, autowired, in a modal overlay page (mask plus the view, sized by
    /// DialogLayout) over the current page; failures come back in IDialogResult.Exception.
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly IContainerProvider m_container;

        public DialogService(IContainerProvider container)
        {
            this.m_container = container;
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            _ = this.ShowDialogInternalAsync(name, parameters, callback);
        }

        private async Task ShowDialogInternalAsync(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            try
            {
                if (!this.m_container.IsRegistered(typeof(object), name))
                    throw new NullReferenceException($"No dialog is registered with the name '{name}'.");
                var view = (View)this.m_container.Resolve(typeof(object), name);
                if (ViewModelLocator.GetAutowireViewModel(view) == null)
                    ViewModelLocator.SetAutowireViewModel(view, true);
                if (!(view.BindingContext is IDialogAware dialogAware))
                    throw new ArgumentException($"The BindingContext of dialog '{name}' must implement IDialogAware.");

                var overlay = new DialogPage();
                bool closed = false;
                Action<IDialogParameters> requestClose = null;
                requestClose = async closeParameters =>
                {
                    var result = new DialogResult { Parameters = closeParameters ?? new DialogParameters() };
                    try
                    {
                        if (closed || !dialogAware.CanCloseDialog())
                            return;
                        closed = true;
                        dialogAware.RequestClose -= requestClose;
                        INavigation navigation = Application.Current.MainPage.Navigation;
                        if (navigation.ModalStack.LastOrDefault() == overlay)
                            await navigation.PopModalAsync(false);
                        dialogAware.OnDialogClosed();
                        overlay.Content = null;
                    }
                    catch (Exception ex)
                    {
                        result.Exception = ex;
                    }
                    callback(result);
                };
                dialogAware.RequestClose += requestClose;
                dialogAware.OnDialogOpened(parameters ?? new DialogParameters());
                overlay.Show(view, () => requestClose(new DialogParameters()));
                if (!closed)
                    await Application.Current.MainPage.Navigation.PushModalAsync(overlay, false);
            }
            catch (Exception ex)
            {
                callback(new DialogResult { Exception = ex });
            }
        }

        #region Overlay page

        private sealed class DialogPage : ContentPage
        {
            private Action m_closeFromBackground;

            /// <summary>
            /// Lays out the mask and the dialog view; DialogLayout values are read once, here.
            /// </summary>
            public void Show(View view, Action closeFromBackground)
            {
                this.m_closeFromBackground = closeFromBackground;
                double? relativeWidth = DialogLayout.GetRelativeWidthRequest(view);
                double? relativeHeight = DialogLayout.GetRelativeHeightRequest(view);
                bool closeOnBackgroundTapped = DialogLayout.GetCloseOnBackgroundTapped(view) == true;

                var mask = new BoxView { Color = Color.Black, Opacity = 0.75 };
                if (closeOnBackgroundTapped)
                    mask.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(closeFromBackground) });
                view.HorizontalOptions = LayoutOptions.Center;
                view.VerticalOptions = LayoutOptions.Center;
                this.SizeChanged += (s, e) =>
                {
                    if (relativeWidth.HasValue)
                        view.WidthRequest = this.Width * relativeWidth.Value;
                    if (relativeHeight.HasValue)
                        view.HeightRequest = this.Height * relativeHeight.Value;
                };
                this.BackgroundColor = Color.Transparent;
                this.Content = new Grid { Children = { mask, view } };
            }

            protected override bool OnBackButtonPressed()
            {
                this.m_closeFromBackground?.Invoke();
                return true;
            }
        }

        #endregion
    }
}
