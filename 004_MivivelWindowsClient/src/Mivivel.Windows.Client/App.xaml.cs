namespace Mivivel.Windows.Client
{
    public static class AppConfig
    {
        public static byte AppletVersionMajor = 9;
        public static byte AppletVersionMinor = 1;
    }
}
