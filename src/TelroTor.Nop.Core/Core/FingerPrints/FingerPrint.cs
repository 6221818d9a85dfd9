/*
 * Hashes a user email, a domain and an installation date with MD5 and formats the digest as
 * uppercase hex in dash-separated groups of two bytes. The first result with a non-empty value is
 * cached in a static field, so later calls return it whatever arguments they pass.
 */
namespace TelroTor.Nop.Core.FingerPrints;
using System;
using System.Security.Cryptography;
using System.Text;

public class FingerPrint
{

    private static string _fingerPrint = string.Empty;

    public static string Value(string userEmail, string userDomain, DateTime installationDate)
    {
        if (string.IsNullOrEmpty(_fingerPrint))
        {
            // The date is rendered as day, abbreviated month and four-digit year in the current
            // culture, so only the calendar day affects the hash, not the time.
            _fingerPrint = GetHash("UserEmail >> " + userEmail + "\nUser Domain >> " + userDomain + "\nInstallation Date >> " + installationDate.ToString("dd-MMM-yyyy"));
        }
        return _fingerPrint;
    }

    private static string GetHash(string s)
    {
        var mdProvider = new MD5CryptoServiceProvider();
        var encoding = new ASCIIEncoding();
        var bytes = encoding.GetBytes(s);
        var hash = mdProvider.ComputeHash(bytes);
        return GetHexString(hash);
    }

    private static string GetHexString(byte[] bt)
    {
        var s = string.Empty;
        for (var i = 0; i < bt.Length; i++)
        {
            var b = bt[i];
            int n, n1, n2;
            n = (int)b;
            // Split each byte into its low and high nibble; byte 0xAB gives n1 = 11 and n2 = 10,
            // written high first as "AB".
            n1 = n & 15;
            n2 = (n >> 4) & 15;
            if (n2 > 9)
                s += ((char)(n2 - 10 + (int)'A')).ToString();
            else
                s += n2.ToString();
            if (n1 > 9)
                s += ((char)(n1 - 10 + (int)'A')).ToString();
            else
                s += n1.ToString();
            // A dash follows every second byte except the last, so a 16-byte MD5 digest gives
            // eight groups of four hex characters joined by seven dashes.
            if ((i + 1) != bt.Length && (i + 1) % 2 == 0)
                s += "-";
        }
        return s;
    }

}
