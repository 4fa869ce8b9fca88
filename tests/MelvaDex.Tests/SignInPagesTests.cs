/*
 * Drives the app's page-based sign-in screens through an AppSession, feeding it scripted taps,
 * typing and alert answers, then checks both the rendered screen text and the backing store. Each
 * test builds its own session with Start and disposes it through a using declaration. Some tests
 * change the store before acting, for example to mark an account unverified or to remove bookings.
 * Codes the server sends are read back from the store's outbox by LastCode, so the verification
 * and reset flows can finish with a real code.
 */
using Xunit;

namespace MelvaDex.Tests;

/// <summary>The page-based sign-in flow, started at InitialLoginRegisterPage with --start, against the server.</summary>
public class SignInPagesTests
{
    private static AppSession Start() => new AppSession("--start", "InitialLoginRegisterPage");

    /// <summary>
    /// Takes the most recent outbox line that contains kind, then the word right after "kind ". For
    /// a line like "... verification code 123456 sent", this returns "123456". Last throws if no
    /// line matches, and indexing [1] throws if kind is never followed by a space.
    /// </summary>
    private static string LastCode(AppSession app, string kind) =>
        app.Store.Outbox.Last(l => l.Contains(kind)).Split(kind + " ")[1].Split(' ')[0];

    /// <summary>
    /// Do runs the steps in order and returns the screen text after the last one, so callers can
    /// assert directly on where the login landed.
    /// </summary>
    private static string LogIn(AppSession app, string username, string password) =>
        app.Do("tap Log in", $"type xUsernameEntry {username}", $"type xPasswordEntry {password}", "tap #3");

