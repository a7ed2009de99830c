/*
 * Wraps an email address in a Data object, shaped for JSON.
 */
namespace Selsavia.Core.Services
{
    public class GoogleEmail
    {
        public GoogleEmailData Data { get; set; }
    }
    public class GoogleEmailData
    {
        public string Email { get; set; }
    }
}
