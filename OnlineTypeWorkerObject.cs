/*
 * Holds an aircraft together with an OpenSky client in one object.
 */
namespace BellaRia
{
	public class OnlineTypeWorkerObject
	{
		public AiAircraft createAc;
		public OpenSkyClient onlineClient;
	}
}
