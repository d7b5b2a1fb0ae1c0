using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using gcLib;
using Xunit;

namespace gcLib.Tests
{
    /// <summary>
    /// Through Prime as the window calls it. One class, so the tests run one after another: the
    /// Stop test kills every "gc" process.
    /// </summary>
    public class PrimeTests
    {
        private static bool IsPrimeByTrialDivision(BigInteger n)
        {
            if (n < 2)
            {
                return false;
            }
            for (BigInteger d = 2; d * d <= n; d++)
            {
                if (n % d == 0)
                {
                    return false;
                }
            }
            return true;
        }

        [Theory]
        [InlineData("4")]
        [InlineData("98")]
        [InlineData("1000000000000")]
        public void FindGBPair_GivesTwoPrimesThatSumToQ(string q)
        {
            new Prime().GetGBPairUsingRM(q, 0, out string p1, out string p2, out int ret, 2);

            Assert.Equal(1, ret);
            Assert.Equal(BigInteger.Parse(q), BigInteger.Parse(p1) + BigInteger.Parse(p2));
            Assert.True(IsPrimeByTrialDivision(BigInteger.Parse(p1)));
            Assert.True(IsPrimeByTrialDivision(BigInteger.Parse(p2)));
        }

        [Fact]
        public void FindGBPair_WithTheDefaultThousandDigits()
        {
            string q = "7" + new string('3', 998) + "8";

            new Prime().GetGBPairUsingRM(q, 0, out string p1, out string p2, out int ret, 2);

            Assert.Equal(1, ret);
            Assert.True(IsPrimeByTrialDivision(BigInteger.Parse(p1)));
            Assert.Equal(1000, p2.Length);
            Assert.Equal(BigInteger.Parse(q), BigInteger.Parse(p1) + BigInteger.Parse(p2));
        }

        [Theory]
        [InlineData("1001", "even")]
        [InlineData("2", "at least 4")]
        [InlineData("12a4", "digits")]
        public void FindGBPair_RejectsQThatIsNotAnEvenNumberOfAtLeastFour(string q, string message)
        {
            Exception ex = Assert.ThrowsAny<Exception>(() =>
                new Prime().GetGBPairUsingRM(q, 0, out _, out _, out _, 2));

            Assert.Contains(message, ex.Message);
        }

        [Fact]
        public void LargeDigitsWithResultsToFile_WritesAFileThatBrowseReadsBack()
        {
            new Prime().TestGC(30, 1, out string status, out int ret, 2);

            Assert.Equal(1, ret);
            string[] statusLines = status.Split('\n');
            Assert.Equal("Digits: 30", statusLines[0]);
            Assert.Contains("Success.", statusLines);
            string path = statusLines.Last().Substring("Results file: ".Length);
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);

            Assert.Equal(new[] { "Digits:", "30", "", "Q:" }, lines.Take(4));
            BigInteger q = BigInteger.Parse(lines[4]);
            Assert.Equal(30, lines[4].Length);
            Assert.True(q.IsEven);
            Assert.Equal("P1:", lines[6]);
            Assert.Equal("P2:", lines[9]);
            Assert.Equal(q, BigInteger.Parse(lines[7]) + BigInteger.Parse(lines[10]));
        }

        [Fact]
        public void Stop_KillingGCMakesTheCallThrow()
        {
            Task run = Task.Run(() => new Prime().TestGC(20000, 0, out _, out _, 2));
            Stopwatch wait = Stopwatch.StartNew();
            while (Process.GetProcessesByName("gc").Length == 0 && wait.Elapsed.TotalSeconds < 20)
            {
                Thread.Sleep(50);
            }
            Thread.Sleep(500);
            Assert.False(run.IsCompleted);

            foreach (Process process in Process.GetProcessesByName("gc"))
            {
                process.Kill();
            }

            Assert.ThrowsAny<Exception>(() => run.Wait(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void Export_SysInfoHasTheProcessorCount()
        {
            new Prime().GetSysInfo(out string sysInfo);

            Assert.Contains("Processor Count: " + Environment.ProcessorCount, sysInfo.Split('\n'));
        }
    }
}
