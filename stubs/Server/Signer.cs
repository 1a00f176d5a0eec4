// Stand-in for the app's back-end: the files it sends to a device (firmware, thermostat
// configuration), made here and signed as the boards of stubs/Plugin.BLE/devices.json expect.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Telneria.Server
{
    public static class Signer
    {
        /// <summary>PKCS#8 of the P-256 key whose public half the simulated boards trust.</summary>
        private const string PRIVATE_KEY =
            "MIGHAgEAMBMGByqGSM49AgEGCCqGSM49AwEHBG0wawIBAQQgzKC9PmLw7sBoKZ6p69ezYrA46M4h4uj23/w590tie6uhRANCAASsqAq4hllPLK6eaB3u3nCruxThKd/KRoJ0UUPACLRVBRsPWcRfa7KE0LJQ2MxNm7W30aWSM4MPkVlntVkCt60+";

        public const string HEADER = "X-Signature";

        /// <summary>"SHA256 &lt;base64 of r||s&gt;": ECDSA P-256 over the file's SHA-256.</summary>
        public static string Sign(byte[] file)
        {
            using var key = ECDsa.Create();
            key.ImportPkcs8PrivateKey(Convert.FromBase64String(PRIVATE_KEY), out var read);
            var signature = key.SignHash(SHA256.HashData(file), DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
            return "SHA256 " + Convert.ToBase64String(signature);
        }

        /// <summary>
        /// A file of size bytes: the ASCII line header + "\n" (a firmware's "&lt;type&gt; &lt;build&gt;",
        /// which the board reads to know what it now runs), then filler derived from the header.
        /// </summary>
        public static byte[] File(string header, int size)
        {
            var head = Encoding.ASCII.GetBytes(header + "\n");
            var seed = SHA256.HashData(head);
            return head.Concat(Enumerable.Range(0, Math.Max(0, size - head.Length)).Select(i => (byte)(seed[i % 32] ^ i))).ToArray();
        }
    }
}
