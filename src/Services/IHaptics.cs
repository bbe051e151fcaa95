namespace AttendeTrack.Services
{
    /// <summary>
    /// The phone's vibration, given by its platform code.
    /// </summary>
    public interface IHaptics
    {
        void Scan();
    }
}
