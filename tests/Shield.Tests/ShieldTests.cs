/*
 * xUnit tests that each pair of Shield operations undoes the other. They cover Lock/UnLock across
 * separate instances for every provider, ObjectToString/StringToObject with and without
 * encryption, and CriptLess/DecriptLess with digit-only output. ObjectToString must also reject a
 * type lacking the serializable mark.
 */
using System;
using System.Linq;
using Xunit;

namespace Velvora.Hurdle.NetStandard.Tests
{
    public class ShieldTests
    {
        /// <summary>
        /// Lacks [Serializable], so ObjectToString is expected to refuse it.
        /// </summary>
        private class NotSerializable
        {
        }

        [Theory]
        [InlineData(CryptProvider.Rijndael)]
        [InlineData(CryptProvider.Rc2)]
        [InlineData(CryptProvider.Des)]
        [InlineData(CryptProvider.TripleDes)]
        public void LockedTextIsUnlockedByANewShieldOfTheSameProvider(CryptProvider provider)
        {
            const string text = "Plain text, ç 123";

            // A second, fresh Shield does the unlocking, so the test requires that the provider
            // alone suffices and no per-instance state is needed.
            var locked = new Shield(provider).Lock(text);

            Assert.NotEqual(text, locked);
            Assert.Equal(text, new Shield(provider).UnLock(locked));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ObjectToStringIsTurnedBackByStringToObject(bool shouldBeEncrypted)
        {
            var shield = new Shield(CryptProvider.Rijndael);
            var texts = new[] { "first", "second" };

            var objectString = shield.ObjectToString(texts, shouldBeEncrypted);

            Assert.Equal(shouldBeEncrypted, objectString.StartsWith("\u222b"));
            Assert.Equal(texts, shield.StringToObject(objectString));
        }

        [Fact]
        public void ObjectToStringRefusesAnObjectThatIsNotSerializable()
        {
            // Assert.Throws matches the exact Exception type, not a subclass.
            var ex = Assert.Throws<Exception>(() =>
                new Shield(CryptProvider.Rijndael).ObjectToString(new NotSerializable(), false));

            Assert.Equal("The passed object must be marked as serializable", ex.Message);
        }

        [Theory]
        [InlineData("Light text!")]
        [InlineData("")]
        public void CriptLessGivesDigitsThatDecriptLessTurnsBack(string text)
        {
            var shield = new Shield(CryptProvider.Rijndael);

            var encoded = shield.CriptLess(text);

            // All is true on an empty sequence, so the empty-string case tests only the round
            // trip.
            Assert.True(encoded.All(char.IsDigit));
            Assert.Equal(text, shield.DecriptLess(encoded));
        }
    }
}
