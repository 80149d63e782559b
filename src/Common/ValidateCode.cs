using System;
using System.Security.Cryptography;

namespace EMSPR.Common
{
    /// <summary>
    /// The verification code of the sign-in form.
    /// </summary>
    public class ValidateCode
    {
        /// <summary>
        /// A random code of length digits.
        /// </summary>
        public string CreateValidateCode(int length)
        {
            byte[] bytes = new byte[length];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            char[] code = new char[length];
            for (int i = 0; i < length; i++) code[i] = (char)('0' + bytes[i] % 10);
            return new string(code);
        }
    }
}
