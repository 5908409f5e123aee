/*
 * Wraps a list of User objects under a single users property.
 */
using System.Collections.Generic;

namespace CampusIXTEVEL.Clases
{
    public class People
    {
        public List<User> users { get; set; }
    }
}
