/*
 * Holds one candidate model with its airline, ICAO code, description, cargo flag and score. The
 * three-argument constructor leaves icao, descript and score at their defaults.
 */
namespace BellaRia
{
    public class AiScore
    {
        public string modelName;
        public string icao;
        public string airline;
        public string descript;
        public bool isCargo;
        public double score;

        public AiScore() { }

        public AiScore(string modelName, string airline, bool isCargo)
        {
            this.modelName = modelName;
            this.airline = airline;
            this.isCargo = isCargo;
        }
    }
}
