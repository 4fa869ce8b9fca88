using System.Linq;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.Behaviors
{
    /// <summary>
    /// Keeps only letters and digits in the entry, e.g. for a booking reference; any other
    /// character typed or pasted is removed at once.
    /// </summary>
    public class AcceptedCharactersValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += this.OnTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= this.OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                return;
            }

            var accepted = new string(e.NewTextValue.Where(char.IsLetterOrDigit).ToArray());
            if (accepted != e.NewTextValue)
            {
                ((Entry)sender).Text = accepted;
            }
        }
    }
}
