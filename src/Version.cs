/*
 * Holds the build's version constants and compares three-part dotted version strings. Both
 * comparison methods parse their strings into major, minor and point integers, and
 * IsVersionAtLeast applies the first comparison to the build's own Number.
 */
using System;

public class Version
{
	// Num of the Game, indicates the type of updates it has
	// Versions go from Major.Minor.Point where Major is the core version, Minor is the content/gameplay update, and Point is bug fixes/performance/etc...
	public const string Number = "0.1.2";
	public const string BundleIdentifier = "com.dorbetor.sonicboomandroid";
	public const string BundleNumber = "1507211645";
	
	// PlayerState version numbers
	public const int PlayerStateDevelopmentVersion = 1;
	public enum VersionStatus
	{
		Equal,
		Higher,
		Lower
	}
    /// <summary>
    /// The values 0 to 3 also serve as how many leading components CheckVersionNumbers compares, so
    /// None compares nothing and returns Equal.
    /// </summary>
    public enum Components
    {
        None,
        Major,
        Minor,
        Point
    }
    /// <summary>
    /// Describes versionToCheck relative to expectedVersion by the first differing component:
    /// "1.2.0" against "1.1.5" at Point depth is Higher. Both strings need three numeric parts,
    /// otherwise the parse or the indexing throws; any parts past the third are ignored.
    /// </summary>
    public static VersionStatus CheckVersionNumbers(string versionToCheck, string expectedVersion, Components checkDepth)
	{
		string[] aVersionString = expectedVersion.Split('.');
		string[] bVersionString = versionToCheck.Split('.');
		
		int[] aVersionNumber = new int[3] { int.Parse(aVersionString[0]), int.Parse(aVersionString[1]), int.Parse(aVersionString[2])};
		int[] bVersionNumber = new int[3] { int.Parse(bVersionString[0]), int.Parse(bVersionString[1]), int.Parse(bVersionString[2])};
		
		int depth = (int)checkDepth;

		for(int i = 0; i < depth; ++i)
		{
			if(bVersionNumber[i] > aVersionNumber[i])
			{
				return VersionStatus.Higher;
			}
			else if(bVersionNumber[i] < aVersionNumber[i])
			{
				return VersionStatus.Lower;
			}
		}
		
		return VersionStatus.Equal;
	}

    public static bool IsVersionAtLeast(string versionToCheck)
    {
        // True when Number is equal to or above the argument, which is passed as the expected
        // version.
        return CheckVersionNumbers(Number, versionToCheck, Components.Point) != VersionStatus.Lower;
    }
    /// <summary>
    /// Returns the first of major, minor and point, in that order, where versionToCheck's number
    /// exceeds expectedVersion's, or None when no component does.
    /// </summary>
    public static Components CheckVersionUpdateType(string versionToCheck, string expectedVersion)
    {
        string[] aVersionString = expectedVersion.Split('.');
        string[] bVersionString = versionToCheck.Split('.');

        int[] aVersionNumber = new int[3] { int.Parse(aVersionString[0]), int.Parse(aVersionString[1]), int.Parse(aVersionString[2]) };
        int[] bVersionNumber = new int[3] { int.Parse(bVersionString[0]), int.Parse(bVersionString[1]), int.Parse(bVersionString[2]) };

        if(bVersionNumber[0] > aVersionNumber[0])
        {
            return Components.Major;
        }
        if(bVersionNumber[1] > aVersionNumber[1])
        {
            return Components.Minor;
        }
        if (bVersionNumber[2] > aVersionNumber[2])
        {
            return Components.Point;
        }
        return Components.None;
    }
}
