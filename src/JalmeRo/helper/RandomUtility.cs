using System;
using System.Security.Cryptography;
using System.Text;

namespace JalmeRo.helper
{
    class RandomUtility
    {
        private RNGCryptoServiceProvider randomGenerator = new RNGCryptoServiceProvider();
        private byte[] randomBytes = new byte[4];

        /// <summary>
        /// Characters come from the 36 digits and lowercase letters; a length of zero or less gives
        /// an empty string.
        /// </summary>
        public string GenRandom(int length)
        {
            StringBuilder result = new StringBuilder();
            char[] char_set = "0123456789abcdefghijklmnopqrstuvwxyz".ToCharArray();
            for (int i = 0; i < length; i++)
            {
                // Passing 35 makes Next reduce modulo 36, so every index from 0 to 35 can come
                // out.
                result.Append(char_set[Next(char_set.Length - 1)]);
            }
            return result.ToString();
        }

        /// <summary>
        ///Returns a nonnegative random number.
        /// </summary>
        private int Next()
        {
            this.randomGenerator.GetBytes(this.randomBytes);
            int value = BitConverter.ToInt32(randomBytes, 0);
            if (value < 0) value = -value;
            return value;
        }

        /// <summary>
        /// Returns a nonnegative random number less than or equal to the specified maximum.
        /// </summary>
        private int Next(int max)
        {
            this.randomGenerator.GetBytes(this.randomBytes);
            int value = BitConverter.ToInt32(randomBytes, 0);
            // The remainder lies between -max and max, so negating gives 0 to max; max must be at
            // least 0, since -1 would divide by zero.
            value = value % (max + 1);
            if (value < 0) value = -value;
            return value;
        }

        /// <summary>
        /// Returns a random number within a specified range.
        /// </summary>
        private int Next(int min, int max)
        {
            return Next(max - min) + min;
        }
    }
}
