/*
 * Lets callers read the current culture and set a new locale.
 */
using System.Globalization;

namespace MelvaDex.CommonCode.Services
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
