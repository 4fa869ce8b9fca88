// Stand-in for Xamarin.Essentials' Clipboard: one text held for the process, each copy shown as "clipboard: TEXT".
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        private static string m_text;

        public static Task SetTextAsync(string text)
        {
            m_text = text;
            Console.WriteLine($"clipboard: {text}");

            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync()
        {
            return Task.FromResult(m_text);
        }
    }
}
