/*
 * Holds one user's data as settable string properties; Compose reads email from it as the sender
 * address of a new message.
 */
namespace CampusIXTEVEL.Clases
{
    public class User
    {
        public string id { get; set; }
        public string name { get; set; }
        public string username { get; set; }
        public string number { get; set; }
        public string fullName { get; set; }
        public string photoUrl { get; set; }
        public string language { get; set; }
        public string sessionId { get; set; }
        public string email { get; set; }
    }
}