    [Fact]
    public void LogIn_Verified_ShowsNoBookingsPageWithTheFoundBookings()
    {
        using var app = Start();
        Assert.Contains("== InitialLoginRegisterPage", app.Screen);

        var screen = LogIn(app, "alex.morgan@example.com", "Sunshine2027");

        Assert.Contains("== NoBookingsPage", screen);
        Assert.Contains("We found 2 bookings.", screen);
        // A verified login must register exactly one device. The unverified case below expects
        // none.
        Assert.Single(app.Store.Devices);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void LogIn_Unverified_OpensVerifyAccountPage()
    {
        using var app = Start();
        // Marks the seeded account unverified before logging in, so a known password can reach the
        // verify page.
        app.Store.AccountByUsername("chris.lee@example.com").Verified = false;

        var screen = LogIn(app, "chris.lee@example.com", "Bonjour2027");

        Assert.Contains("== VerifyAccountPage", screen);
        Assert.Empty(app.Store.Devices);
    }

    [Fact]
    public void Register_ThenResendAndVerifyByThePrintedCode_ShowsNoBookingsPage()
    {
        using var app = Start();
        var screen = app.Do("tap Register", "type xRefEntry MX2001", "type xFirstNameEntry Sam", "type xLastNameEntry Taylor",
            "type xUsernameEntry sam.taylor@example.com", "type xPasswordEntry Taylor2027x", "type xConfirmPasswordEntry Taylor2027x", "tap #7");
        Assert.Contains("== VerifyAccountPage", screen);
        // Keeps the first code so the resend can be shown to issue a different one.
        var first = LastCode(app, "verification code");

        screen = app.Do("tap Resend");
        Assert.Contains("We have sent a verification code", screen);
        var second = LastCode(app, "verification code");
        Assert.NotEqual(first, second);

        // The resend alert must be dismissed with "answer OK" before the code entry can be typed
        // into. Only the newest code is submitted.
        screen = app.Do("answer OK", $"type xVerificationCodeEntry {second}", "tap Submit");
        Assert.Contains("== NoBookingsPage", screen);
        // The store confirms the account itself was verified, not just that the page changed.
        Assert.True(app.Store.AccountByUsername("sam.taylor@example.com").Verified);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void ForgotPassword_SendsACode_ThatResetsThePasswordAndLogsIn()
    {
        using var app = Start();
        var screen = app.Do("tap Log in", "tap Forgot password", "type xUsernameEntry alex.morgan@example.com", "tap Email me a password reset");
        Assert.Contains("We have sent a password reset code", screen);
        screen = app.Do("answer OK");
        Assert.Contains("== ResetPasswordPage", screen);

        // Reads the reset code only after the request step, since LastCode picks the newest
        // matching outbox line.
        screen = app.Do($"type xAuthorizationCodeEntry {LastCode(app, "password reset code")}",
            "type xNewPasswordEntry Moonlight2028", "type xConfirmPasswordEntry Moonlight2028", "tap Reset password");

        Assert.Contains("== NoBookingsPage", screen);
        Assert.Equal("Moonlight2028", app.Store.AccountByUsername("alex.morgan@example.com").Password);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void UsernameReminder_ServerSendsTheUsername_AndThePageCloses()
    {
        using var app = Start();
        var screen = app.Do("tap Log in", "tap Username reminder", "type xRefEntry MX1001", "type xFirstNameEntry Alex",
            "type xLastNameEntry Morgan", "tap Email me my username");
        Assert.Contains("We have sent your username", screen);

        Assert.Contains("== LoginPage", app.Do("answer OK"));
        Assert.Contains(app.Store.Outbox, l => l.Contains("your username is alex.morgan@example.com"));
    }

    [Fact]
    public void NoBookingsPage_RefreshesAndViewsTheBookings()
    {
        using var app = Start();
        LogIn(app, "alex.morgan@example.com", "Sunshine2027");
        // Deletes one of the two found bookings behind the app's back. The refreshed message
        // changing from "2 bookings" to "one booking" shows that Refresh reloads from the server.
        app.Store.Bookings.RemoveAll(b => (long)b["id"] == 7001002);

        var screen = app.Do("tap Refresh");
        Assert.Contains("We found one booking.", screen);

        screen = app.Do("tap View booking");
        Assert.Contains("== MyBookingsHomePage", screen);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void Register_RejectsAWeakOrUnconfirmedPassword_AndVerifyRejectsAWrongCode()
    {
        using var app = Start();
        app.Do("tap Register", "type xRefEntry MX2001", "type xFirstNameEntry Sam", "type xLastNameEntry Taylor",
            "type xUsernameEntry sam.taylor@example.com", "type xPasswordEntry taylor2027", "type xConfirmPasswordEntry taylor2027");
        Assert.Contains("!! alert: Password requirements", app.Do("tap #7"));

        // Dismisses the weak-password alert, fixes the password, then gives a confirmation that
        // differs by one character.
        var screen = app.Do("answer OK", "type xPasswordEntry Taylor2027x", "type xConfirmPasswordEntry Taylor2027y", "tap #7");
        Assert.Contains("!! alert: Passwords do not match", screen);
        // Neither rejection may create the account.
        Assert.Null(app.Store.AccountByUsername("sam.taylor@example.com"));

        // With a matching confirmation the registration goes through, and 000000 is then submitted
        // as a wrong verification code.
        screen = app.Do("answer OK", "type xConfirmPasswordEntry Taylor2027x", "tap #7", "type xVerificationCodeEntry 000000", "tap Submit");
        Assert.Contains("That verification code is not correct.", screen);
        Assert.Contains("== VerifyAccountPage", app.Do("answer OK"));
        // After a wrong code the account exists but stays unverified.
        Assert.False(app.Store.AccountByUsername("sam.taylor@example.com").Verified);
    }

    [Fact]
    public void ResetPassword_WithAWrongCode_KeepsThePassword()
    {
        using var app = Start();
        // Skips the email step by choosing the already-have-a-code path, so no code was ever
        // issued for 000000 to match.
        var screen = app.Do("tap Log in", "tap Forgot password", "tap I already have a reset code", "type xUsernameEntry alex.morgan@example.com",
            "type xAuthorizationCodeEntry 000000", "type xNewPasswordEntry Moonlight2028", "type xConfirmPasswordEntry Moonlight2028", "tap Reset password");

        Assert.Contains("!! alert:", screen);
        Assert.Contains("== ResetPasswordPage", screen);
        // The stored password must still be the seeded one after the failed reset.
        Assert.Equal("Sunshine2027", app.Store.AccountByUsername("alex.morgan@example.com").Password);
    }

    [Fact]
    public void NoBookingsPage_WithoutLiveBookings_OffersToAddOne()
    {
        using var app = Start();
        // Removing the booking MX3001 is what leaves this account with no live bookings.
        app.Store.Bookings.RemoveAll(b => (string)b["shortRef"] == "MX3001");

        var screen = LogIn(app, "chris.lee@example.com", "Bonjour2027");

        Assert.Contains("== NoBookingsPage", screen);
        Assert.Contains("You have no live bookings.", screen);
        Assert.DoesNotContain("View booking", screen);
    }

    [Fact]
    public void NoBookingsPage_AddABooking_AddsItToTheAccountAndOpensHome()
    {
        using var app = Start();
        LogIn(app, "chris.lee@example.com", "Bonjour2027");

        var screen = app.Do("tap Add a", "type xRefEntry MX4001", "type xFirstNameEntry Robin", "type xLastNameEntry Fox", "tap Submit");

        Assert.Contains("== MyBookingsHomePage", screen);
        Assert.Contains("MX4001", screen);
        // The store must record the added booking's id in the account's Added list, not just show
        // it on screen.
        Assert.Contains(7004001L, app.Store.AccountByUsername("chris.lee@example.com").Added);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void NoBookingsPage_Settings_OpensSettingsPage()
    {
        using var app = Start();
        LogIn(app, "alex.morgan@example.com", "Sunshine2027");

        Assert.Contains("== SettingsPage", app.Do("tap Settings"));
        // Going back from settings must return to the same bookings page.
        Assert.Contains("== NoBookingsPage", app.Do("back"));
    }
}
