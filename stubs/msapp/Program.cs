// Stand-in for msapp, the vendor's licence server helper: the server can't be reached here, so it always refuses.
using System;

namespace Msapp
{
    // Answers each function the app calls with the refusal the app's own code explains.
    // It prints no request code, licence record or tenant id, and accepts no key.
    static class Program
    {
        static int Main(string[] args)
        {
            string function = args.Length > 0 ? args[0] : string.Empty;
            Console.Error.WriteLine("msapp: the licence server is not available in this build; request " + function + " refused.");
            switch (function)
            {
                case "1":   // online activation: "key not found for this product" (ActivateLicDlg, ConstantsDll.TENTHREEEIGHTFIVE)
                case "5":   // offline request code: no code is made
                    return 5;
                case "6":   // offline install: "That activation code is not valid."
                case "7":   // offline verify: no stored licence verifies
                    return 52;
                case "8":   // licence details (ConstantsDll.MSAPPLICDETAILSFUNC): "The licence server refused the request."
                    return 46;
                case "2":   // Office 365 admin consent (ConstantsDll.apn): the app reads "Error" on standard output
                    Console.WriteLine("Error: the licence server refused the request.");
                    return 1;
                default:
                    return 1;
            }
        }
    }
}
