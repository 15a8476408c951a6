/*
 * User gender values passed to Api.SetGender; Unknown is -1.
 */
namespace ZalnoRen.Models
{
    public enum Gender
    {
        Unknown = -1,
        Female = 0,
        Male = 1
    }
}
