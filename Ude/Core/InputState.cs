/*
 * Declares three input states, numbered zero to two, in Ude.Core.
 */
namespace Ude.Core
{
	internal enum InputState
	{
		PureASCII = 0,
		EscASCII = 1,
		Highbyte = 2
	}
}
