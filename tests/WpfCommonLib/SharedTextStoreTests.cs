/*
 * Checks that two SharedTextStore instances opened on one name share a slot: TrySet fills it only
 * while it is empty, Read returns state and text, TryClear empties it, and a reader using another
 * key sees it as Empty.
 */
using System;
using WpfCommonLib;
using Xunit;

namespace SecureBrowser.Tests.WpfCommonLib
{
    public class SharedTextStoreTests
    {
        [Fact]
        public void TextRoundTripsAndASetSlotIsNeverOverwritten()
        {
            const string key = "fixed-key";
            // A GUID suffix gives each test its own store name, so no state from another run is
            // seen.
            var name = "SharedTextStoreTests-" + Guid.NewGuid().ToString("N");
            using (var writer = new SharedTextStore(name, key))
            using (var reader = new SharedTextStore(name, key))
            {
                Assert.Equal(SharedTextStore.SharedState.Empty, reader.Read().state);

                Assert.True(writer.TrySet("パスワード:1"));
                // Fails because the slot still holds text; only a clear frees it.
                Assert.False(writer.TrySet("other"));
                Assert.Equal((SharedTextStore.SharedState.Ready, "パスワード:1"), reader.Read());

                Assert.True(reader.TryClear());
                Assert.Equal(SharedTextStore.SharedState.Empty, reader.Read().state);
                Assert.True(writer.TrySet("next"));
                Assert.Equal("next", reader.Read().text);
            }
        }

        [Fact]
        public void EncryptedTextReadWithAnotherKeyIsEmpty()
        {
            var name = "SharedTextStoreTests-" + Guid.NewGuid().ToString("N");
            using (var writer = new SharedTextStore(name, "key-a"))
            using (var reader = new SharedTextStore(name, "key-b"))
            {
                Assert.True(writer.TrySet("secret"));
                // The wrong key gives Empty and an empty string rather than garbled text.
                Assert.Equal((SharedTextStore.SharedState.Empty, string.Empty), reader.Read());
            }
        }
    }
}
