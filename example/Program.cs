/*
 * Checks, as a script host would, that the Signer reports ISigner as enabled for untrusted
 * callers, then signs the second argument with Sign or SignEDI and prints the result. Exit code 0
 * means success; 1 means a failed safety check, bad usage or any exception thrown while signing.
 */
using System;

namespace WELRODEX.DigitalSignature.Example
{
    // Does a script host's part: creates the Signer, asks whether it is safe for scripting, then calls it through ISigner.
    public static class Program
    {
        public static int Main(string[] args)
        {
            object control = new Signer();

            Guid iid = typeof(ISigner).GUID;
            int supported, enabled;
            // A nonzero result means the call failed, so the enabled flags are not relied on. Both
            // that case and a missing flag stop the program before any signing.
            long result = ((IObjectSafety)control).GetInterfaceSafetyOptions(ref iid, out supported, out enabled);
            if (result != 0 || (enabled & (int)ObjectSafetyOptions.InterfacesafeForUntrustedCaller) == 0)
            {
                Console.Error.WriteLine("The control is not safe for untrusted callers.");
                return 1;
            }

            // Exactly two arguments: the mode and its input. For edi the input must be Base64.
            if (args.Length != 2 || (args[0] != "sign" && args[0] != "edi"))
            {
                Console.Error.WriteLine("usage: sign TEXT | edi BASE64");
                return 1;
            }

            ISigner signer = (ISigner)control;
            try
            {
                Console.WriteLine(args[0] == "sign" ? signer.Sign(args[1]) : signer.SignEDI(args[1]));
                return 0;
            }
            catch (Exception e)
            {
                // Errors such as a FormatException for input that is not Base64 come out here, as
                // a message and exit code 1.
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
