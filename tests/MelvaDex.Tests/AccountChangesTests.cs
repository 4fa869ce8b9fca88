/*
 * Drives the logged-in Settings screens through AppSession's console commands, then checks both
 * what the phone shows and what the server's Store holds. Each test builds its own AppSession, so
 * it gets a server with a fresh copy of the seed and an empty app-data folder, and nothing carries
 * over between tests. LogInToSettings and LogOutAndLogIn wrap the command sequences the tests
 * share. The asserts pair alert text on screen with the Store's accounts and links, so a change
 * that reaches only one side fails.
 */
using System.Text.Json.Nodes;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.Server;
using Xunit;

namespace MelvaDex.Tests;

/// <summary>From Settings, logged in: change username, change password, linked accounts.</summary>
public class AccountChangesTests
{
    /// <summary>
    /// Usernames of the two seeded accounts the tests log in as, with passwords Sunshine2027 and
    /// Bonjour2027. The asserts treat Alex as Store account 1001 and Chris as account 1002.
    /// </summary>
    private const string Alex = "alex.morgan@example.com";
    private const string Chris = "chris.lee@example.com";

    /// <summary>Logs in through LaunchPage's login link and opens Settings.</summary>
    private static string LogInToSettings(AppSession app, string username, string password)
    {
        // The first "tap Log in" follows the launch page's link to the login form, and the second
        // submits the typed username and password. The screen after login is dropped; only the
        // Settings screen is returned.
        app.Do("tap Log in", $"type xUsernameEntry {username}", $"type xPasswordEntry {password}", "tap Log in");
        return app.Do("tap Settings");
    }

    private static string LogOutAndLogIn(AppSession app, string username, string password)
    {
        // Log out asks for confirmation, so "answer Yes" must come before the login link is
        // tapped. The caller gets the screen after submitting: the home page on success, or an
        // alert on failure.
        app.Do("tap Log out", "answer Yes", "tap Log in");
        return app.Do($"type xUsernameEntry {username}", $"type xPasswordEntry {password}", "tap Log in");
    }

    [Fact]
    public void ChangeUsername_TakenNameGetsTheServersMessage_AFreeOneIsSavedAndLogsIn()
    {
        using var app = new AppSession();
        LogInToSettings(app, Alex, "Sunshine2027");
        // Both the current and the proposed username are typed. The proposed one belongs to the
        // other seeded account, so the availability check must be refused.
        app.Do("tap Change username", $"type xCurrentUsernameEntry {Alex}", $"type xProposedUsernameEntry {Chris}");

        Assert.Contains("That username is already taken.", app.Do("tap Check availability"));

        // After the refusal is dismissed, a free name is checked, and the current password goes
        // into the show-password entry before saving.
        app.Do("answer OK", "type xProposedUsernameEntry alex@example.com", "tap Check availability", "type xShowCurrentPasswordEntry Sunshine2027");
        Assert.Contains("!! alert: Change username | Your username has been changed.", app.Do("tap Save changes"));
        Assert.Contains("== SettingsPage", app.Do("answer OK"));
        // Both the server's account and the app's local Settings must hold the new name. The
        // relogin after this proves that the new name is accepted.
        Assert.Equal("alex@example.com", app.Store.Account(1001).Username);
        Assert.Equal("alex@example.com", Settings.Username);

        Assert.Contains("== MyBookingsHomePage", LogOutAndLogIn(app, "alex@example.com", "Sunshine2027"));
    }

    [Fact]
    public void ChangePassword_WrongCurrentIsRefused_SuccessLogsInWithTheNewPasswordOnly()
    {
        using var app = new AppSession();
        LogInToSettings(app, Alex, "Sunshine2027");
        app.Do("tap Change password", "type xShowCurrentPasswordEntry Wrong2027", "type xShowNewPasswordEntry Moonlight2028", "type xShowConfirmNewPasswordEntry Moonlight2028");

        // A wrong current password is refused with the server's reason. After OK, a second alert
        // says nothing changed, and the Store keeps the old password.
        Assert.Contains("The password is not correct.", app.Do("tap Save changes"));
        Assert.Contains("Your password could not be changed.", app.Do("answer OK"));
        Assert.Equal("Sunshine2027", app.Store.Account(1001).Password);

        // Only the current password is retyped. The new and confirm entries keep their values from
        // before the failed save.
        app.Do("answer OK", "type xShowCurrentPasswordEntry Sunshine2027");
        Assert.Contains("!! alert: Change password | Your password has been changed.", app.Do("tap Save changes"));
        app.Do("answer OK");
        Assert.Equal("Moonlight2028", app.Store.Account(1001).Password);

        // The old password must now fail. "Try again" returns to the login form, and the test
        // types only the password, relying on the username entry keeping its value.
        Assert.Contains("The username or password you entered is not correct.", LogOutAndLogIn(app, Alex, "Sunshine2027"));
        var home = app.Do("tap Try again", "type xPasswordEntry Moonlight2028", "tap Log in");
        Assert.Contains("== MyBookingsHomePage", home);
    }

