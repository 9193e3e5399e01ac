/*
 * Parameterless callback signature for when a multi-sound playback completes.
 */
namespace common
{
    public delegate void MultiSoundCompleteCallback();
}
