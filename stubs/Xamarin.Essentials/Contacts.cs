// Stand-in for Xamarin.Essentials' Contacts: the phone's address book is contacts.json in the app-data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ContactEmail
    {
        public string EmailAddress { get; set; }
    }

    public class Contact
    {
        public List<ContactEmail> Emails { get; set; } = new List<ContactEmail>();
    }

    public static class Contacts
    {
        /// <summary>
        /// One contact per entry of contacts.json (an array of {"name", "email"}); none when the file is absent.
        /// </summary>
        public static Task<IEnumerable<Contact>> GetAllAsync(CancellationToken cancellationToken = default)
        {
            var path = AppDataFolder.PathOf("contacts.json");

            if (!File.Exists(path))
            {
                return Task.FromResult(Enumerable.Empty<Contact>());
            }

            var entries = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(File.ReadAllText(path));

            return Task.FromResult(entries.Select(e => new Contact
            {
                Emails = e.TryGetValue("email", out var email) && !string.IsNullOrEmpty(email)
                    ? new List<ContactEmail> { new ContactEmail { EmailAddress = email } }
                    : new List<ContactEmail>()
            }));
        }
    }
}
