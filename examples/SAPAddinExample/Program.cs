// The library's example, doing the calling host's part: SAPAddinExample.exe <Method> <argument>
// creates SAPInterface_CY, calls its public method of that name with the argument and prints the
// JSON that it returns.
using System;
using System.Reflection;

namespace SAPAddinExample
{
    class Program
    {
        static int Main(string[] args)
        {
            MethodInfo method = args.Length == 2 ? typeof(SAPAddin.SAPInterface_CY).GetMethod(args[0]) : null;
            if (method == null)
            {
                Console.Error.WriteLine("usage: SAPAddinExample.exe <Method> <argument>, Method a public method of SAPInterface_CY");
                return 2;
            }
            object result = method.Invoke(new SAPAddin.SAPInterface_CY(), new object[] { args[1] });
            if (result != null)
            {
                Console.WriteLine(result);
            }
            return 0;
        }
    }
}
