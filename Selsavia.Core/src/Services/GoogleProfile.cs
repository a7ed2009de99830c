/*
 * Google user profile read from JSON; the underscored names match its keys.
 */
namespace Selsavia.Core.Services
{
    public class GoogleProfile
    {
        public string Id { get; set; }
        public string Family_Name { get; set; }
        public string Given_Name { get; set; }
        public string Email { get; set; }
    }
}
