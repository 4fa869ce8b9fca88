using Xamarin.Forms;

namespace MelvaDex.CommonCode.CustomControls
{
    /// <summary>
    /// A scaled label that renders its text as HTML (links, bold, line breaks).
    /// </summary>
    public class ScaledHtmlLabel : ScaledLabel
    {
        public ScaledHtmlLabel()
        {
            this.TextType = TextType.Html;
        }
    }

    /// <summary>
    /// An HTML label kept to a single line, e.g. for a link that must not wrap.
    /// </summary>
    public class ScaledHtmlLabelSingleLineModeSpecific : ScaledHtmlLabel
    {
        public ScaledHtmlLabelSingleLineModeSpecific()
        {
            this.MaxLines = 1;
            this.LineBreakMode = LineBreakMode.TailTruncation;
        }
    }
}
