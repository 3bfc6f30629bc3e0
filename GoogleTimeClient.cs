namespace BellaRia
{
    // Placeholder for an outside time service client; MainDialog only creates it.
    public class GoogleTimeClient
    {
    }
}
