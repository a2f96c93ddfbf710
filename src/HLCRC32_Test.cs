using UnityEngine;


/// <summary>
/// Runs the checks once in Start and logs each mismatch with a "Fail:" prefix, so a run that logs
/// nothing has passed.
/// </summary>
public class HLCRC32_Test : MonoBehaviour
{
    #region Variables/Constants
    /// <summary>
    /// Changing this string means regenerating the three string CRCs below. It must mix upper and
    /// lower case, or the distinctness check fails.
    /// </summary>
    private const string TestString = "StringWithVariableCase";

    // TestString generated with expected results.  
    // This CRC values are the expected pass conditions of the unit tests in this class.
    private const uint NullContentCRC = 0x00;
    /// <summary>
    /// Differs from NullContentCRC, so an empty input must not be handled like a null one.
    /// </summary>
    private const uint EmptyContentCRC = 0xFFFFFFFF;
    private const uint AsIsStringCRC = 0x1B3C8F03;
    private const uint UpperCaseStringCRC = 0x1887366B;
    private const uint LowerCaseStringCRC = 0x3C9F127B;
    private const uint ByteArrayCRC = 0xCADBBE3D;
    #endregion
    
    #region Unity methods
    // Use this for initialization
    void Start()
    {
        // CRC of a null array / string should always be 0x00
        uint nullByteContentCRC = HLCRC32.Generate((byte[])null);
        // The casts decide which Generate overload receives the null.
        uint nullStringContentCRC = HLCRC32.Generate((string)null, HLCRC32.Case.AsIs);

        if (nullByteContentCRC != NullContentCRC)
        {
            Debug.Log(string.Format("Fail: nullByteContentCRC incorrect.  Caclulated {0}, Expected {1}", nullByteContentCRC, NullContentCRC));
        }

        if (nullStringContentCRC != NullContentCRC)
        {
            Debug.Log(string.Format("Fail: nullStringContentCRC incorrect.  Caclulated {0}, Expected {1}", nullStringContentCRC, NullContentCRC));
        }


        // CRC of an empty array / string should always be 0xFFFFFFFF (the initial value, with no final XOR)
        uint emptyByteContentCRC = HLCRC32.Generate(new byte[0]);
        uint emptyStringContentCRC = HLCRC32.Generate(string.Empty, HLCRC32.Case.AsIs);

        if (emptyByteContentCRC != EmptyContentCRC)
        {
            Debug.Log(string.Format("Fail: emptyByteContentCRC incorrect.  Caclulated {0}, Expected {1}", emptyByteContentCRC, EmptyContentCRC));
        }

        if (emptyStringContentCRC != EmptyContentCRC)
        {
            Debug.Log(string.Format("Fail: emptyStringContentCRC incorrect.  Caclulated {0}, Expected {1}", emptyStringContentCRC, EmptyContentCRC));
        }


        // This string has a mix of upper and lower cases characters.  CRCs should be the different for all 3 cases options
        uint asIsStringCRC = HLCRC32.Generate(TestString, HLCRC32.Case.AsIs);
        uint upperCaseStringCRC = HLCRC32.Generate(TestString, HLCRC32.Case.Upper);
        uint lowerCaseStringCRC = HLCRC32.Generate(TestString, HLCRC32.Case.Lower);

        if (asIsStringCRC != AsIsStringCRC)
        {
            Debug.Log(string.Format("Fail: asIsStringCRC incorrect.  Caclulated {0}, Expected {1}", asIsStringCRC, AsIsStringCRC));
        }

        if (upperCaseStringCRC != UpperCaseStringCRC)
        {
            Debug.Log(string.Format("Fail: upperCaseStringCRC incorrect.  Caclulated {0}, Expected {1}", upperCaseStringCRC, UpperCaseStringCRC));
        }

        if (lowerCaseStringCRC != LowerCaseStringCRC)
        {
            Debug.Log(string.Format("Fail: lowerCaseStringCRC incorrect.  Caclulated {0}, Expected {1}", lowerCaseStringCRC, LowerCaseStringCRC));
        }
        
        // The three variants can only differ because TestString contains both cases.
        if ((asIsStringCRC == upperCaseStringCRC) || (asIsStringCRC == lowerCaseStringCRC) || (upperCaseStringCRC == lowerCaseStringCRC))
        {
            Debug.Log("Fail: The CRCs generated for asis, upper case and lower case strings have generated the same CRCs");
        }

        
        // Test a byte array.  In Unity there is no way to get the full path to a Resource.  
        // Therefore, the test is to check the CRC of a byte array created in code
        byte[] byteArray = {97, 98, 99};
        // ByteArrayCRC was generated for exactly these bytes, so editing the array means
        // regenerating it.
        uint byteArrayCRC = HLCRC32.Generate(byteArray);

        if (byteArrayCRC != ByteArrayCRC)
        {
            Debug.Log(string.Format("Fail: byteArrayCRC incorrect.  Caclulated {0}, Expected {1}", byteArrayCRC, ByteArrayCRC));
        }
    }
    #endregion
}
