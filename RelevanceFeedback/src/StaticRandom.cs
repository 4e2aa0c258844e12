/*
 * Shares one Random instance across the program and takes a lock for every call, because Random
 * cannot be used from several threads at once. Each static method forwards to the matching Random
 * method, and the private constructor keeps the class from being created.
 */
using System;
using System.Security.Cryptography;

namespace TaldeRo.RelevanceFeedback
{
    public class StaticRandom
    {
        static Random random = new Random();
        static object myLock = new object();

        private StaticRandom() { }

        public static Int32 Next()
        {
            lock (myLock)
            {
                return random.Next();
            }
        }

        public static Int32 Next(Int32 max)
        {
            lock (myLock)
            {
                return random.Next(max);
            }
        }

        /// <summary>
        /// min is inclusive and max exclusive, as in Random.Next.
        /// </summary>
        public static Int32 Next(Int32 min, Int32 max)
        {
            lock (myLock)
            {
                return random.Next(min, max);
            }
        }

        public static Double NextDouble()
        {
            lock (myLock)
            {
                return random.NextDouble();
            }
        }

        public static void NextBytes(byte[] buffer)
        {
            lock (myLock)
            {
                random.NextBytes(buffer);
            }
        }
    }
}
