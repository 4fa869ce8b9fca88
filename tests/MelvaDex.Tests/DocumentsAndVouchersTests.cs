/*
 * Looks up booking MX1001 as the passenger Jamie Morgan and checks the documents-and-advice page,
 * single vouchers and the multi-voucher email page against the server store. Most tests begin with
 * the shared helper that opens documents and advice. Other steps locate on-screen elements by
 * matching their numbered labels in the screen text with regular expressions. Outbox assertions
 * check both the recipient and the product list in each sent line.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace MelvaDex.Tests;

/// <summary>
/// Documents and advice (TravelAdvicePage), a voucher page and emailing several vouchers, on booking MX1001
/// seen through its leisure passenger Jamie Morgan, against the server.
/// </summary>
public class DocumentsAndVouchersTests
{
    [Fact]
    public void DocumentsAndAdvice_OpensOneSectionAtATime_WithTheBookingsPricesPaymentsAndAdvice()
    {
        using var app = new AppSession();

        // The screen returned on opening already shows the prices and payments section, so its
        // totals and payment history are checked without another tap.
        var prices = OpenDocumentsAndAdvice(app);
        Assert.Contains("== TravelAdvicePage", prices);
        // \s+ accepts any run of spaces or line breaks between the label and the amount.
        Assert.Matches(@"Total\s+£3,480\.00", prices);
        Assert.Contains("Outstanding balance\n£2,480.00\nBalance due by 13/04/27", prices.Replace("\r", string.Empty));
        Assert.Contains("£-90.00", prices);
        Assert.Contains("Excursion cancelled on 05 NOV 2026", prices);
        Assert.Contains("2026-11-02: green fee added", prices);

        var passports = app.Do("tap Passports and visas");
        Assert.Contains("Passports must be valid for 3 months after your return.", passports);
        Assert.Contains("No visa is needed for stays of up to 90 days.", passports);
        // Opening a section closes the previous one, so the balance text disappears.
        Assert.DoesNotContain("Outstanding balance", passports);

        var health = app.Do("tap Health and safety");
        Assert.Contains("Use high-factor sun cream and drink plenty of water.", health);
        Assert.Contains("travelhealth.example/spain", health);
        Assert.DoesNotContain("Passports must be valid", health);

        Assert.Contains("Balance due 60 days before departure.", app.Do("tap Booking conditions"));
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void DocumentsAndAdvice_UpdatedOnTheServerWhileOpening_ShowsEachAdviceOnce()
    {
        using var app = new AppSession();
        app.Do("type xRefEntry MX1001", "type xFirstNameEntry Jamie", "type xLastNameEntry Morgan", "tap Next", "tap itinerary");
        // Setting the server itinerary's GeneratedDate to now, after the itinerary has been
        // opened, makes the documents newer than those shown. Opening advice then raises the
        // update alert.
        app.Store.Bookings.Single(b => (string)b["shortRef"] == "MX1001")["itinerary"]!["GeneratedDate"] = DateTime.UtcNow.ToString("o");

        Assert.Contains("!! alert: Documents updated", app.Do("tap advice"));
        var passports = app.Do("answer OK", "tap Passports and visas");
        // Single fails if reloading after the update appends the advice a second time.
        Assert.Single(Regex.Matches(passports, "Passports must be valid for 3 months"));
    }

    [Fact]
    public void ReadyVoucher_OpensItsPage_AndSendsItToTheOutbox()
    {
        using var app = new AppSession();
        OpenDocumentsAndAdvice(app);

        var voucher = app.Do("tap Vouchers", "tap Private transfer");
        Assert.Contains("== TransferVoucherPage", voucher);
        Assert.Contains("Malaga Airport", voucher);

        var sent = app.Do("type xEmailAddressEntry pat.lee@example.com", "tap Send");
        Assert.Contains("!! alert: Send voucher | The voucher has been sent.", sent);
        // The predicate form checks recipient and product list on the same outbox line.
        Assert.Contains(app.Store.Outbox, line => line.Contains("to=pat.lee@example.com") && line.Contains("MX1001: products 13"));
    }

    [Fact]
    public void VoucherNotReady_ShowsItsDueDate_OrThePlainMessageWhenTheDateIsUnknown()
    {
        using var app = new AppSession();
        OpenDocumentsAndAdvice(app);

        var car = app.Do("tap Vouchers", "tap Pick-up: Malaga Maria Zambrano station");
        // A not-ready voucher with a known date adds the expected date to the message.
        Assert.Contains("!! alert: Voucher not ready | This voucher is not ready yet. Expected: 29 May 2027", car);

        var screen = app.Do("answer OK");
        // Two rows share the Hotel Miramar label, so the second match ([1]) is taken, and its
        // captured number is used to tap that row.
        var singleRoom = Regex.Matches(screen, @"#(\d+) \{Hotel Miramar\}")[1].Groups[1].Value;
        // With no known date the message ends at "not ready yet." followed directly by the OK
        // button.
        Assert.Contains("!! alert: Voucher not ready | This voucher is not ready yet. [OK]", app.Do("tap #" + singleRoom));
    }

    [Fact]
    public void SendingAVoucher_ToAnEmptyOrMalformedAddress_ShowsTheMessage_AndSendsNothing()
    {
        using var app = new AppSession();
        OpenDocumentsAndAdvice(app);
        app.Do("tap Vouchers", "tap Private transfer");

        Assert.Contains("!! alert: Email address required | Please enter an email address to send the voucher to.", app.Do("tap Send"));
        Assert.Contains("!! alert: Invalid email address", app.Do("answer OK", "type xEmailAddressEntry pat.lee@", "tap Send"));
        // Neither the empty nor the malformed attempt sends anything.
        Assert.Empty(app.Store.Outbox);
    }

    [Fact]
    public void EmailSeveralVouchers_TicksVouchers_SuggestsContacts_AndSendsToEachAddressNotRemoved()
    {
        using var app = new AppSession();
        // contacts.json is written into the phone's data folder before the session navigates, so
        // address suggestions come from these two contacts.
        File.WriteAllText(Path.Combine(MelvaDex.Device.Phone.DataFolder, "contacts.json"),
            """[ { "name": "Pat Lee", "email": "pat.lee@example.com" }, { "name": "Sam", "email": "sam@example.com" } ]""");
        OpenDocumentsAndAdvice(app);

        var page = app.Do("tap Vouchers", "tap Private transfer", "tap Email several vouchers");
        Assert.Contains("== EmailVouchersPage", page);
        // The voucher the page was opened from starts ticked.
        Assert.Matches(@"<CheckBox: on>\s+Private transfer", page);

        app.Do("tap #" + CheckBoxBefore(page, "Ronda and the White Villages"));
        // Typing "pat" suggests only the contact whose entry matches it.
        var suggested = app.Do("type Email address pat");
        Assert.Contains("{pat.lee@example.com}", suggested);
        Assert.DoesNotContain("sam@example.com", suggested);

        var second = app.Do("tap pat.lee@example.com", "tap Add another address");
        // The newly added row is the first empty address entry, and its number is read from the
        // screen.
        var secondEntry = Regex.Matches(second, @"#(\d+) \[Entry Email address: \]")[0].Groups[1].Value;
        var third = app.Do($"type #{secondEntry} jo@example.com", "tap Add another address");
        // The number is parsed so that thirdEntry + 1 can address the control right after that
        // entry.
        var thirdEntry = int.Parse(Regex.Matches(third, @"#(\d+) \[Entry Email address: \]")[0].Groups[1].Value);
        var sent = app.Do($"type #{thirdEntry} ann@example.com", $"tap #{thirdEntry + 1}", "tap Send");

        Assert.Contains("!! alert: Success | The vouchers have been sent.", sent);
        Assert.Contains(app.Store.Outbox, line => line.Contains("to=pat.lee@example.com") && line.Contains("products 13, 17"));
        Assert.Contains(app.Store.Outbox, line => line.Contains("to=jo@example.com") && line.Contains("products 13, 17"));
        Assert.Equal(2, app.Store.Outbox.Count);
    }

    [Fact]
    public void EmailSeveralVouchers_WithNoneTicked_OrOneNotReady_SendsNothing()
    {
        using var app = new AppSession();
        OpenDocumentsAndAdvice(app);
        var page = app.Do("tap Vouchers", "tap Private transfer", "tap Email several vouchers", "type Email address jo@example.com");

        // Unticking the only ticked voucher leaves none selected.
        var none = app.Do("tap #" + CheckBoxBefore(page, "Private transfer"), "tap Send");
        Assert.Contains("!! alert: No vouchers selected", none);

        // The checkbox numbers come from the earlier captured page, so this relies on numbering
        // staying the same while the page is open.
        var notReady = app.Do("answer OK", "tap #" + CheckBoxBefore(page, "Pick-up: Malaga Maria Zambrano station"), "tap Send");
        Assert.Contains("is not ready yet.", notReady);
        Assert.Empty(app.Store.Outbox);
    }

    /// <summary>Finds MX1001 as its leisure passenger (the booking lands on the home page), then opens its documents and advice.</summary>
    private static string OpenDocumentsAndAdvice(AppSession app)
    {
        app.Do("type xRefEntry MX1001", "type xFirstNameEntry Jamie", "type xLastNameEntry Morgan", "tap Next");
        return app.Do("tap itinerary", "tap advice");
    }

    private static string CheckBoxBefore(string screen, string name)
    {
        // Returns the number of the checkbox directly before the given label, whether on or off.
        // If nothing matches, the group value is an empty string.
        return Regex.Match(screen, $@"#(\d+) <CheckBox: (on|off)>\s+{Regex.Escape(name)}").Groups[1].Value;
    }
}
