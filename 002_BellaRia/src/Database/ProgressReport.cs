/*
 * Holds three counts, of airports, runways and waypoints, set by the constructor.
 */
namespace BellaRia.Database
{
  public class ProgressReport
  {
    public ProgressReport(int numApts, int numRws, int numWps)
    {
      this.numberOfApts = numApts;
      this.numberOfRwys = numRws;
      this.numberOfWps = numWps;
    }

    public int numberOfApts;
    public int numberOfRwys;
    public int numberOfWps;
  }
}
