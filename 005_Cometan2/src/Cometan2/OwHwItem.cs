namespace Cometan2
{
    /// <summary>
    /// One notice shown over the player when the wheel changes a setting: left and right texts,
    /// vol set for a volume change.
    /// </summary>
    public class OwHwItem
    {
        public bool vol;
        public string left;
        public string right;
    }
}
