/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace BellaRia.OnlineClient.ADSBExStruct
{
    class ADSBExFeed
    {
        //constructor
        public ADSBExFeed()
        {
        }
    }
}
