/*
 * Holds the list of transponder-to-model assignments in one public field.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace BellaRia
{
    public class Icao24AssignmentDatabase
    {
        public List<Icao24Assignment> TransponderAssignments;
    }
}
