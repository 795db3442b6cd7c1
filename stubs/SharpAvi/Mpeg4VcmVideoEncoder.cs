// Stand-in for SharpAvi, which no registry here serves: the query for Windows Video Compression Manager (VCM) codecs; a machine without VCM has none, so the VCM encoder is never offered.
namespace SharpAvi.Codecs
{
    /// <summary>
    /// An installed VCM codec: its four-character code and its name.
    /// </summary>
    public readonly record struct CodecInfo(string Codec, string Name);

    public static class Mpeg4VcmVideoEncoder
    {
        public static bool IsSupported() => false;

        public static CodecInfo[] GetAvailableCodecs() => System.Array.Empty<CodecInfo>();
    }
}
