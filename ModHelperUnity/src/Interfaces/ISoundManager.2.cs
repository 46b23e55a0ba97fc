/*
 * Contract for starting and stopping sound playback by path, with volume defaulting to 50.
 */
using UnityEngine;

namespace ModHelperUnity.Interfaces
{
    public interface ISoundManager
    {
        void PlaySound(string path, int volume = 50);
        void StopSound();
    }
}
