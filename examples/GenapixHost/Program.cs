// Example host: does the charting program's part. For each line "NAME request" read from standard input, it calls
// GenapixClass.genapix with that GenapiFunctionCodes value and the request in a char buffer, then prints the code
// and the answer.
using System;
using FTM2014;
using NFTMfile;

class GenapixHost
{
    static void Main()
    {
        const int buflen = 65536;
        IGenapix genapix = new GenapixClass();
        string line;

        while ((line = Console.ReadLine()) != null)
        {
            // Split at the first space only, so the request keeps its own spaces. A line without a
            // space sends an empty request.
            string[] parts = line.Split(new[] { ' ' }, 2);
            string request = parts.Length > 1 ? parts[1] : "";
            GenapiFunctionCodes func;
            // Enum.TryParse also accepts a plain number, whether or not it is a defined member.
            if (!Enum.TryParse(parts[0], out func))
            {
                Console.WriteLine("{0}: not a GenapiFunctionCodes name", parts[0]);
                continue;
            }
            char[] buf = new char[buflen];

            request.CopyTo(0, buf, 0, request.Length);
            int code = genapix.genapix((int)func, ref buf, buflen);
            Console.WriteLine("{0} {1}: {2}", func, code, new string(buf).TrimEnd('\0'));
        }
    }
}
