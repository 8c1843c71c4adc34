using System;

namespace Host
{
    public static partial class Program
    {
        public static int Read(string key, string card)
        {
            throw new NotImplementedException();
        }

        public static int Guidance(string fromFolder, string toFolder)
        {
            throw new NotImplementedException();
        }
    }
}
