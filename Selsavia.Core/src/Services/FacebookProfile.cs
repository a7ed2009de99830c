/*
 * Carries a user's Facebook profile fields (id, names, email) as plain settable properties.
 */
namespace Selsavia.Core.Services
{
    public class FacebookProfile
    {
        public string Id { get; set; }
        public string First_Name { get; set; }
        public string Middle_Name { get; set; }
        public string Last_Name { get; set; }
        public string Email { get; set; }
    }
}
