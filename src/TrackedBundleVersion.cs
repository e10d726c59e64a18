/// <summary>
/// The game's bundle version, written at build time. Photon connects with it, so clients of
/// different versions never meet.
/// </summary>
public class TrackedBundleVersion
{
    public class BundleVersionInfo
    {
        public readonly string version;
        public readonly int index;

        public BundleVersionInfo(string version, int index)
        {
            this.version = version;
            this.index = index;
        }
    }

    public const string CurrentVersion = "1.0.0";

    private static readonly TrackedBundleVersion instance = new TrackedBundleVersion();

    public static TrackedBundleVersion Instance
    {
        get { return instance; }
    }

    public readonly BundleVersionInfo current = new BundleVersionInfo(CurrentVersion, 0);
}
