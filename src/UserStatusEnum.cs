/*
 * Account status values: regular user (0) or banned (1).
 */
namespace ModernMemeMaker
{
    public enum UserStatusEnum
    {
        Regular = 0,
        Banned = 1,
    }
}
