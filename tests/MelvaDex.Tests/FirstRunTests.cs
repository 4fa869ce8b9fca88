using System.Text.RegularExpressions;
using Xunit;

namespace MelvaDex.Tests;

/// <summary>
/// A new user on LaunchPage: find a booking, sign up and verify, log in, skip to the booking, forgot password or
/// login details; and the start that follows a login or a skip.
/// </summary>
public class FirstRunTests
{
    private static string Identify(AppSession app, string reference, string first, string last)
    {
        return app.Do($"type xRefEntry {reference}", $"type xFirstNameEntry {first}", $"type xLastNameEntry {last}", "tap Next");
    }

    [Fact]
    public void FindBooking_EmptyFieldGetsTheAppsAlert_ARegisteredTravellerGetsTheSignInStep()
    {
        using var app = new AppSession();

        var empty = Identify(app, "MX1001", "Alex", " ");
        Assert.Contains("!! alert: Missing details", empty);

        var found = app.Do("answer OK", "type xLastNameEntry Morgan", "tap Next");
        Assert.Contains("[Entry xUsernameEntry: ]", found);
        Assert.Contains("[Entry xPasswordEntry: ]", found);
        Assert.Contains("(Log in)", found);
        Assert.Contains("(Forgot password)", found);
        Assert.Contains("(View booking)", found);
        Assert.DoesNotContain("(Register)", found);
    }

    [Fact]
    public async Task SignUp_TakenUsernameAndWeakPasswordAreRefused_ThenTheLinkVerifiesAndDoneOpensTheBookings()
    {
        using var app = new AppSession();
        Identify(app, "MX2001", "Sam", "Taylor");

        Assert.Contains("Please use the email address held on your booking", app.Do("type xUsernameEntry chris.lee@example.com"));
        var taken = app.Do("answer OK", "type xPasswordEntry Holiday2027", "tap Register");
        Assert.Contains("An account already exists for these details or that username.", taken);
        var weak = app.Do("answer OK", "type xUsernameEntry sam.taylor@example.com", "type xPasswordEntry holiday", "tap Register");
        Assert.Contains("This username can be used.", weak);
        Assert.Contains("!! alert: Password requirements", weak);

        var dialog = app.Do("answer OK", "type xPasswordEntry Holiday2027", "tap Register");
        Assert.Contains("== DialogPage", dialog);
        Assert.Contains("(I have verified my account)", dialog);
        var account = app.Store.Accounts.Single(a => a.Username == "sam.taylor@example.com");
        Assert.False(account.Verified);

        Assert.Contains("!! alert: Account not verified", app.Do("tap I have verified my account"));
        var link = Regex.Match(app.Store.Outbox.Last(), @"https://\S+").Value;
        using (var http = new HttpClient())
            Assert.True((await http.GetAsync(link)).IsSuccessStatusCode);
        Assert.True(account.Verified);

        var home = app.Do("answer OK", "tap I have verified my account");
        Assert.Contains("== MyBookingsHomePage", home);
        Assert.Contains("MX2001", home);
    }

    [Fact]
    public void LogIn_OpensTheBookings_AndARestartGoesStraightThere()
    {
        using var app = new AppSession();
        Identify(app, "MX1001", "Alex", "Morgan");

        var home = app.Do("type xUsernameEntry alex.morgan@example.com", "type xPasswordEntry Sunshine2027", "tap Log in");
        Assert.Contains("== MyBookingsHomePage", home);
        Assert.Contains("MX1001", home);

        var again = app.Restart();
        Assert.Contains("== MyBookingsHomePage", again);
        Assert.Contains("MX1001", again);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void LogIn_WrongPassword_InvalidCredentialsDialogTriesAgainSendsTheUsernameAndAReset()
    {
        using var app = new AppSession();
        Identify(app, "MX1001", "Alex", "Morgan");
        const string wrong = "tap Log in";
        app.Do("type xUsernameEntry alex.morgan@example.com", "type xPasswordEntry Wrong2027");

        var dialog = app.Do(wrong);
        Assert.Contains("The username or password you entered is not correct.", dialog);
        Assert.Contains("== LaunchPage", app.Do("tap Try again"));

        app.Do(wrong);
        Assert.Contains("We have sent your username", app.Do("tap Email me my username"));
        Assert.Contains("== LaunchPage", app.Do("answer OK"));
        Assert.Contains("username reminder: your username is alex.morgan@example.com", app.Store.Outbox.Last());

        app.Do(wrong);
        Assert.Contains("We have sent a password reset code", app.Do("tap Email me a password reset"));
        Assert.Contains("== LaunchPage", app.Do("answer OK"));
        Assert.Contains("to=alex.morgan@example.com password reset code", app.Store.Outbox.Last());
    }

    [Fact]
    public void LogIn_UnverifiedAccount_OpensVerifyAccountDialog()
    {
        using var app = new AppSession();
        Identify(app, "MX2001", "Sam", "Taylor");
        app.Do("type xUsernameEntry sam.taylor@example.com", "type xPasswordEntry Holiday2027", "tap Register", "back");

        var dialog = app.Do("tap Log in", "tap Log in");
        Assert.Contains("== DialogPage", dialog);
        Assert.Contains("(I have verified my account)", dialog);
    }

    [Fact]
    public void SkipAndSeeBooking_AddsTheBookingWithoutAnAccount_AndARestartGoesStraightThere()
    {
        using var app = new AppSession();
        Identify(app, "MX2001", "Sam", "Taylor");

        var home = app.Do("tap View booking");
        Assert.Contains("== MyBookingsHomePage", home);
        Assert.Contains("MX2001", home);
        Assert.DoesNotContain(app.Store.Accounts, a => a.Username == "sam.taylor@example.com");

        Assert.Contains("MX2001", app.Restart());
        Assert.Contains("== MyBookingsHomePage", app.Screen);
    }

    [Fact]
    public void Next_LeisurePassenger_GoesStraightToTheBookings()
    {
        using var app = new AppSession();

        var home = Identify(app, "MX4001", "Robin", "Fox");
        Assert.Contains("== MyBookingsHomePage", home);
        Assert.Contains("MX4001", home);
    }

    [Fact]
    public void ForgotPassword_AfterTheLoginLink_GetUserDetailsDialogSendsTheReset()
    {
        using var app = new AppSession();

        var dialog = app.Do("tap Log in", "tap Forgot password");
        Assert.Contains("Enter the details of your booking so we can find your account.", dialog);

        var closed = app.Do("type xRefEntry MX1001", "type xFirstNameEntry Alex", "type xLastNameEntry Morgan", "tap Submit");
        Assert.Contains("We have sent a password reset code", closed);
        Assert.Contains("== LaunchPage", app.Do("answer OK"));
        Assert.Contains("to=alex.morgan@example.com password reset code", app.Store.Outbox.Last());
    }

    [Fact]
    public void ForgotLoginDetails_AfterTheLoginLink_InvalidCredentialsDialogTakesTheBookingAndSendsTheUsername()
    {
        using var app = new AppSession();

        var dialog = app.Do("tap Log in", "tap Forgotten your login details?");
        Assert.Contains("Forgotten your login details? Enter your booking details", dialog);
        Assert.DoesNotContain("(Try again)", dialog);

        var closed = app.Do("type xRefEntry MX3001", "type xFirstNameEntry Chris", "type xLastNameEntry Lee", "tap Email me my username");
        Assert.Contains("We have sent your username", closed);
        Assert.Contains("== LaunchPage", app.Do("answer OK"));
        Assert.Contains("your username is chris.lee@example.com", app.Store.Outbox.Last());
    }
}
