/*
 * Declares the probing states Detecting, FoundIt and NotMe, numbered zero to two.
 */
namespace Ude.Core
{
	public enum ProbingState
	{
		Detecting = 0,
		FoundIt = 1,
		NotMe = 2
	}
}
