/*
 * Shared base for dialog view models, exposing a bindable IsBusy flag with change notification.
 */
using Prism.Mvvm;

namespace MelvaDex.VelvaRex.Dialogs
{
	public class DialogViewModelBase : BindableBase
	{
		private bool m_isBusy;
		public bool IsBusy
		{
			get => m_isBusy;
			set => SetProperty(ref m_isBusy, value);
		}

        public DialogViewModelBase()
        {
        }
    }
}
