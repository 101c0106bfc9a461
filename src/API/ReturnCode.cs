/*
 * Holds the numeric code that means success.
 */
namespace API
{
    public struct ReturnCode
    {
        public static readonly int Success = 0;
    }
}
