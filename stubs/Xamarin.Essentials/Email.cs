// Stand-in for Xamarin.Essentials' Email: the draft is handed to the device console as "email: TO / SUBJECT".
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"email: {string.Join(", ", message.To ?? new List<string>())} / {message.Subject}");

            return Task.CompletedTask;
        }
    }
}
