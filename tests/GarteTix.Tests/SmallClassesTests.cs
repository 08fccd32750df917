using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using GarteTix;
using Xunit;

namespace GarteTix.Tests
{
    public class SmallClassesTests
    {
        // the key the models use (32 × '1') and a 24-byte key as the export windows use
        private static readonly byte[] modelKey = Enumerable.Repeat((byte)49, 32).ToArray();
        private static readonly byte[] otherKey = System.Text.Encoding.ASCII.GetBytes("ABCDEFGHIJKLMNOPQRSTUVWX");

        [Fact]
        public void EncryptedOwnerStringDecryptsToItsParts()
        {
            string cipher = Encryption.SimpleEncrypt("CODE-1.MACHINE-7..", modelKey, modelKey, null);

            Assert.NotEqual("CODE-1.MACHINE-7..", cipher);
            Assert.Equal(new[] { "CODE-1", "MACHINE-7", "", "" }, Encryption.SimpleDecrypt(cipher, modelKey, modelKey, 0).Split('.'));
            Assert.Equal("CODE-1.MACHINE-7..", Encryption.SimpleDecrypt(cipher, modelKey, modelKey, CipherMode.CBC));
        }

        [Fact]
        public void DecryptRejectsTextThatIsNotBase64()
        {
            Assert.Throws<FormatException>(() => Encryption.SimpleDecrypt("free model", modelKey, modelKey, 0));
        }

        [Fact]
        public void DecryptRejectsTextWrittenWithAnotherKey()
        {
            string cipher = Encryption.SimpleEncrypt("CODE-1.MACHINE-7", otherKey, otherKey, null);

            Assert.ThrowsAny<CryptographicException>(() => Encryption.SimpleDecrypt(cipher, modelKey, modelKey, 0));
        }

        [Fact]
        public void CustomComparerOrdersSampleNamesByTheComparison()
        {
            // numbers in names by value: shorter name first, then by characters
            Comparison<string> natural = (a, b) => a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
            var names = new List<string> { "S10", "S2", "S1", "S20" };

            Assert.Equal(new[] { "S1", "S2", "S10", "S20" }, names.OrderBy(n => n, new CustomComparer<string>(natural)));
            Assert.Equal(new[] { "S20", "S10", "S2", "S1" }, names.OrderByDescending(n => n, new CustomComparer<string>(natural)));
        }

        [Fact]
        public void FormulaFollowsPrecedenceAndBrackets()
        {
            var som = new ShuntingYardSimpleMath();

            // ( 1 + 2 ) * 3 - 8 / 2 ^ 2 = 9 - 2
            Assert.Equal(7.0, som.Execute("( 1 + 2 ) * 3 - 8 / 2 ^ 2".Split(' ').ToList(), null), 10);
            // SQRT(9) + LOG(100) - 2, as SY_Prepare writes it
            Assert.Equal(3.0, som.Execute("2 r ( 9 ) + 10 g ( 100 ) - 2".Split(' ').ToList(), null), 10);
            // a leading minus is a sign
            Assert.Equal(-4.0, som.Execute("- 2 * 2".Split(' ').ToList(), null), 10);
        }

        [Fact]
        public void FormulaWithUnknownNameThrows()
        {
            Assert.ThrowsAny<Exception>(() => new ShuntingYardSimpleMath().Execute("2 * fat".Split(' ').ToList(), null));
        }

        [Fact]
        public void CrossValidationGroupPredictsItsHeldOutSamples()
        {
            // y = 2·x1 − x2 on eight samples with two variables; group 1 of 2 holds out the last four
            double[][] x = { new[] { 1.0, 0.5 }, new[] { 2.0, 1.5 }, new[] { 3.0, 0.0 }, new[] { 4.0, 2.0 },
                             new[] { 5.0, 1.0 }, new[] { 6.0, 3.0 }, new[] { 7.0, 0.5 }, new[] { 8.0, 2.5 } };
            var samples = new List<CVSample>();
            for (int i = 0; i < x.Length; i++)
            {
                // CVSample's field initialisers read MainWindow's sizes (a WPF type), so the test
                // creates it without them and sets what Run reads.
                var sample = (CVSample)FormatterServices.GetUninitializedObject(typeof(CVSample));
                sample.Name = "S" + (i + 1);
                sample.Position = i + 1;
                sample.Inn = x[i];
                sample.Out = 2 * x[i][0] - x[i][1];
                samples.Add(sample);
            }
            var results = new double[2, 2];
            var predictions = new double[8, 2];
            var bs = new double[2, 2, 2];

            new PrepareCVClass().Run(2, 2, 8, samples, null, 2, 0, 0, null, null, null, null, null, 1,
                results, predictions, false, bs, 1, 2, 8);

            for (int i = 4; i < 8; i++)
            {
                Assert.Equal(samples[i].Out, predictions[i, 1], 6);
                Assert.Equal(samples[i].Out, samples[i].Pre, 6);
            }
            Assert.Equal(0.0, results[1, 1], 6);
            Assert.Equal(2.0, bs[1, 1, 0], 6);
            Assert.Equal(-1.0, bs[1, 1, 1], 6);
            Assert.Equal(0.0, predictions[0, 1]);
            // the first held-out sample has no earlier held-out sample and no calibration sample
            // with a higher position to be near to
            Assert.Equal(10000.0, samples[4].nH);
            Assert.Equal("", samples[4].neighbor);
        }
    }
}
