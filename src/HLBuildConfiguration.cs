/// <summary>
/// The build's flavour: Distribution when compiled with DISTRIBUTION defined, else Development.
/// </summary>
public static class HLBuildConfiguration
{
    public enum Build
    {
        Development,
        Distribution
    }

#if DISTRIBUTION
    public static readonly Build Current = Build.Distribution;
#else
    public static readonly Build Current = Build.Development;
#endif
}
