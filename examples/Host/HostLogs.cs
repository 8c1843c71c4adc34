using System;

namespace Host
{
    public static partial class Program
    {
        public static int Settings(string context)
        {
            throw new NotImplementedException();
        }

        public static int Fixup(string card)
        {
            throw new NotImplementedException();
        }
    }
}
