namespace Blunt.Synthesis
{
	public class AudioConfiguration
	{
		/// <summary>
		/// Marks a listener of audio configuration events; nothing raises any yet.
		/// </summary>
		public interface AudioEventListener
		{
		}
	}
}
