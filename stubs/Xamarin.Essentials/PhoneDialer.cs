// Stand-in for Xamarin.Essentials' PhoneDialer: the number is handed to the device console as "dial: NUMBER".
using System;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        /// <exception cref="ArgumentNullException">The number is null or blank.</exception>
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }

            Console.WriteLine($"dial: {number}");
        }
    }
}
