// Names of the sounds of SoundDB that code refers to by enum.
public enum SOUNDS
{
    music_home_loop,
}
