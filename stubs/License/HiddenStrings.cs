// Stand-in for the licence component's hidden-string holders read by PluginLog; the licence stand-in
// always refuses, and these hold no text and decode nothing: every value is an empty string.
namespace MelveVo.Plugin.Marketplace.Otto;

/// <summary>Holds the plugin's system name text (empty in the stand-in)</summary>
public static class SystemNameText
{
    /// <summary>Gets the text</summary>
    public static string Value => string.Empty;
}

/// <summary>Holds the plugin's second system name text (empty in the stand-in)</summary>
public static class SystemName2Text
{
    /// <summary>Gets the text</summary>
    public static string Value => string.Empty;
}

/// <summary>Holds the plugin's third system name text (empty in the stand-in)</summary>
public static class SystemName3Text
{
    /// <summary>Gets the text</summary>
    public static string Value => string.Empty;
}

/// <summary>Holds the plugin's full second system name text (empty in the stand-in)</summary>
public static class SystemName2AllText
{
    /// <summary>Gets the text</summary>
    public static string Value => string.Empty;
}

/// <summary>Holds the plugin's folder text (empty in the stand-in)</summary>
public static class FolderText
{
    /// <summary>Gets the text</summary>
    public static string Value => string.Empty;
}
