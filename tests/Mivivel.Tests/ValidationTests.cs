/*
 * Pins the Danish messages and limits of the ValueValidation checks for passwords, the church
 * name, numeric byte fields and pulse count, plus the version strings. Each result carries IsValid
 * and a Message that is empty when the input passes.
 */
using Mivivel.Shared.Validation;
using Mivivel.Shared.VersionInfo;
using Xunit;

namespace Mivivel.Tests
{
    public class ValidationTests
    {
        [Theory]
        [InlineData("", false, "Blank/tom indtastning ikke tilladt.")]
        [InlineData("abcdefghijklm", false, "For mange karaktere i tekst.")]
        [InlineData("Søren", true, "")]
        [InlineData("Søren€", false, "Indeholder ulovlige tegn.")]
        public void PasswordRules(string value, bool valid, string message)
        {
            // A 13-letter password is too long, while the Danish ø passes and the euro sign is
            // rejected as an illegal character.
            var result = ValueValidation.ValidatePassword(value);
            Assert.Equal(valid, result.IsValid);
            Assert.Equal(message, result.Message);
        }

        [Fact]
        public void ChurchNameAllowsTwentyFourBytes()
        {
            // Twenty-four characters pass and twenty-five fail; a null name gets the blank-input
            // message.
            Assert.True(ValueValidation.ValidateConfigurationKirkenavn("Vor Frue Kirke Aarhus 12").IsValid);
            Assert.Equal("For mange karaktere i tekst.", ValueValidation.ValidateConfigurationKirkenavn("Vor Frue Kirke Aarhus 123").Message);
            Assert.Equal("Blank/tom indtastning ikke tilladt.", ValueValidation.ValidateConfigurationKirkenavn(null).Message);
        }

        [Theory]
        [InlineData("", "Blank/tom indtastning ikke tilladt.", "Blank/tom indtastning ikke tilladt.", "Blank/tom indtastning ikke tilladt.")]
        [InlineData("x", "Kun tal er tilladt", "Kun tal er tilladt", "Kun tal er tilladt")]
        [InlineData("256", "Kun tal mellem 0 og 255 er tilladt", "Kun tal mellem 0 og 255 er tilladt", "Kun tal mellem 0 og 255 er tilladt")]
        [InlineData("0", "", "Kun tal mellem 0 og 255 er tilladt", "Mellem 1 og 59 er tilladt.")]
        [InlineData("60", "", "", "Mellem 1 og 59 er tilladt.")]
        [InlineData("59", "", "", "")]
        public void NumberFieldRanges(string value, string message0To255, string message1To255, string message1To59)
        {
            // A value above 255 gets the 0-to-255 message from all three checks, so the byte-range
            // test runs before the narrower 1-to-59 limit; 0 fails only the two checks whose lower
            // bound is 1.
            Assert.Equal(message0To255, ValueValidation.ValidateByteValue0To255Range(value).Message);
            Assert.Equal(message1To255, ValueValidation.ValidateByteValue1To255Range(value).Message);
            Assert.Equal(message1To59, ValueValidation.ValidateByteValue1To59Range(value).Message);
        }

        [Theory]
        [InlineData("0", false)]
        [InlineData("1", true)]
        [InlineData("20", true)]
        [InlineData("21", false)]
        [InlineData(null, true)]
        public void PulseCountIsCheckedAgainstPulseLength(string value, bool valid)
        {
            // Both ends, 1 and the given maximum 20, are accepted, and null passes with an empty
            // message.
            var result = ValueValidation.ValidateByteValue1ToXRange(value, 20);
            Assert.Equal(valid, result.IsValid);
            Assert.Equal(valid ? "" : "Kun tal mellem 1 og Puls Længde er tilladt", result.Message);
        }

        [Fact]
        public void VersionStrings()
        {
            Assert.Equal("Version 13.14", CrossApplicationVersion.Get());
            Assert.Equal("13.14", CrossApplicationVersion.GetShort());
            // GetApplicationVersion keeps only the major number of the 13.14 returned by the other
            // two.
            Assert.Equal("Version 13", CrossApplicationVersion.GetApplicationVersion());
        }
    }
}
