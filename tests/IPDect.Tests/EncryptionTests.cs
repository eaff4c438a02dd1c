/*
 * Checks that passwords scramble and unscramble with and without a PARI, that license keys match
 * fixed expected strings, and that the character check reports refused characters in a message
 * box.
 */
using IPDect.EncryptionLibrary;
using Xunit;

namespace IPDect.Tests
{
    public class EncryptionTests
    {
        public EncryptionTests()
        {
            Library.Start();
        }

        [Fact]
        public void PasswordsAreScrambledAndUnscrambled()
        {
            string scrambled = EncryptionHandler.EncryptPassword("sec;ret12");
            // Scrambled text carries a leading "~" and no ";". That marker is why already
            // scrambled text passes through unchanged, and why "~" is refused in passwords.
            Assert.StartsWith("~", scrambled);
            Assert.DoesNotContain(";", scrambled);
            Assert.NotEqual("~sec;ret12", scrambled);
            Assert.Equal("sec;ret12", EncryptionHandler.DecryptPassword(scrambled));
            // Scrambled text is left as it is.
            Assert.Equal(scrambled, EncryptionHandler.EncryptPassword(scrambled));

            // dapcfg.txt passwords are scrambled with the system's PARI.
            string withPari = EncryptionHandler.EncryptPassword(0x1234ABCD, "sec;ret12");
            // Scrambling with a PARI gives different text from the plain form, and only the same
            // PARI gets the password back.
            Assert.NotEqual(scrambled, withPari);
            Assert.Equal("sec;ret12", EncryptionHandler.DecryptPassword(0x1234ABCD, withPari));
        }

        [Fact]
        public void LicenseKeyIsComputedFromItsValues()
        {
            // Values worked out apart from the library: 64 rounds of the mix over 64-bit words.
            Assert.Equal("5ea0762f0dc736a6f26039255c41cbf7", EncryptionHandler.CreateLicense(0x12345678, 4, 6, 100, 2));
            Assert.Equal("d00c0594dddbe797da559ae5c37f1f13", EncryptionHandler.CreateLicense(0x1000001, 0, 8, 50, 0));
        }

        [Fact]
        public void PasswordCharactersOutsideTheScrambledRangeAreRefused()
        {
            // A password with no refused characters returns true without showing any dialog.
            Assert.True(EncryptionHandler.ValidPasswordCharacters(null, "Abc!123}"));
            using (DialogAnswer answer = new DialogAnswer("OK"))
            {
                Assert.False(EncryptionHandler.ValidPasswordCharacters(null, "pass word~~"));
                // Each refused character is listed once, even though "~" appears twice in the
                // password.
                Assert.Equal("followingChars are notAllowed:\n\" \", \"~\"", answer.Prompt);
            }
        }
    }
}
