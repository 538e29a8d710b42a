// Stand-in for the XPort-connected church heating controller: starts XportDevice on 127.0.0.1.
// Usage: XportDevice.exe [port] [icd]   (defaults 10001 and 16)
using System;

namespace XportDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 10001;
            var icd = args.Length > 1 ? byte.Parse(args[1]) : (byte)16;
            var device = new XportDevice(port, icd);
            Console.WriteLine("XportDevice: ICD {0} on 127.0.0.1:{1}, church \"{2}\"", icd, device.Port, device.ChurchName);
            Console.WriteLine("Passwords: SysAdmin={0} Admin={1} Organist={2} Gæst={3}", device.Passwords[0], device.Passwords[1], device.Passwords[2], device.Passwords[3]);
            device.Run();
        }
    }
}
