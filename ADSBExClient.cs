/*
 * Queries the ADS-B Exchange aircraft list by callsign and copies the matching flight's type and
 * airports onto an AiAircraft. The REST client is created on first use and then reused. Only a
 * reply that holds exactly one aircraft is applied. When a local ICAO24 model assignment exists,
 * it replaces the reported type and supplies the title.
 */
using System;

namespace BellaRia
{
    public class ADSBExClient
    {
        ADSBExRestClient client;
		Definitions profile = Definitions.Instance;


        public void GetFlightData(AiAircraft acft)
        {
            if (client == null)
                client = new ADSBExRestClient();

            // Cleared first so the title comes only from this lookup, even when the reply is not
            // applied.
            acft.title = null;

            client.EndPoint = "http://public-api.adsbexchange.com/VirtualRadar/AircraftList.json?fCallQ=" + acft.callsign;
            ADSBExResponse response = client.MakeRequest();
            if (response.acList != null && response.acList.Length == 1)
            {
                ADSBExAircraft acInfo = response.acList[0];

                acft.displayedType = acInfo.Type != null ? acInfo.Type : "???";
                if (acft.displayedType != null)
                {
                    Icao24Assignment modelAssgn = profile.GetModelForIcao24(acft.icao24);

                    if (modelAssgn != null)
                    {
                        acft.displayedType = modelAssgn.typeIcao;
                        acft.title = modelAssgn.title;
                    }
                    else
                        profile.GetModelFromDatabase(acft);
                }

                // Only the first four characters of From and To are passed to GetAirportForIcao as
                // the airport code.
                if(acInfo.From != null)
                    acft.fromICAO = profile.GetAirportForIcao(acInfo.From.Substring(0,4));

                if (acInfo.To != null)
                    acft.toICAO = profile.GetAirportForIcao(acInfo.To.Substring(0,4));
            }
        }
    }

}
