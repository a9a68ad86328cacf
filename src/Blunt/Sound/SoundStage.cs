namespace Blunt.Sound
{
	/// <summary>
	/// A stage that processes, or adds to, a block of interleaved samples in place.
	/// </summary>
	public interface SoundStage
	{
		void process (float[] data, int nSampleFrames, int channels, bool channelIsEmpty);
	}

	/// <summary>
	/// An effect that a component can hand out.
	/// </summary>
	public interface FilterPlugin
	{
	}

	/// <summary>
	/// A component that wraps a filter plugin.
	/// </summary>
	public interface MonoFilter
	{
		FilterPlugin getFilter ();
	}
}
