using System;

namespace Host
{
    public static partial class Program
    {
        public static int Publish(string fromCard, string toCard, string gridCsv)
        {
            throw new NotImplementedException();
        }

        public static int Rx(string card)
        {
            throw new NotImplementedException();
        }
    }
}
