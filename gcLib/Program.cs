using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace gcLib
{
    /// <summary>
    /// The worker program gc that Prime starts. Arguments: the digit count (0: Q is read from
    /// standard input), the results-to-file flag (1 writes Digits, Q, P1 and P2 to a new file in the
    /// working folder) and the threads per core. Writes "\n"-separated lines to standard output:
    /// ret, then P1 and P2 for a Q read from standard input, or the status for a Q it made itself.
    /// A Q that is not an even number of at least 4 ends it with exit code 1 and the reason on
    /// standard error.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The primes below 8000, for trial division and, the first twelve, as Rabin-Miller bases.
        /// </summary>
        private static readonly int[] SmallPrimes = Enumerable.Range(2, 7998)
            .Where(n => Enumerable.Range(2, (int)Math.Sqrt(n) - 1).All(d => n % d != 0)).ToArray();

        private static int Main(string[] args)
        {
            ulong digits = ulong.Parse(args[0]);
            uint numThreadsPerCore = uint.Parse(args[2]);
            string q = digits == 0 ? Console.In.ReadToEnd() : MakeEvenNumber(digits);

            if (q.Length == 0 || !q.All(char.IsAsciiDigit))
            {
                return Fail("Q must be a number made of the digits 0 to 9.");
            }
            BigInteger number = BigInteger.Parse(q);
            if (!number.IsEven)
            {
                return Fail("Q must be even.");
            }
            if (number < 4)
            {
                return Fail("Q must be at least 4.");
            }

            BigInteger p1 = FindP1(number, numThreadsPerCore);
            int ret = p1 > 0 ? 1 : 0;
            string sp1 = ret > 0 ? p1.ToString() : string.Empty;
            string sp2 = ret > 0 ? (number - p1).ToString() : string.Empty;

            List<string> lines = new List<string> { ret.ToString() };
            if (digits == 0)
            {
                lines.Add(sp1);
                lines.Add(sp2);
            }
            else
            {
                lines.Add("Digits: " + q.Length);
                lines.Add(ret > 0 ? $"P1 length: {sp1.Length}\nP2 length: {sp2.Length}\nSuccess."
                                  : "Goldbach Conjecture is false for the even natural number, Q.");
            }
            if (args[1] == "1")
            {
                lines.Add("Results file: " + WriteResults(q, sp1, sp2));
            }
            Console.Out.Write(string.Join("\n", lines));
            return 0;
        }

        private static int Fail(string message)
        {
            Console.Error.Write(message);
            return 1;
        }

        /// <summary>
        /// A random even number of exactly that many digits, as the window makes it: the first digit
        /// 1 to 9, the last one even, and a one-digit number is 4, 6 or 8.
        /// </summary>
        private static string MakeEvenNumber(ulong digits)
        {
            char[] q = new char[digits];
            for (long i = 0; i < q.LongLength; i++)
            {
                q[i] = (char)('0' + Random.Shared.Next(10));
            }
            q[0] = (char)('0' + Random.Shared.Next(1, 10));
            q[^1] = (char)('0' + 2 * Random.Shared.Next(q.Length == 1 ? 2 : 0, 5));
            return new string(q);
        }

        /// <summary>
        /// The smallest prime P1 up to q / 2 for which q - P1 is prime, or 0 when there is none. The
        /// primes P1 are taken in rising order on numThreadsPerCore threads for each processor.
        /// </summary>
        private static BigInteger FindP1(BigInteger q, uint numThreadsPerCore)
        {
            ParallelOptions options = new ParallelOptions
            {
                MaxDegreeOfParallelism = (int)Math.Min((long)numThreadsPerCore * Environment.ProcessorCount, int.MaxValue)
            };
            BigInteger found = 0;
            object foundLock = new object();
            Parallel.ForEach(PrimesUpTo(q / 2), options, (p1, state) =>
            {
                if (IsPrime(q - p1))
                {
                    lock (foundLock)
                    {
                        if (found == 0 || p1 < found)
                        {
                            found = p1;
                        }
                    }
                    // Break still runs every smaller P1, so the smallest one is found.
                    state.Break();
                }
            });
            return found;
        }

        private static IEnumerable<BigInteger> PrimesUpTo(BigInteger limit)
        {
            for (BigInteger p = 2; p <= limit; p += p == 2 ? 1 : 2)
            {
                if (IsPrime(p))
                {
                    yield return p;
                }
            }
        }

        /// <summary>
        /// Trial division by the small primes, then Rabin-Miller with the first twelve primes as
        /// bases, which is exact below 3.18 * 10^23.
        /// </summary>
        private static bool IsPrime(BigInteger n)
        {
            if (n < 2)
            {
                return false;
            }
            foreach (int p in SmallPrimes)
            {
                if (n == p)
                {
                    return true;
                }
                if (n % p == 0)
                {
                    return false;
                }
            }

            BigInteger d = n - 1;
            int s = 0;
            while (d.IsEven)
            {
                d >>= 1;
                s++;
            }
            foreach (int a in SmallPrimes.Take(12))
            {
                BigInteger x = BigInteger.ModPow(a, d, n);
                if (x.IsOne || x == n - 1)
                {
                    continue;
                }
                bool composite = true;
                for (int r = 1; r < s && composite; r++)
                {
                    x = BigInteger.ModPow(x, 2, n);
                    composite = x != n - 1;
                }
                if (composite)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes Digits, Q, P1 and P2 to a new file in the working folder, in the layout of the
        /// window's Export, and returns its path.
        /// </summary>
        private static string WriteResults(string q, string p1, string p2)
        {
            string path = Path.GetFullPath($"gc_{q.Length}_{DateTime.Now:yyyyMMdd_HHmmss_fff}.txt");
            using (StreamWriter writer = new StreamWriter(new FileStream(path, FileMode.CreateNew)))
            {
                foreach (string[] entry in new[] { new[] { "Digits:", q.Length.ToString() }, new[] { "Q:", q },
                                                   new[] { "P1:", p1 }, new[] { "P2:", p2 } })
                {
                    writer.WriteLine(entry[0]);
                    writer.WriteLine(entry[1]);
                    writer.WriteLine();
                }
            }
            return path;
        }
    }
}
