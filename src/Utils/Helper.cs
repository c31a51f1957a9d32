/*
 * Static helpers used by the app's activities: turning content URIs into file paths, loading
 * scaled bitmaps and gallery images, managing the keyboard and progress dialogs, and running the
 * login and upload flow. Login state lives in GlobalValues.loggedInUser. LogInAsync reads that
 * field after RestService.LogIn to decide whether the login worked, and on success saves the
 * credentials in the Xamarin.Auth account store. CheckStoredLogInInfoAsync later replays those
 * saved credentials, and LogOut clears them. The CallLoginDialog overloads build the same dialog
 * and differ only in what runs after a successful login. CallUploadDialog tries a direct upload
 * first, then stored credentials, and only then the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dmax.Dialog;
using ModernMemeMaker.Classes;
using Xamarin.Auth;
using IO = System.IO;
using Net = System.Net;
using Provider = Android.Provider;
using Uri = Android.Net.Uri;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Widget;
using Android.Net;
using Android.Views;
using Newtonsoft.Json.Linq;
using ModernMemeMaker.Activities;
using Android.Text;
using Android.Views.InputMethods;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Square.Picasso;

namespace ModernMemeMaker.Utils
{
    /// <summary>
    /// Holds no fields of its own; every piece of state it reads or changes lives in GlobalValues
    /// or the account store.
    /// </summary>
    static class Helper
    {
        /// <summary>
        /// Compares the URI authority exactly and case-sensitively, so a null authority gives false
        /// rather than an exception.
        /// </summary>
        public static bool IsExternalStorageDocument(Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        public static bool IsDownloadsDocument(Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        public static bool IsMediaDocument(Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        /// <summary>
        /// Decodes the image twice: first only its bounds, to pick a power-of-two sample size, then
        /// the pixels at that reduced size. Any exception along the way, including a URI that
        /// cannot be opened, makes it return null.
        /// </summary>
        public static Bitmap GetSmallBitmapFromUri(Activity ctx, Uri uri)
        {
            try
            {
                // Despite the name, the limit is applied to whichever side is longer, height or
                // width.
                var REQUIRED_WIDTH = 680;
                // BitmapFactory.Options To Compress Size Of Image.
                IO.Stream imgStream = ctx.ContentResolver.OpenInputStream(uri);
                var options = new BitmapFactory.Options();
                // With InJustDecodeBounds set, DecodeStream allocates no pixels and only fills
                // OutWidth and OutHeight. The stream has been read, so it is closed and a fresh
                // one is opened for the real decode.
                options.InJustDecodeBounds = true;
                BitmapFactory.DecodeStream(imgStream, null, options);
                imgStream.Close();

                // Images with both sides at most 680 pixels keep scale 1 and are decoded at full
                // size.
                var scale = 1;
                if (options.OutHeight > REQUIRED_WIDTH || options.OutWidth > REQUIRED_WIDTH)
                {
                    // Computes the power of two nearest to longest/680 on a log scale. A
                    // 2720-pixel side gives 680/2720 = 0.25, log(0.25)/log(0.5) = 2, so scale 4
                    // and a 680-pixel result. A 1000-pixel side gives ratio 0.68, exponent about
                    // 0.56, rounded to 1, so scale 2 and a 500-pixel result.
                    scale = (int)Math.Pow(2, (int)Math.Round(Math.Log(REQUIRED_WIDTH /
                       (double)Math.Max(options.OutHeight, options.OutWidth)) / Math.Log(0.5)));
                }

                //This block of code is used for compress the image.You can skip it if you don't want to compress image. 
                BitmapFactory.Options sampleOptions = new BitmapFactory.Options();
                // InSampleSize keeps one pixel in every scale pixels along each side, so memory
                // drops by about scale squared.
                sampleOptions.InSampleSize = scale;
                var stream = ctx.ContentResolver.OpenInputStream(uri);
                Bitmap bitmap = BitmapFactory.DecodeStream(stream, null, sampleOptions);
                stream.Close();
                return bitmap;
            }
            catch (Exception e)
            {
            }
            // Reached only after an exception, so callers must handle a null bitmap.
            return null;
        }

        /// <summary>
        /// Tries to find a filesystem path for a URI picked by the user. It handles the three known
        /// document providers on KitKat and later, and plain content and file URIs otherwise. Every
        /// case it cannot resolve returns null.
        /// </summary>
        public static string GetPathToMedia(Context context, Android.Net.Uri uri)
        {
            // Both conditions must hold; a non-document content URI on a newer device goes to the
            // else branch below and is queried directly.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat && Provider.DocumentsContract.IsDocumentUri(context, uri))
            {
                if (IsExternalStorageDocument(uri))
                {
                    var docId = Provider.DocumentsContract.GetDocumentId(uri);
                    // Document ids here have the form "type:rest", for example
                    // "primary:DCIM/a.jpg", which splits into "primary" and "DCIM/a.jpg".
                    var split = docId.Split(':');
                    var type = split[0];

                    // Only the primary volume is mapped, giving the external storage root plus
                    // "/DCIM/a.jpg"; any other volume falls through to the final return null.
                    if ("primary".Equals(type, StringComparison.OrdinalIgnoreCase))
                    {
                        return Android.OS.Environment.ExternalStorageDirectory + "/" + split[1];
                    }
                }
                else if (IsDownloadsDocument(uri))
                {
                    var id = Provider.DocumentsContract.GetDocumentId(uri);
                    // Newer downloads providers give ids such as "msf:24" that name no row here.
                    if (!long.TryParse(id, out var downloadId))
                        return null;
                    var contentUri = ContentUris.WithAppendedId(Uri.Parse("content://downloads/public_downloads"), downloadId);
                    return GetDataColumn(context, contentUri, null, null, "_data");
                }
                else if (IsMediaDocument(uri))
                {
                    var docId = Provider.DocumentsContract.GetDocumentId(uri);
                    // For media documents the id looks like "image:42": the first part picks the
                    // MediaStore table and the second part is the row id used in the query below.
                    var split = docId.Split(':');
                    var type = split[0];

                    Android.Net.Uri contentUri = null;
                    if ("image".Equals(type))
                    {
                        contentUri = Android.Provider.MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if ("video".Equals(type))
                    {
                        contentUri = Android.Provider.MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if ("audio".Equals(type))
                    {
                        contentUri = Android.Provider.MediaStore.Audio.Media.ExternalContentUri;
                    }

                    // Types other than image, video and audio have no table to query, so no path
                    // is returned.
                    if (contentUri == null)
                        return null;

                    // The id is passed as a bound argument rather than pasted into the selection
                    // string, so the query is "_id=?" with the argument "42".
                    var selection = "_id=?";
                    var selectionArgs = new string[] { split[1] };

                    return GetDataColumn(context, contentUri, selection, selectionArgs, "_data");
                }
            }
            else
            {
                // The scheme comparison ignores case; any scheme other than content or file falls
                // through and returns null.
                if ("content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
                {
                    return GetDataColumn(context, uri, null, null, "_data");
                }
                else if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
                {
                    // A file URI already carries the path, so no query is needed.
                    return uri.Path;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads one string column from the first row of a content query and returns null when the
        /// query gives no cursor or no rows. The finally block closes the cursor on every path,
        /// including the early return inside the try.
        /// </summary>
        public static string GetDataColumn(Context context, Android.Net.Uri uri, String selection, String[] selectionArgs, string column)
        {
            Android.Database.ICursor cursor = null;
            string[] projection = { column };
            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                // MoveToFirst returns false for an empty result, which skips the read and leads to
                // the null return.
                if (cursor != null && cursor.MoveToFirst())
                {
                    // GetColumnIndexOrThrow throws when the provider lacks the column; that
                    // exception is not caught here and reaches the caller after the cursor is
                    // closed.
                    var index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                if (cursor != null)
                    cursor.Close();
            }
            return null;
        }

        /// <summary>
        /// Opens the app's store page, first through the market: scheme handled by the store app.
        /// </summary>
        public static void OpenRateApp(Context ctx)
        {
            try
            {
                ctx.StartActivity(new Intent(Intent.ActionView, Uri.Parse("market://details?id=" + ctx.PackageName)));
            }
            catch (ActivityNotFoundException err)
            {
                // Falls back to the web page when no installed app handles market: links; this
                // second StartActivity call is not guarded.
                ctx.StartActivity(new Intent(Intent.ActionView, Uri.Parse("http://play.google.com/store/apps/details?id=" + ctx.PackageName)));
            }
        }


        /// <summary>
        /// Copies the bundled font from the assets into the app's private files folder so it can be
        /// opened by path. The copy runs only when the target file does not exist yet, so later
        /// calls cost just one existence check.
        /// </summary>
        public static void CopyFontToAppFiles()
        {
            string path = Application.Context.FilesDir + "/Helvetica.otf";

            if (!new Java.IO.File(path).Exists())
            {
                string assetName = "Helvetica.otf";
                using (IO.BinaryReader br = new IO.BinaryReader(Application.Context.Assets.Open(assetName)))
                {
                    using (IO.BinaryWriter bw = new IO.BinaryWriter(new IO.FileStream(path, IO.FileMode.Create)))
                    {
                        byte[] buffer = new byte[2048];
                        int length = 0;
                        // Read returns 0 at the end of the asset, which ends the loop; each pass
                        // writes only the bytes actually read, so the last partial chunk is not
                        // padded.
                        while ((length = br.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            bw.Write(buffer, 0, length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the MD5 of the string as 32 uppercase hex characters, two per hash byte. The
        /// login dialogs pass the typed password through it, so that hex string is what gets sent
        /// and stored.
        /// </summary>
        private static string ToMd5(string str)
        {
            MD5 md5 = MD5.Create();

            // Encoding.ASCII turns each non-ASCII character into '?' before hashing, so such
            // passwords hash the substituted text.
            byte[] inputBytes = Encoding.ASCII.GetBytes(str);
            byte[] hash = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "X2" pads each byte to two uppercase digits, so 0x0A becomes "0A" and the result
                // length is always 32.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Resolves this device's host name and returns the string form of the first address found,
        /// which may be IPv4 or IPv6 depending on the order DNS returns.
        /// </summary>
        public static string GetIpAddress()
        {
            string IP4Address = string.Empty;

            Net.IPAddress[] addressList = Net.Dns.GetHostAddresses(Net.Dns.GetHostName());

            // A null first entry makes the result null rather than the empty string it started as.
            if (addressList != null && addressList[0] != null)
            {
                IP4Address = addressList[0].ToString();
            }
            else
                IP4Address = null;

            return IP4Address;
        }

        /// <summary>
        /// Checks only whether an active network reports itself as connected, not whether the
        /// internet can actually be reached.
        /// </summary>
        public static bool IsConnected()
        {
            var cm = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            var netInfo = cm.ActiveNetworkInfo;
            // ActiveNetworkInfo is null when no network is active, which counts as not connected.
            return netInfo != null && netInfo.IsConnected;
        }

        public static bool IsLoggedIn()
        {
            return GlobalValues.loggedInUser != null;
        }

        /// <summary>
        /// Silently logs in with saved credentials when online and not yet logged in. Only the
        /// first stored account is ever tried: both branches below leave the loop after one
        /// attempt.
        /// </summary>
        public async static Task CheckStoredLogInInfoAsync(Activity ctx)
        {
            if (IsConnected() && !IsLoggedIn())
            {
                // Every account store access in this class uses the same store argument and
                // service id, so this finds the accounts that LogInAsync saved.
                var accounts = AccountStore.Create("ACCOUNT_STORE_PASSWORD").FindAccountsForService("ModernMemeMaker");
                foreach (var account in accounts)
                {
                    // A null entry ends the search without any login attempt.
                    if (account == null)
                        break;
                    await Helper.LogInAsync(ctx, account.Username, account.Properties.GetValueOrDefault("password"));
                    // Success is read from GlobalValues.loggedInUser, not from the returned
                    // message. A failed replay deletes the stored account so it is not tried again
                    // next time.
                    if (GlobalValues.loggedInUser == null)
                    {
                        AccountStore.Create("ACCOUNT_STORE_PASSWORD").Delete(account, "ModernMemeMaker");
                        return;
                    }
                    else
                        break;
                }
            }

        }

        /// <summary>
        /// Returns "No Internet connection" when offline, otherwise the message from
        /// RestService.LogIn, which the dialogs show as their error text. Callers decide success by
        /// checking GlobalValues.loggedInUser afterwards.
        /// </summary>
        public async static Task<string> LogInAsync(Activity ctx, string username, string password)
        {
            if (!IsConnected())
                return "No Internet connection";
            var answer = await RestService.LogIn(username, password);
            // On success, any earlier accounts are removed first, so the store ends up holding
            // just this one username and password.
            if (GlobalValues.loggedInUser != null)
            {
                DeleteAllStoredAcounts();
                var account = new Account { Username = username };
                account.Properties.Add("password", password);
                // The password saved here is whatever the caller passed; the dialogs pass the MD5
                // hex, so CheckStoredLogInInfoAsync later replays that same hex string.
                AccountStore.Create("ACCOUNT_STORE_PASSWORD").Save(account, "ModernMemeMaker");
                Toast.MakeText(ctx, "Logged in", ToastLength.Short).Show();
            }
            return answer;
        }

        /// <summary>
        /// Removes every account saved under the app's service id, skipping null entries.
        /// </summary>
        private static void DeleteAllStoredAcounts()
        {
            var accounts = AccountStore.Create("ACCOUNT_STORE_PASSWORD").FindAccountsForService("ModernMemeMaker");
            foreach (var account in accounts)
            {
                if (account != null)
                    AccountStore.Create("ACCOUNT_STORE_PASSWORD").Delete(account, "ModernMemeMaker");
            }
        }
        /// <summary>
        /// Clears saved credentials as well as the in-memory user, so CheckStoredLogInInfoAsync
        /// cannot log the user back in afterwards.
        /// </summary>
        public static void LogOut()
        {
            DeleteAllStoredAcounts();
            GlobalValues.logInProcessed = false;
            GlobalValues.loggedInUser = null;
        }

        /// <summary>
        /// Builds but does not show a spinner dialog; pair it with ShowProgressDialog and
        /// DismissProgressDialog.
        /// </summary>
        public static SpotsDialog CreateProgressDialog(Context ctx, string message)
        {
            var progressDialog = new SpotsDialog(ctx, message);
            // Neither back press nor outside touch closes it, so it stays up until code dismisses
            // it after the awaited work.
            progressDialog.SetCancelable(false);
            progressDialog.SetCanceledOnTouchOutside(false);
            return progressDialog;
        }

        /// <summary>
        /// Does nothing for null or for a dialog already showing, so repeated calls do not stack.
        /// </summary>
        public static void ShowProgressDialog(SpotsDialog d)
        {
            if (d != null)
            {
                if (!d.IsShowing)
                    d.Show();
            }
        }

        /// <summary>
        /// Does nothing for null or for a dialog already hidden.
        /// </summary>
        public static void DismissProgressDialog(SpotsDialog d)
        {
            if (d != null)
            {
                if (d.IsShowing)
                    d.Dismiss();
            }
        }
        /// <summary>
        /// Uses the given field's window token, so the field must be attached to a window for the
        /// keyboard to close.
        /// </summary>
        public static void HideSoftKeyboard(Activity ctx, EditText et)
        {
            InputMethodManager inputMethodManager = (InputMethodManager)ctx.GetSystemService(Activity.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(et.WindowToken, 0);
        }

        /// <summary>
        /// Shows the login dialog and, once the login succeeds, uploads the given meme from its
        /// last saved copy. The other overloads repeat this setup and input filtering and differ
        /// only in the success branch of the click handler.
        /// </summary>
        public static void CallLoginDialog(Activity ctx, ImageMeme memeToUpload)
        {
            Dialog logInDialog;

            logInDialog = new Dialog(ctx);
            logInDialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            logInDialog.SetContentView(Resource.Layout.layout_login_dialog);
            logInDialog.SetCancelable(true);
            // Back press can close it, but a touch outside cannot, so a stray tap does not lose
            // the typed text.
            logInDialog.SetCanceledOnTouchOutside(false);

            Button btn_login = logInDialog.FindViewById<Button>(Resource.Id.bt_login);
            var edit_username = logInDialog.FindViewById<EditText>(Resource.Id.edit_username);
            var edit_password = logInDialog.FindViewById<EditText>(Resource.Id.edit_password);
            var text_error = logInDialog.FindViewById<TextView>(Resource.Id.text_error);
            logInDialog.Show();

            // Keeps the username to at most 10 letters and digits. Each assignment to Text fires
            // this handler again, so trimming repeats until the text passes both checks; typing
            // "abc!" ends as "abc", and an 11th character is dropped.
            edit_username.AfterTextChanged += (s, e) =>
            {
                if (edit_username.Text.Length > 10)
                {
                    edit_username.Text = edit_username.Text.Remove(edit_username.Text.Length - 1);
                    edit_username.SetSelection(edit_username.Text.Length);
                }
                // Only the last character is removed on a mismatch, which fits characters typed
                // one at a time at the end.
                var r = new System.Text.RegularExpressions.Regex("^[a-zA-Z0-9]*$");
                if (!r.IsMatch(edit_username.Text))
                {
                    edit_username.Text = edit_username.Text.Remove(edit_username.Text.Length - 1);
                    edit_username.SetSelection(edit_username.Text.Length);
                }


                // Strips every space, moves the cursor to the end, and shows the shared error
                // label. Any edit without spaces hides that label, including an error left by a
                // failed login.
                string sWithoutSpaces = e.Editable.ToString().Replace(" ", "");
                if (!e.Editable.ToString().Equals(sWithoutSpaces))
                {
                    edit_username.Text = sWithoutSpaces;
                    edit_username.SetSelection(sWithoutSpaces.Length);
                    text_error.Text = "No spaces allowed";
                    text_error.Visibility = ViewStates.Visible;
                }
                else
                {
                    text_error.Visibility = ViewStates.Gone;
                }
            };

            // The password gets only the space rule, with no length or character limits while
            // typing.
            edit_password.AfterTextChanged += (s, e) =>
            {
                string sWithoutSpaces = e.Editable.ToString().Replace(" ", "");
                if (!e.Editable.ToString().Equals(sWithoutSpaces))
                {
                    edit_password.Text = sWithoutSpaces;
                    edit_password.SetSelection(sWithoutSpaces.Length);
                    text_error.Text = "No spaces allowed";
                    text_error.Visibility = ViewStates.Visible;
                }
                else
                {
                    text_error.Visibility = ViewStates.Gone;
                }
            };

            // Validates locally first, then logs in. Only the MD5 hex of the password is sent. The
            // error label shows either the validation message or the server's answer.
            btn_login.Click += async (c, d) =>
            {
                Helper.HideSoftKeyboard(ctx, edit_password);

                string errorMsg = "";

                // Empty fields are checked before length, so an empty field shows "Fields can't be
                // empty" rather than the length message; each field needs at least 4 characters,
                // for example "abc" fails.
                if (string.IsNullOrEmpty(edit_username.Text) || string.IsNullOrEmpty(edit_password.Text))
                {
                    errorMsg = "Fields can't be empty";
                }
                else if (edit_username.Text.Length < 4 || edit_password.Text.Length < 4)
                {
                    errorMsg = "Fields need at least 4 characters";
                }
                else
                {
                    var dialog = CreateProgressDialog(logInDialog.Context, "Logging in...");
                    ShowProgressDialog(dialog);
                    // The progress dialog is created on the login dialog's context so it appears
                    // above it while the request runs.
                    errorMsg = await LogInAsync(ctx, edit_username.Text, ToMd5(edit_password.Text));
                    DismissProgressDialog(dialog);
                }

                // This also runs after a failed validation, so if a user was already logged in,
                // the branch proceeds straight to the upload.
                if (GlobalValues.loggedInUser != null)
                {
                    if (logInDialog != null && logInDialog.IsShowing)
                    {
                        logInDialog.Dismiss();
                    }
                    // Resets logInProcessed to false, as LogOut does, before the upload starts.
                    GlobalValues.logInProcessed = false;
                    var dialog = CreateProgressDialog(ctx, "Uploading...");
                    ShowProgressDialog(dialog);
                    await memeToUpload.UploadAsyncFromLastSaved(ctx);
                    DismissProgressDialog(dialog);
                }
                else
                {
                    // Brings the dialog back if something hid it, then shows the reason the login
                    // did not happen.
                    if (logInDialog != null && !logInDialog.IsShowing)
                    {
                        logInDialog.Show();
                    }
                    text_error.Text = errorMsg;
                    text_error.Visibility = ViewStates.Visible;
                }
            };
        }

        /// <summary>
        /// Same login dialog, but on success it recreates the calling activity so it redraws for
        /// the logged-in user.
        /// </summary>
        public static void CallLoginDialog(Activity ctx)
        {
            Dialog logInDialog;

            logInDialog = new Dialog(ctx);
            logInDialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            logInDialog.SetContentView(Resource.Layout.layout_login_dialog);
            logInDialog.SetCancelable(true);
            logInDialog.SetCanceledOnTouchOutside(false);

            Button btn_login = logInDialog.FindViewById<Button>(Resource.Id.bt_login);
            var edit_username = logInDialog.FindViewById<EditText>(Resource.Id.edit_username);
            var edit_password = logInDialog.FindViewById<EditText>(Resource.Id.edit_password);
            var text_error = logInDialog.FindViewById<TextView>(Resource.Id.text_error);
            logInDialog.Show();

            edit_username.AfterTextChanged += (s, e) =>
            {
                if (edit_username.Text.Length > 10)
                {
                    edit_username.Text = edit_username.Text.Remove(edit_username.Text.Length - 1);
                    edit_username.SetSelection(edit_username.Text.Length);
                }
                var r = new System.Text.RegularExpressions.Regex("^[a-zA-Z0-9]*$");
                if (!r.IsMatch(edit_username.Text))
                {
                    edit_username.Text = edit_username.Text.Remove(edit_username.Text.Length - 1);
                    edit_username.SetSelection(edit_username.Text.Length);
                }


                string sWithoutSpaces = e.Editable.ToString().Replace(" ", "");
                if (!e.Editable.ToString().Equals(sWithoutSpaces))
                {
                    edit_username.Text = sWithoutSpaces;
                    edit_username.SetSelection(sWithoutSpaces.Length);
                    text_error.Text = "No spaces allowed";
                    text_error.Visibility = ViewStates.Visible;
                }
                else
                {
                    text_error.Visibility = ViewStates.Gone;
                }
            };

            edit_password.AfterTextChanged += (s, e) =>
            {
                string sWithoutSpaces = e.Editable.ToString().Replace(" ", "");
                if (!e.Editable.ToString().Equals(sWithoutSpaces))
                {
                    edit_password.Text = sWithoutSpaces;
                    edit_password.SetSelection(sWithoutSpaces.Length);
                    text_error.Text = "No spaces allowed";
                    text_error.Visibility = ViewStates.Visible;
                }
                else
                {
                    text_error.Visibility = ViewStates.Gone;
                }
            };

            btn_login.Click += async (c, d) =>
            {
                Helper.HideSoftKeyboard(ctx, edit_password);

                string errorMsg = "";

                if (string.IsNullOrEmpty(edit_username.Text) || string.IsNullOrEmpty(edit_password.Text))
                {
                    errorMsg = "Fields can't be empty";
                }
                else if (edit_username.Text.Length < 4 || edit_password.Text.Length < 4)
                {
                    errorMsg = "Fields need at least 4 characters";
                }
                else
                {
                    var dialog = CreateProgressDialog(logInDialog.Context, "Logging in...");
                    ShowProgressDialog(dialog);
                    errorMsg = await LogInAsync(ctx, edit_username.Text, ToMd5(edit_password.Text));
                    DismissProgressDialog(dialog);
                }

                if (GlobalValues.loggedInUser != null)
                {
                    if (logInDialog != null && logInDialog.IsShowing)
                    {
                        logInDialog.Dismiss();
                    }
                    // ctx must be a CommunityMemesActivity or a NewCommunityMemesActivity; any
                    // other activity makes this cast throw.
                    if (ctx is CommunityMemesActivity communityMemesActivity) communityMemesActivity.RecreateActivity();
                    else ((NewCommunityMemesActivity)ctx).RecreateActivity();
                }
                else
                {
                    if (logInDialog != null && !logInDialog.IsShowing)
                    {
                        logInDialog.Show();
                    }
                    text_error.Text = errorMsg;
                    text_error.Visibility = ViewStates.Visible;
                }
            };
        }

        /// <summary>
        /// Same login dialog; on success it resets logInProcessed and recreates the user profile
        /// screen.
        /// </summary>
        public static void CallLoginDialog(Activity ctx, int op)
        {
            Dialog logInDialog;

            logInDialog = new Dialog(ctx);
            logInDialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            logInDialog.SetContentView(Resource.Layout.layout_login_dialog);
            logInDialog.SetCancelable(true);
            logInDialog.SetCanceledOnTouchOutside(false);

            Button btn_login = logInDialog.FindViewById<Button>(Resource.Id.bt_login);
            var edit_username = logInDialog.FindViewById<EditText>(Resource.Id.edit_username);
            var edit_password = logInDialog.FindViewById<EditText>(Resource.Id.edit_password);
            var text_error = logInDialog.FindViewById<TextView>(Resource.Id.text_error);
            logInDialog.Show();

            edit_username.AfterTextChanged += (s, e) =>
            {
                if (edit_username.Text.Length > 10)
                {
                    edit_username.Text = edit_username.Text.Remove(edit_username.Text.Length - 1);
                    edit_username.SetSelection(edit_username.Text.Length);
                }
                var r = new System.Text.RegularExpressions.Regex("^[a-zA-Z0-9]*$");
                if (!r.IsMatch(edit_username.Text))
                {
                    edit_username.Text = edit_username.Text.Remove(edit_username.Text.Length - 1);
                    edit_username.SetSelection(edit_username.Text.Length);
                }


                string sWithoutSpaces = e.Editable.ToString().Replace(" ", "");
                if (!e.Editable.ToString().Equals(sWithoutSpaces))
                {
                    edit_username.Text = sWithoutSpaces;
                    edit_username.SetSelection(sWithoutSpaces.Length);
                    text_error.Text = "No spaces allowed";
                    text_error.Visibility = ViewStates.Visible;
                }
                else
                {
                    text_error.Visibility = ViewStates.Gone;
                }
            };

            edit_password.AfterTextChanged += (s, e) =>
            {
                string sWithoutSpaces = e.Editable.ToString().Replace(" ", "");
                if (!e.Editable.ToString().Equals(sWithoutSpaces))
                {
                    edit_password.Text = sWithoutSpaces;
                    edit_password.SetSelection(sWithoutSpaces.Length);
                    text_error.Text = "No spaces allowed";
                    text_error.Visibility = ViewStates.Visible;
                }
                else
                {
                    text_error.Visibility = ViewStates.Gone;
                }
            };

            btn_login.Click += async (c, d) =>
            {
                Helper.HideSoftKeyboard(ctx, edit_password);

                string errorMsg = "";

                if (string.IsNullOrEmpty(edit_username.Text) || string.IsNullOrEmpty(edit_password.Text))
                {
                    errorMsg = "Fields can't be empty";
                }
                else if (edit_username.Text.Length < 4 || edit_password.Text.Length < 4)
                {
                    errorMsg = "Fields need at least 4 characters";
                }
                else
                {
                    var dialog = CreateProgressDialog(logInDialog.Context, "Logging in...");
                    ShowProgressDialog(dialog);
                    errorMsg = await LogInAsync(ctx, edit_username.Text, ToMd5(edit_password.Text));
                    DismissProgressDialog(dialog);
                }

                if (GlobalValues.loggedInUser != null)
                {
                    if (logInDialog != null && logInDialog.IsShowing)
                    {
                        logInDialog.Dismiss();
                    }
                    GlobalValues.logInProcessed = false;
                    // ctx must be a UserProfileActivity or a NewUserProfileActivity; any other
                    // activity makes this cast throw.
                    if (ctx is UserProfileActivity userProfileActivity) userProfileActivity.RecreateActivity();
                    else ((NewUserProfileActivity)ctx).RecreateActivity();
                }
                else
                {
                    if (logInDialog != null && !logInDialog.IsShowing)
                    {
                        logInDialog.Show();
                    }
                    text_error.Text = errorMsg;
                    text_error.Visibility = ViewStates.Visible;
                }
            };
        }

        /// <summary>
        /// Same login dialog; on success it carries out the reaction the user tried before logging
        /// in, described by meme and userAction, on the calling community screen.
        /// </summary>
        public static void CallLoginDialog(Activity ctx, CommunityMeme meme, string userAction)
        {
            Dialog logInDialog;

            logInDialog = new Dialog(ctx);
            logInDialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            logInDialog.SetContentView(Resource.Layout.layout_login_dialog);
            logInDialog.SetCancelable(true);
            logInDialog.SetCanceledOnTouchOutside(false);

            Button btn_login = logInDialog.FindViewById<Button>(Resource.Id.bt_login);
            var edit_username = logInDialog.FindViewById<EditText>(Resource.Id.edit_username);
            var edit_password = logInDialog.FindViewById<EditText>(Resource.Id.edit_password);
            var text_error = logInDialog.FindViewById<TextView>(Resource.Id.text_error);
            logInDialog.Show();

            edit_username.AfterTextChanged += (s, e) =>
            {
                if (edit_username.Text.Length > 10)
                {
                    edit_username.Text = edit_username.Text.Remove(edit_username.Text.Length - 1);
                    edit_username.SetSelection(edit_username.Text.Length);
                }
                var r = new System.Text.RegularExpressions.Regex("^[a-zA-Z0-9]*$");
                if (!r.IsMatch(edit_username.Text))
                {
                    edit_username.Text = edit_username.Text.Remove(edit_username.Text.Length - 1);
                    edit_username.SetSelection(edit_username.Text.Length);
                }


                string sWithoutSpaces = e.Editable.ToString().Replace(" ", "");
                if (!e.Editable.ToString().Equals(sWithoutSpaces))
                {
                    edit_username.Text = sWithoutSpaces;
                    edit_username.SetSelection(sWithoutSpaces.Length);
                    text_error.Text = "No spaces allowed";
                    text_error.Visibility = ViewStates.Visible;
                }
                else
                {
                    text_error.Visibility = ViewStates.Gone;
                }
            };

            edit_password.AfterTextChanged += (s, e) =>
            {
                string sWithoutSpaces = e.Editable.ToString().Replace(" ", "");
                if (!e.Editable.ToString().Equals(sWithoutSpaces))
                {
                    edit_password.Text = sWithoutSpaces;
                    edit_password.SetSelection(sWithoutSpaces.Length);
                    text_error.Text = "No spaces allowed";
                    text_error.Visibility = ViewStates.Visible;
                }
                else
                {
                    text_error.Visibility = ViewStates.Gone;
                }
            };

            btn_login.Click += async (c, d) =>
            {
                Helper.HideSoftKeyboard(ctx, edit_password);

                string errorMsg = "";

                if (string.IsNullOrEmpty(edit_username.Text) || string.IsNullOrEmpty(edit_password.Text))
                {
                    errorMsg = "Fields can't be empty";
                }
                else if (edit_username.Text.Length < 4 || edit_password.Text.Length < 4)
                {
                    errorMsg = "Fields need at least 4 characters";
                }
                else
                {
                    var dialog = CreateProgressDialog(logInDialog.Context, "Logging in...");
                    ShowProgressDialog(dialog);
                    errorMsg = await LogInAsync(ctx, edit_username.Text, ToMd5(edit_password.Text));
                    DismissProgressDialog(dialog);
                }

                if (GlobalValues.loggedInUser != null)
                {
                    if (logInDialog != null && logInDialog.IsShowing)
                    {
                        logInDialog.Dismiss();
                    }
                    // The user's own votes are loaded first, then the vote asked for is made.
                    if (ctx is CommunityMemesActivity communityMemesActivity)
                    {
                        // ctx must be a CommunityMemesActivity or a NewCommunityMemesActivity, or
                        // the cast in the else branch throws.
                        await communityMemesActivity.GetUserReactionsAsync();
                        await communityMemesActivity.HandleUserActionUI(meme, userAction);
                    }
                    else
                    {
                        await ((NewCommunityMemesActivity)ctx).GetUserReactionsAsync();
                        await ((NewCommunityMemesActivity)ctx).HandleUserActionUI(meme, userAction);
                    }
                }
                else
                {
                    if (logInDialog != null && !logInDialog.IsShowing)
                    {
                        logInDialog.Show();
                    }
                    text_error.Text = errorMsg;
                    text_error.Visibility = ViewStates.Visible;
                }
            };
        }

        /// <summary>
        /// Asks whether to upload the meme to the community. On Yes it checks the connection first,
        /// then uploads directly if logged in, tries the stored credentials next, and opens the
        /// login dialog only as a last resort.
        /// </summary>
        public static void CallUploadDialog(Activity ctx, ImageMeme memeToUpload)
        {

            var alertBuilder = new AlertDialog.Builder(ctx);
            AlertDialog alert = alertBuilder.Create();
            alert.SetTitle("Upload to Community Memes?");
            alert.SetButton("Yes", async (c, ev) =>
            {
                // Offline, it shows a toast and stops before touching the login state.
                if (!Helper.IsConnected())
                {
                    Toast.MakeText(ctx, "No internet connection! ", ToastLength.Short).Show();
                    return;
                }
                if (Helper.IsLoggedIn())
                {
                    var progressDialog = CreateProgressDialog(ctx, "Uploading...");
                    ShowProgressDialog(progressDialog);
                    await memeToUpload.UploadAsyncFromLastSaved(ctx);
                    DismissProgressDialog(progressDialog);
                }
                else
                {
                    var progressDialog = CreateProgressDialog(ctx, "Logging in...");
                    ShowProgressDialog(progressDialog);
                    // Replays stored credentials silently, so a returning user is not asked to
                    // type them again.
                    await Helper.CheckStoredLogInInfoAsync(ctx);
                    DismissProgressDialog(progressDialog);

                    if (GlobalValues.loggedInUser != null)
                    {
                        // Resets logInProcessed to false before uploading, matching the login
                        // dialog's upload path.
                        GlobalValues.logInProcessed = false;
                        progressDialog = CreateProgressDialog(ctx, "Uploading...");
                        ShowProgressDialog(progressDialog);
                        await memeToUpload.UploadAsyncFromLastSaved(ctx);
                        DismissProgressDialog(progressDialog);
                    }
                    else
                    {
                        // The meme is handed to the dialog so the upload continues by itself after
                        // a manual login.
                        Helper.CallLoginDialog(ctx, memeToUpload);
                    }
                }
            }
            );
            // SetButton2 fills the second, negative button slot.
            alert.SetButton2("No", (c, ev) =>
            {
                alert.Dismiss();
            }
            );

            alert.Show();
        }

        /// <summary>
        /// Maps the mode string to one of three RestService listings, passing page and amount
        /// through unchanged. The match is exact and case-sensitive, and mode must not be null.
        /// </summary>
        public async static Task<List<CommunityMeme>> GetCommunityMemesFromMode(string mode, int page, int amount)
        {
            if (mode.Equals("hot"))
            {
                return await RestService.GetHotCommunityMemes(page, amount);
            }
            else if (mode.Equals("new"))
            {
                return await RestService.GetNewCommunityMemes(page, amount);
            }
            else if (mode.Equals("best"))
            {
                return await RestService.GetBestOfCommunityMemes(page, amount);
            }
            // Any other value, such as "Hot" or "", gets the hot list.
            return await RestService.GetHotCommunityMemes(page, amount);
        }

        /// <summary>
        /// Loads a gallery image into the view through Picasso; the flag decides how imagePath is
        /// read.
        /// </summary>
        public static void LoadImageIntoImageView(string imagePath, bool IsFromInbuiltGallery, ImageView imageView)
        {
            if (IsFromInbuiltGallery)
            {
                Picasso.With(imageView.Context).Load("file:///android_asset/" + GlobalValues.memesGalleryPath + imagePath).Into(imageView);
            }
            else
            {
                // Otherwise imagePath is appended as a path segment to the MediaStore images URI,
                // so it must be the image's media id, for example "42".
                Picasso.With(imageView.Context).Load(Android.Net.Uri.WithAppendedPath(Android.Provider.MediaStore.Images.Media.ExternalContentUri, imagePath)).Into(imageView);
            }
        }

        /// <summary>
        /// Same as LoadImageIntoImageView, except that device images are resized to the view's
        /// measured size.
        /// </summary>
        public static void LoadFitImageIntoImageView(string imagePath, bool IsFromInbuiltGallery, ImageView imageView)
        {
            if (IsFromInbuiltGallery)
            {
                Picasso.With(imageView.Context).Load("file:///android_asset/" + GlobalValues.memesGalleryPath + imagePath).Into(imageView);
            }
            else
            {
                // Fit() waits for the view to be laid out and scales the image to its size; the
                // asset branch above loads at full size.
                Picasso.With(imageView.Context).Load(Android.Net.Uri.WithAppendedPath(Android.Provider.MediaStore.Images.Media.ExternalContentUri, imagePath)).Fit().Into(imageView);
            }
        }

        /// <summary>
        /// Opens an image from the gallery asset folder and decodes it. Only Java.IO.IOException is
        /// caught, and it leaves the stream null.
        /// </summary>
        public static Bitmap GetBitmapFromAsset(string strName)
        {
            IO.Stream istr = null;
            try
            {
                istr = Application.Context.Assets.Open(GlobalValues.memesGalleryPath + strName);
            }
            catch (Java.IO.IOException e)
            {
                // The failure is only logged; the decode below still runs with a null stream.
                e.PrintStackTrace();
            }
            // The bitmap is decoded at full resolution, with no sampling as in
            // GetSmallBitmapFromUri.
            var bitmap = BitmapFactory.DecodeStream(istr);
            istr?.Close();
            return bitmap;
        }

        /// <summary>
        /// Hides the keyboard for whichever view has focus, then clears that focus.
        /// </summary>
        public static void HideKeyboard(Activity activity)
        {
            InputMethodManager inputMethodManager = (InputMethodManager)activity.GetSystemService(Activity.InputMethodService);
            View v = activity.CurrentFocus;
            // With nothing focused, a new unattached View stands in, so the window token and
            // ClearFocus calls below have a non-null view to work on.
            if (v == null)
                v = new View(activity);
            inputMethodManager.HideSoftInputFromWindow(v.WindowToken, 0);
            v.ClearFocus();
        }

        /// <summary>
        /// True once more than interstitialIntervalSeconds have passed since the last interstitial.
        /// With an interval of 60, 61 seconds gives true and exactly 60 gives false.
        /// </summary>
        public static bool ShouldShowInterstitial()
        {
            // Uses local time, so lastInterstitialShown must also be recorded with DateTime.Now
            // for the difference to be correct.
            return (DateTime.Now - GlobalValues.lastInterstitialShown).TotalSeconds > GlobalValues.interstitialIntervalSeconds;
        }

        /// <summary>
        /// Builds a send intent that shares the image together with a promotional text line.
        /// </summary>
        public static Intent CreateShareIntent(Android.Net.Uri imageUri) {
            Intent shareIntent = new Intent();
            shareIntent.SetAction(Intent.ActionSend);
            shareIntent.PutExtra(Intent.ExtraText, "Check out more of these on Modern Memes, an app for Android!");
            // ExtraStream carries the image URI itself; the receiving app reads the bytes through
            // it.
            shareIntent.PutExtra(Intent.ExtraStream, imageUri);
            shareIntent.SetType("image/jpeg");
            // Grants the receiving app read access to the URI, without which it could not open a
            // content URI owned by this app.
            shareIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
            return shareIntent;
        }

    }

}
