/*
 * Static helpers shared by the dialogs. They convert digital input modes to and from lowercase
 * text names, hash passwords with SHA-1 into hex, and check IPv4 dotted quads.
 */
using System.Security.Cryptography;
using System.Text;

namespace EnviroGuardRadar
{
    public static class Tools
    {
        public static string Convert(DigitalInputType dit)
        {
            // Maps each mode to the text name that Convert(string) parses back; None and any
            // undefined value give "none".
            return dit switch
            {
                DigitalInputType.Leakage => "leak",
                DigitalInputType.Smoke => "smoke",
                DigitalInputType.Door => "door",
                _ => "none"
            };
        }

        public static DigitalInputType Convert(string dit)
        {
            // Matching ignores case, so "LEAK" gives Leakage; unknown text gives None.
            dit = dit.ToLower();

            return dit switch
            {
                "leak" => DigitalInputType.Leakage,
                "smoke" => DigitalInputType.Smoke,
                "door" => DigitalInputType.Door,
                _ => DigitalInputType.None
            };
        }

        public static string CreatePassHash(string pass)
        {
            // The ASCII encoder turns non-ASCII characters into '?' before hashing; the 20 hash
            // bytes become 40 uppercase hex characters.
            byte[] hashBytes = SHA1.HashData(Encoding.ASCII.GetBytes(pass));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                sb.Append(hashBytes[i].ToString("X2"));
            }

            return sb.ToString();
        }

        public static bool IsValidIP(string? ip)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(ip))
                    return false;

                string[] parts = ip.Split('.');
                if (parts.Length != 4)
                    return false;

                foreach (string part in parts)
                {
                    if (!int.TryParse(part, out int num))
                        return false;
                    if (num < 0 || num > 255)
                        return false;
                }

                if (ip.EndsWith("."))
                    return false;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
