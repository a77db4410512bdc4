/// <summary>
/// Holds process-wide static state: the open Doc, the alias and comment display switches, a save
/// path, and for proofread and voiced text an on/off flag plus an int color for both the font and
/// the interior. Numbers holds ordinal words from "First" at index 0 to "Tenth" at index 9.
/// </summary>
public static class AccessAndTools
{
    public static StringResEditor2.Core.Document Doc = null;
    private static bool alias = false;
    private static bool comment = false;
    public static string savePath;

    public static bool ShowAlias
    {
        get {
            return alias;
        }
        set {
            alias = value;
        }
    }

    public static bool ShowComment {
        get {
           return comment;
        }
        set {
            comment = value;
        }
    }

    public static bool UseProofReadFontColor = false;
    public static int ProofReadFontColor = 0;
    public static bool UseProofreadInteriorColor = true;
    public static int ProofReadInteriorColor = 0;
    public static bool UseVoicedFontColor = true;
    public static int VoicedFontColor = 0;
    public static bool UseVoicedInteriorColor = false;
    public static int VoicedInteriorColor = 0;
    public static string[] Numbers = new[] { "First", "Second", "Third", "Fourth", "Fifth", "Sixth", "Seventh", "Eighth", "Ninth", "Tenth" };
}
