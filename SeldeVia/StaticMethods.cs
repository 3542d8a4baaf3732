using System.Text;

namespace SeldeVia
{
    public static class StaticMethods
    {
        static StaticMethods()
        {
            // GB2312 is one of the code pages .NET provides only through this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static Encoding GetEncoding(TextEncodings encoding)
        {
            switch (encoding)
            {
                case TextEncodings.Ascii:
                    return Encoding.ASCII;
                case TextEncodings.UTF_16:
                    return Encoding.Unicode;
                case TextEncodings.UTF_16BE:
                    return Encoding.BigEndianUnicode;
                case TextEncodings.GB2312:
                    return Encoding.GetEncoding("GB2312");
                default:
                    return Encoding.UTF8;
            }
        }
    }
}