    [Fact]
    public void ChangePassword_WeakOrMismatchedNewPassword_GetsTheViewModelsMessage_WithoutCallingTheServer()
    {
        using var app = new AppSession();
        LogInToSettings(app, Alex, "Sunshine2027");
        app.Do("tap Change password", "type xShowCurrentPasswordEntry Sunshine2027");

        // "moonlight" fails the requirements check. "Moonlight2028" against the confirm entry's
        // "moonlight" fails the match check. "moonlight2028" still fails requirements, so digits
        // alone are not enough; the Moonlight2028 accepted in the other test also has a capital.
        Assert.Contains("!! alert: Password requirements", app.Do("type xShowNewPasswordEntry moonlight", "type xShowConfirmNewPasswordEntry moonlight", "tap Save changes"));
        Assert.Contains("!! alert: Passwords do not match", app.Do("answer OK", "type xShowNewPasswordEntry Moonlight2028", "tap Save changes"));
        Assert.Contains("!! alert: Password requirements", app.Do("answer OK", "type xShowNewPasswordEntry moonlight2028", "type xShowConfirmNewPasswordEntry moonlight2028", "tap Save changes"));
        // The unchanged Store password shows that the three refusals came from the app before any
        // server call.
        Assert.Equal("Sunshine2027", app.Store.Account(1001).Password);
    }

    [Fact]
    public void LinkAccount_AppearsUnderMyLinks_ItsBookingsReachHomeAsLinkee_AndUnlinkRemovesIt()
    {
        using var app = new AppSession();
        LogInToSettings(app, Alex, "Sunshine2027");
        // The booking reference with first and last name identifies the account to link. The Store
        // must then hold a link with Alex's account as linker and Chris's as linkee.
        app.Do("tap Linked accounts", "type xRefEntry MX3001", "type xFirstNameEntry Chris", "type xLastNameEntry Lee");

        Assert.Contains("The account has been linked.", app.Do("tap Link account"));
        var linked = app.Do("answer OK");
        Assert.Matches(@"Accounts I have linked\s+Mr Chris Lee\s+Linked on .*\s+Verified\s+#\d+ \(Unlink\)\s+Accounts linked to me", linked);
        Assert.Contains(app.Store.Links, l => l.Linker == 1001 && l.Linkee == 1002);

        // Going back twice reaches the home page through an alert answered OK, and the linkee's
        // booking MX3001 must appear there.
        Assert.Contains("MX3001", app.Do("back", "back", "answer OK"));
        // The app caches the bookings list as JSON under XDG_DATA_HOME, which AppSession points at
        // its temporary folder. The MX3001 entry must be flagged as a linkee booking.
        var cached = JsonNode.Parse(File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "MelvaDex.VelvaRex", "userblobs", "bookings.json")));
        Assert.True((bool)cached.AsArray().Single(b => (string)b["shortRef"] == "MX3001")["isLinkeeBooking"]);

        app.Do("tap Settings", "tap Linked accounts", "tap Unlink");
        Assert.Contains("The account has been unlinked.", app.Do("answer Yes"));
        Assert.Matches(@"Accounts I have linked\s+Accounts linked to me", app.Do("answer OK"));
        Assert.Empty(app.Store.Links);
        // After unlinking, home keeps Alex's own MX1001 but no longer shows the linkee's MX3001.
        var home = app.Do("back", "back", "answer OK");
        Assert.Contains("MX1001", home);
        Assert.DoesNotContain("MX3001", home);
    }

    [Fact]
    public void AccountsLinkedToMe_TheLinkedAccountSeesTheLinkAndRemovesIt()
    {
        using var app = new AppSession();
        // The link is put straight into the Store, Alex's account linking to Chris's. Chris
        // therefore sees it under "Accounts linked to me" without any linking done through the
        // app.
        app.Store.Links.Add(new Link(1001, 1002, DateTimeOffset.UtcNow));
        LogInToSettings(app, Chris, "Bonjour2027");

        var page = app.Do("tap Linked accounts");
        Assert.Matches(@"Accounts linked to me\s+Mr Alex Morgan\s+Linked on", page);

        // The confirmation names the linker by first name. Once the link is removed, the section
        // shows only a numbered Refresh button.
        Assert.Contains("Do you want to remove your link to Alex's account?", app.Do("tap Unlink"));
        Assert.Contains("You have been unlinked from the account.", app.Do("answer Yes"));
        Assert.Matches(@"Accounts linked to me\s+#\d+ \(Refresh\)", app.Do("answer OK"));
        Assert.Empty(app.Store.Links);
    }

    [Fact]
    public void LinkLimit_ZeroForbidsLinking_AndAReachedLimitStopsBeforeTheServer()
    {
        using var app = new AppSession();
        LogInToSettings(app, Chris, "Bonjour2027");
        app.Do("tap Linked accounts", "type xRefEntry MX1001", "type xFirstNameEntry Alex", "type xLastNameEntry Morgan");
        // With Chris's seeded account, the app refuses to link at all, and no link reaches the
        // Store.
        Assert.Contains("Your account is not allowed to link to other accounts.", app.Do("tap Link account"));
        Assert.Empty(app.Store.Links);

        // Alex's limit is set to 1 and one link is seeded, so the limit is already reached. The
        // Store still holding just that link shows that the refused attempt added nothing.
        app.Store.Account(1001).MaxLinkedAccounts = 1;
        app.Store.Links.Add(new Link(1001, 1002, DateTimeOffset.UtcNow));
        // Closing the alert, going back to Settings and logging out with confirmation leaves the
        // launch page, from which the helper logs in again.
        app.Do("answer OK", "back", "tap Log out", "answer Yes");
        LogInToSettings(app, Alex, "Sunshine2027");
        app.Do("tap Linked accounts", "type xRefEntry MX3001", "type xFirstNameEntry Chris", "type xLastNameEntry Lee");
        Assert.Contains("You have linked the most accounts allowed.", app.Do("tap Link account"));
        Assert.Single(app.Store.Links);
    }
}
