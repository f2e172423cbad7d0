// Stand-in for the maker's utility library, which cannot be had here: XOR obfuscation of text.
using System;
using System.Text;

namespace DrewTechGlobal.ExtLib.Utilities
{
    public static class XORObfuscate
    {
        // XORs each character with the key's bytes in turn; when isBase64 is true the text is Base64-decoded first.
        public static string decrypt(string text, byte[] key, bool isBase64)
        {
            if (isBase64)
                text = Encoding.UTF8.GetString(Convert.FromBase64String(text));
            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
                result.Append((char)(text[i] ^ key[i % key.Length]));
            return result.ToString();
        }
    }
}
