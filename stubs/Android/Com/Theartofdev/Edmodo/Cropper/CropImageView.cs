// Stand-in of the image cropper view (Com.Theartofdev.Edmodo.Cropper) for the phone stand-in: it
// loads the picture of a URI and crops it to its crop window, the whole picture until the phone's
// `crop X Y W H` sets another.
using System;
using Android.Content;
using Android.Graphics;
using StandIn;

namespace Com.Theartofdev.Edmodo.Cropper
{
    public class CropImageView : Android.Views.View
    {
        private Bitmap picture;
        private (int x, int y, int width, int height)? window;

        public CropImageView(Context context) : base(context) { }

        public void SetImageUriAsync(Android.Net.Uri uri)
        {
            window = null;
            try
            {
                using var stream = Context.ContentResolver.OpenInputStream(uri);
                picture = BitmapFactory.DecodeStream(stream);
            }
            catch (Java.IO.IOException e)
            {
                picture = null;
                Phone.Current.Write("cropper: " + e.Message);
            }
        }

        public Bitmap CroppedImage
        {
            get
            {
                if (picture == null)
                    return null;
                var (x, y, w, h) = window ?? (0, 0, picture.Width, picture.Height);
                return Bitmap.CreateBitmap(picture, x, y, w, h, new Matrix(), false);
            }
        }

        internal void Crop(int x, int y, int width, int height)
        {
            if (picture == null || x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > picture.Width || y + height > picture.Height)
                throw new ArgumentException("the crop window must lie inside the picture");
            window = (x, y, width, height);
        }

        internal override string Describe()
        {
            if (picture == null)
                return " no picture";
            var (x, y, w, h) = window ?? (0, 0, picture.Width, picture.Height);
            return " picture " + picture.Width + "x" + picture.Height + " crop " + x + "," + y + " " + w + "x" + h;
        }
    }
}
