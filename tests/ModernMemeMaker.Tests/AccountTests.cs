/*
 * Runs the app's log-in dialog on a new test phone and checks its input rules and messages, a
 * wrong and a right password, the account kept across a restart, and its removal on log-out. Each
 * test reaches the dialog through the app's own screens, types into its two fields and taps its
 * button. It then reads the error label, the log, the top activity or GlobalValues.loggedInUser. A
 * restart is AppPhone.On on the same data folder, which clears the app's static log-in state
 * first, so only what the app stored there can log the user back in.
 */
using Android.Widget;
using ModernMemeMaker.Activities;
using ModernMemeMaker.Classes;
using StandIn;
using Xunit;

namespace ModernMemeMaker.Tests
{
    /// <summary>Job 14: the log-in dialog, its rules and messages, the stored account, and each
    /// caller going on after the log-in. Runs with the services up (stubs/with-services).</summary>
    public class AccountTests
    {
        /// <summary>
        /// Gives 9 characters, "u" and 8 hex digits, inside the 4 to 10 characters the first test
        /// shows the dialog enforcing. A name the service has not seen makes it create the account
        /// on its first log-in, so tests never meet each other's users.
        /// </summary>
        internal static string NewName() => "u" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>Opens the version 1 profile, whose log-in button calls the dialog.</summary>
        static Phone OpenLogIn(Phone phone = null)
        {
            // Without a phone given, uses a new one on its own empty data folder, with
            // GlobalValues' log-in state cleared by AppPhone.On.
            phone ??= AppPhone.New();
            phone.Launch("ImageMemeActivity");
            phone.Tap("topMenuButton");
            phone.Menu("nav_account");
            phone.Tap("loginButton");
            return phone;
        }

        static void LogIn(Phone phone, string name, string password)
        {
            phone.Type("edit_username", name);
            phone.Type("edit_password", password);
            phone.Tap("bt_login");
        }

        /// <summary>
        /// Null when the error label is not on screen.
        /// </summary>
        static string Error(Phone phone) => phone.Find<TextView>("text_error")?.Text;

        [Fact]
        public void TheDialogRefusesBadInputWithItsMessages()
        {
            var phone = OpenLogIn();

            // Both fields are still empty here.
            phone.Tap("bt_login");
            Assert.Equal("Fields can't be empty", Error(phone));
            // The 3-letter name is too short even though the 4-letter password is not.
            LogIn(phone, "abc", "abcd");
            Assert.Equal("Fields need at least 4 characters", Error(phone));
            // The field keeps only "pass", yet the dialog still shows the no-spaces message.
            phone.Type("edit_password", "pass ");
            Assert.Equal("pass", phone.Find<TextView>("edit_password").Text);
            Assert.Equal("No spaces allowed", Error(phone));
            // Worked example: _, - and ! are dropped, leaving 14 letters, and the name is cut to
            // its first 10, abcdefghij.
            phone.Type("edit_username", "ab_c-d!efghijklmn");
            Assert.Equal("abcdefghij", phone.Find<TextView>("edit_username").Text);
            // None of these attempts logged anyone in.
            Assert.Null(GlobalValues.loggedInUser);
        }

        [Fact]
        public void AWrongPasswordDoesNotMatchAndTheRightOneLogsInAndGoesOn()
        {
            var name = NewName();
            var first = OpenLogIn();
            // The first log-in with the new name creates the account on the service.
            LogIn(first, name, "secret");
            Assert.Contains("toast: Logged in", first.Log);

            // A second phone on another data folder, so nothing the first phone stored can log it
            // in.
            var phone = OpenLogIn();
            // The service answers a known name with another password as not found; the dialog
            // shows that as a mismatch.
            LogIn(phone, name, "wrong");
            Assert.Equal("Password doesn't match", Error(phone));
            Assert.Null(GlobalValues.loggedInUser);

            // The dialog stays open after the failure, so the same fields take the right password.
            LogIn(phone, name, "secret");

            Assert.Contains("toast: Logged in", phone.Log);
            // On success the dialog is gone and the version 1 profile of that user is on top, its
            // ranking text starting with #.
            Assert.Null(phone.Find("bt_login"));
            Assert.IsType<UserProfileActivity>(phone.Top);
            Assert.Equal(name, phone.Find<TextView>("profile_username").Text);
            Assert.Equal("#", phone.Find<TextView>("user_ranking").Text.Substring(0, 1));
        }

        [Fact]
        public void TheStoredAccountLogsInByItselfOnTheNextStart()
        {
            var name = NewName();
            var phone = OpenLogIn();
            LogIn(phone, name, "secret");

            // Restarts the app on the first phone's data folder; AppPhone.On has cleared
            // loggedInUser, so the checks below can only pass through the account the app stored
            // there.
            phone = AppPhone.On(phone.Root);
            phone.Launch("NewSelectImageActivity");
            phone.Tap("userProfileButton");

            Assert.Equal(name, GlobalValues.loggedInUser?.Username);
            Assert.Equal(name, phone.Find<TextView>("UserProfile_UserNameTextView").Text);
        }

        [Fact]
        public void LogOutForgetsTheStoredAccount()
        {
            // Goes through the version 2 start screen and profile instead of the version 1
            // profile.
            var phone = AppPhone.New();
            phone.Launch("NewSelectImageActivity");
            phone.Tap("userProfileButton");
            phone.Tap("UserProfile_LogInButton");
            LogIn(phone, NewName(), "secret");
            Assert.IsType<NewUserProfileActivity>(phone.Top);

            phone.Tap("UserProfile_MenuButton");
            phone.Menu("Menu_LogoutButton");

            Assert.Null(GlobalValues.loggedInUser);
            Assert.NotNull(phone.Find("UserProfile_LogInButton"));
            // A restart on the same folder still finds no user, so the log-out also removed the
            // stored account.
            phone = AppPhone.On(phone.Root);
            phone.Launch("NewSelectImageActivity");
            phone.Tap("userProfileButton");
            Assert.Null(GlobalValues.loggedInUser);
        }
    }
}
