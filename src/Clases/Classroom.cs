/*
 * Holds one classroom's data as settable string properties plus a list of strings under
 * assignments, with no behavior of its own.
 */
using System.Collections.Generic;

namespace CampusIXTEVEL.Clases
{
    public class Classroom
    {
        public string id { get; set; }
        public string title { get; set; }
        public string color { get; set; }
        public string fatherId { get; set; }
        public List<string> assignments { get; set; }
        public string code { get; set; }
        public string shortTitle { get; set; }
    }
}
