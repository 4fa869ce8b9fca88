/*
 * Works like the image-based password toggle, but the icons are font glyphs. Each firing builds a
 * 24-unit FontImageSource from the DAFPro-Regular font, coloured by FontColorInHex. It uses
 * ShowIcon while the password is hidden and HideIcon otherwise, then flips HidePassword and raises
 * PropertyChanged.
 */
using Xamarin.Forms;
using System.ComponentModel;

namespace MelvaDex.CommonCode.Triggers
{
    public class ShowPasswordViaFontTriggerAction : TriggerAction<ImageButton>, INotifyPropertyChanged
    {
        /// <summary>
        /// Six hex digits with no '#', a form Color.FromHex accepts; the default gives black
        /// glyphs.
        /// </summary>
        private string m_fontColorInHex = "000000";
        private bool _hidePassword = true;

        public string ShowIcon { get; set; }
        public string HideIcon { get; set; }

        public string FontColorInHex
        {
            get
            {
                return m_fontColorInHex;
            }
            set
            {
                // Changing the colour raises no PropertyChanged and only affects the next icon
                // built in Invoke, so the current icon keeps its old colour.
                if(m_fontColorInHex != value)
                {
                    m_fontColorInHex = value;
                }
            }
        }
        public bool HidePassword
        {
            get { return _hidePassword; }
            set
            {
                if (_hidePassword != value)
                {
                    _hidePassword = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HidePassword)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected override void Invoke(ImageButton sender)
        {
            if (HidePassword)
            {
                sender.Source = (ImageSource)new FontImageSource()
                {
                    Color = Color.FromHex(FontColorInHex),
                    Size = 24,
                    FontFamily = "DAFPro-Regular",
                    Glyph = ShowIcon
                };
            }
            else
            {
                sender.Source = (ImageSource)new FontImageSource()
                {
                    Color = Color.FromHex(FontColorInHex),
                    Size = 24,
                    FontFamily = "DAFPro-Regular",
                    Glyph = HideIcon
                };
            }
            
            // The flag is flipped after the icon is built, so the next firing picks the other
            // glyph.
            HidePassword = !HidePassword;
        }
    }
}
