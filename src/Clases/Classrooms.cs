/*
 * Wraps a list of Classroom objects under a single classrooms property.
 */
using System.Collections.Generic;

namespace CampusIXTEVEL.Clases
{
    public class Classrooms
    {
        public List<Classroom> classrooms { get; set; }
    }
}
