/*
 * Carries a sign-up outcome as an integer ResultCode; constants name codes 0 to 4.
 */
namespace Selsavia.CommonDatas
{
    public class SignUpResult
    {
        public const int EmailExists = 0;
        public const int UsernameExists = 1;
        public const int B2CFailure = 2;
        public const int APIError = 3;
        public const int Success = 4;

        /// <summary>
        /// A new instance's ResultCode defaults to 0, which equals EmailExists.
        /// </summary>
        public int ResultCode { get; set; }
    }
}
