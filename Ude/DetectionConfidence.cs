/*
 * Declares four confidence levels, from NoAnswerYet at zero to NoAnswerMatch at three.
 */
namespace Ude
{
	public enum DetectionConfidence
	{
		NoAnswerYet  = 0,
		BestAnswer  = 1,
		SureAnswer  = 2,
		NoAnswerMatch = 3
	}
}
