/*
 * Labels a codec kind as video or audio, using fixed integer values.
 */
namespace Rennonex.Analyzer
{
	public enum CodecType
	{
		Video = 0,
		Audio = 1
	}
}
