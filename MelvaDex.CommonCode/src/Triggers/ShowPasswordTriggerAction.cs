/*
 * Each time the trigger fires, it swaps the image button's icon and flips HidePassword, whose
 * PropertyChanged event lets bindings follow the visibility state.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.Triggers
{ 
    public class ShowPasswordTriggerAction : TriggerAction<ImageButton>, INotifyPropertyChanged
    {
        private bool _hidePassword = true;

        public string ShowIcon { get; set; }
        public string HideIcon { get; set; }
        public bool HidePassword
        {
            get { return _hidePassword; }
            set
            {
                if(_hidePassword != value)
                {
                    _hidePassword = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HidePassword)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected override void Invoke(ImageButton sender)
        {
            // The icon is chosen before the flip, so while the password is hidden the button gets
            // ShowIcon; the string converts implicitly to an ImageSource.
            sender.Source = (ImageSource)(HidePassword ? ShowIcon : HideIcon);
            HidePassword = !HidePassword;
        }
    }
}
