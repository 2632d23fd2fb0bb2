/*
 * Stand-in for the SOLIDWORKS API constants (SolidWorks.Interop.swconst), for machines without
 * SOLIDWORKS. Only the enumeration values that the program uses are here, with the real values.
 */
namespace SolidWorks.Interop.swconst
{
    public enum swUserPreferenceStringValue_e
    {
        swDefaultTemplatePart = 8
    }

    public enum swCustomInfoType_e
    {
        swCustomInfoText = 30
    }

    public enum swCustomPropertyAddOption_e
    {
        swCustomPropertyReplaceValue = 2
    }

    public enum swSaveAsVersion_e
    {
        swSaveAsCurrentVersion = 0
    }

    public enum swSaveAsOptions_e
    {
        swSaveAsOptions_Silent = 1
    }
}
