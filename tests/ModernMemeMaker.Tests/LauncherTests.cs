/*
 * Launches each start screen on a fresh AppPhone and checks that it opens without crashes and
 * shows a built-in meme. ImageMemeActivity's picture is random, so it is matched by size against
 * every decoded file in the memes-gallery assets. NewSelectImageActivity starts on source 0, lists
 * six memes and previews Bad Luck Brian.
 */
using Android.Widget;
using ModernMemeMaker.Activities;
using Xunit;

namespace ModernMemeMaker.Tests
{
    public class LauncherTests
    {
        [Fact]
        public void ImageMemeActivityShowsARandomBuiltInMemeAfterThePermissionGrant()
        {
            var phone = AppPhone.New();

            phone.Launch("ImageMemeActivity");

            Assert.IsType<ImageMemeActivity>(phone.Top);
            Assert.Empty(phone.Crashes);
            var shown = phone.Picture("mainImageView");
            Assert.NotNull(shown);
            var sizes = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Assets", "memes-gallery"))
                .Select(f => Android.Graphics.BitmapFactory.DecodeFile(f)).Select(b => (b.Width, b.Height));
            // A random pick can be any gallery file, so only its size is checked.
            Assert.Contains((shown.Width, shown.Height), sizes);
        }

        [Fact]
        public void NewSelectImageActivityShowsOurMemesWithTheFirstInThePreview()
        {
            var phone = AppPhone.New();

            phone.Launch("NewSelectImageActivity");

            Assert.IsType<NewSelectImageActivity>(phone.Top);
            Assert.Empty(phone.Crashes);
            Assert.Equal(0, phone.Find<Spinner>("imageOriginSpinner").SelectedItemPosition);
            var grid = phone.Find<GridView>("imageSelectionGridView");
            Assert.Equal(6, grid.Adapter.Count);
            var first = Android.Graphics.BitmapFactory.DecodeFile(Path.Combine(AppContext.BaseDirectory, "Assets", "memes-gallery", "Bad Luck Brian.jpg"));
            var preview = phone.Picture("imagePreviewImageView");
            Assert.Equal((first.Width, first.Height), (preview.Width, preview.Height));
        }
    }
}
