/*
 * An internal class with an empty constructor and no fields or other members.
 */
namespace BellaRia.OnlineClient.ADSBExStruct
{
    internal class ADSBExFeed
    {
        public ADSBExFeed()
        {

        }
    }
}
