/*
 * Request code for the image picker in NewSelectImageActivity.
 */
namespace ModernMemeMaker
{
    public enum ActivityIdEnum
    {
        PickImageId = 1000,
    }
}
