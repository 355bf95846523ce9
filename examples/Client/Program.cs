// The desktop client's part: Client.exe HOST PORT USER PASSWORD [SQL ...]
using System;
using KSoCovacBD;

namespace Client
{
    class Program
    {
        static void Main(string[] args)
        {
            var ks = new KSoCovac();
            ks.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // ProgramLogin takes user and password as a two-item array, and the loop below runs
            // only while its result is 0.
            int res = ks.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + res + " " + error);
            // Each argument from the fifth on is sent as one SQL statement with no parameter
            // values, and every returned row is printed on its own line.
            for (int i = 4; i < args.Length && res == 0; i++)
            {
                object rows;
                int count = ks.EjecutarSQL(new object[] { args[i] }, out rows, out error);
                Console.WriteLine("EjecutarSQL: " + count + " " + error);
                foreach (object row in (object[])rows)
                {
                    Console.WriteLine("  " + row);
                }
            }
            ks.Dispose();
        }
    }
}
