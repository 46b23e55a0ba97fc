/*
 * Plays a sound from a path at a volume that defaults to 50, and stops playback.
 */
namespace ModHelperUnity.Interfaces
{
    public interface ISoundManager
    {
        void PlaySound(string path, int volume = 50);
        void StopSound();
    }
}
