/// <summary>
/// 音效名, 即 Resources/Sound 下的文件名
/// </summary>
public static class SoundName
{
    public const string BGM = "BGM";
    public const string G2 = "G2";
    public const string H1 = "H1";
    public const string H2 = "H2";
    public const string H3 = "H3";
    public const string H8 = "H8";
}
