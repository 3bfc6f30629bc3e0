/*
 * Creates a root state node holding TRAFFICSTATE.NONE. Each node keeps one state and a list of
 * child states that starts empty.
 */
namespace BellaRia
{
    public class TrafficStateHandler
    {
        TrafficStateNode root;

        public TrafficStateHandler()
        {
            root = new TrafficStateNode(TRAFFICSTATE.NONE);
        }
    }

    class TrafficStateNode
    {
        private TRAFFICSTATE state;
        private System.Collections.Generic.List<TRAFFICSTATE> children;

        public TrafficStateNode(TRAFFICSTATE root)
        {
            state = root;
            children = new System.Collections.Generic.List<TRAFFICSTATE>();
        }
    }
}
