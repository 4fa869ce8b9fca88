using System;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.AttachedProperties
{
    /// <summary>
    /// Attached KeyboardFlags for an Entry or Editor, written as in XAML, e.g. "CapitalizeSentence"
    /// or "CapitalizeSentence,Spellcheck"; the view's keyboard is recreated with those flags.
    /// </summary>
    public static class KeyboardStyle
    {
        public static readonly BindableProperty KeyboardFlagsProperty = BindableProperty.CreateAttached(
            "KeyboardFlags", typeof(string), typeof(KeyboardStyle), null, propertyChanged: OnKeyboardFlagsChanged);

        public static string GetKeyboardFlags(BindableObject view) => (string)view.GetValue(KeyboardFlagsProperty);

        public static void SetKeyboardFlags(BindableObject view, string value) => view.SetValue(KeyboardFlagsProperty, value);

        private static void OnKeyboardFlagsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is InputView inputView && Enum.TryParse((string)newValue, true, out KeyboardFlags flags))
            {
                inputView.Keyboard = Keyboard.Create(flags);
            }
        }
    }
}
