/*
 * Defines three named values: runway, taxiway and gate.
 */
namespace BellaRia.Database
{
    public enum TABLES
    {
        /// <summary>
        /// Underlying values count up from zero.
        /// </summary>
        runway,
        taxiway,
        gate
    }
}
