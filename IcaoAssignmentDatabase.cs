/*
 * Container for three lists: airline, aircraft and airport codes.
 */
using System.Collections.Generic;

namespace BellaRia
{
	public class IcaoAssignmentDatabase
	{
		public List<AirlineCode> AirlineCodes;
		public List<AircraftCode> AircraftCodes;
		public List<AirportCode> AirportCodes;
	}
}
