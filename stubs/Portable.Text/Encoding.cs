// Stand-in for the Portable.Text.Encoding package (not served by NuGet): it hands code pages
// such as 865 on to System.Text.Encoding.CodePages.
namespace Portable.Text
{
    public static class Encoding
    {
        static Encoding()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        public static System.Text.Encoding GetEncoding(int codePage)
        {
            return System.Text.Encoding.GetEncoding(codePage);
        }
    }
}
