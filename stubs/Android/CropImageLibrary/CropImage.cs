// Stand-in of the CropImage activity (CropImageLibrary) for the phone stand-in: it reads the
// picture at the "imageUri" extra, writes it to the "saveUri" extra and returns OK with the
// extra "data" = saveUri.
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using StandIn;

namespace CropImageLibrary
{
    [Activity(Label = "Crop image")]
    public class CropImage : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var imageUri = Android.Net.Uri.Parse(Intent.GetStringExtra("imageUri"));
            var saveUri = Intent.GetStringExtra("saveUri");
            Bitmap bitmap;
            using (var input = ContentResolver.OpenInputStream(imageUri))
                bitmap = BitmapFactory.DecodeStream(input);
            using (var output = ContentResolver.OpenOutputStream(Android.Net.Uri.Parse(saveUri)))
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, output);
            Phone.Current.Write("crop image: " + bitmap.Width + "x" + bitmap.Height + " to " + saveUri);
            var result = new Intent();
            result.Extras.PutString("data", saveUri);
            SetResult(Result.Ok, result);
            Finish();
        }
    }
}
