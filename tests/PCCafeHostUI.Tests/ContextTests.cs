/*
 * Exercises PCCafe's list handling, the events raised when a cafe or IP entry is selected, the
 * packed decimal form of an entry's expiry, and AppUtil's SHA-256 and AES helpers. Each assertion
 * follows from a value built in the same test, so the tests do not depend on one another.
 */
using System;
using System.Collections.Generic;
using PCCafeHostUI.Contexts;
using PCCafeHostUI.Util;
using Xunit;

namespace PCCafeHostUI.Tests
{
    /// <summary>
    /// Each test uses its own PCCafe: the shared one reaches the view-models, and through them WPF.
    /// </summary>
    public class ContextTests
    {
        /// <summary>
        /// Every entry expires at midnight on the given day of January 2027, so the day number is
        /// enough to tell entries apart by expiry.
        /// </summary>
        static PCCafe.PCCafeIPInfo Entry(ulong start, ulong end, ulong cidr, int day)
        {
            return new PCCafe.PCCafeIPInfo { IPStart = start, IPEnd = end, CIDR = cidr, ExpireTime = new DateTime(2027, 1, day) };
        }

        [Fact]
        public void ListsReplaceMatchingEntriesInPlaceAndFindSingleAddresses()
        {
            PCCafe cafe = new PCCafe();
            cafe.AddCafe(new PCCafe.PCCafeInfo { CID = 1, Cafename = "A" });
            cafe.AddCafe(new PCCafe.PCCafeInfo { CID = 2, Cafename = "B" });
            // A cafe whose CID is already listed takes over that slot: "A2" replaces "A" ahead of
            // "B", and the list keeps two entries.
            cafe.AddCafe(new PCCafe.PCCafeInfo { CID = 1, Cafename = "A2" });
            Assert.Equal(new[] { "A2", "B" }, cafe.CafeList.ConvertAll(info => info.Cafename));

            const ulong local = 127UL * 16777216 + 1;
            cafe.AddCafeIP(Entry(local, local + 9, 0xFFFFFF00, 1));
            // The first entry differs from this one in end and mask, so this one is added; the
            // next differs only in expiry and replaces it, which leaves a count of 2 with day 3 at
            // index 1.
            cafe.AddCafeIP(Entry(local, local, 0xFFFFFFFF, 2));
            cafe.AddCafeIP(Entry(local, local, 0xFFFFFFFF, 3));
            Assert.Equal(2, cafe.CafeIPList.Count);
            Assert.Equal(new DateTime(2027, 1, 3), cafe.CafeIPList[1].ExpireTime);

            // local resolves to index 1, not to entry 0, whose range local..local+9 also spans it;
            // local+1 finds nothing although it lies in that range, so this lookup does not match
            // by range.
            Assert.Equal(1, cafe.FindCafeIPIdx(local));
            Assert.Equal(-1, cafe.FindCafeIPIdx(local + 1));
        }

        [Fact]
        public void SelectionHandlersGetOnlyTheNewSelection()
        {
            PCCafe cafe = new PCCafe();
            List<PCCafe.PCCafeIPInfo> ipSeen = null;
            List<PCCafe.PCCafeInfo> cafeSeen = null;
            cafe.AddEventHandlerForPCCafeIPList((sender, e) => ipSeen = ((PCCafe.CafeIPListUpdateEventArgs)e).list);
            cafe.AddEventHandlerForPCCafeList((sender, e) => cafeSeen = ((PCCafe.CafeListUpdateEventArgs)e).list);
            cafe.AddCafeIP(Entry(1, 1, 0xFFFFFFFF, 1));
            PCCafe.PCCafeIPInfo selected = Entry(2, 2, 0xFFFFFFFF, 2);
            cafe.AddCafeIP(selected);

            // The handler receives a list holding only the selected entry, not the whole two-entry
            // CafeIPList, and an empty list after null; CurrentCafe behaves the same way even for
            // a cafe that was never added.
            cafe.CurrentIP = selected;
            Assert.Equal(new[] { selected }, ipSeen);
            cafe.CurrentIP = null;
            Assert.Empty(ipSeen);

            PCCafe.PCCafeInfo current = new PCCafe.PCCafeInfo { CID = 7 };
            cafe.CurrentCafe = current;
            Assert.Equal(new[] { current }, cafeSeen);
            cafe.CurrentCafe = null;
            Assert.Empty(cafeSeen);
        }

        [Fact]
        public void ExpiryPacksIntoDecimalFieldsAndBack()
        {
            // The packed form is two-digit year, month, day, hour, minute and second, then
            // three-digit milliseconds: 25 03 07 14 05 09 250 gives 250307140509250, and unpacking
            // turns 25 back into 2025.
            DateTime expiry = new DateTime(2025, 3, 7, 14, 5, 9, 250);
            PCCafe.PCCafeIPInfo entry = new PCCafe.PCCafeIPInfo { ExpireTime = expiry };
            Assert.Equal(250307140509250UL, entry.ulExpireTime);

            PCCafe.PCCafeIPInfo back = new PCCafe.PCCafeIPInfo { ulExpireTime = 250307140509250UL };
            Assert.Equal(expiry, back.ExpireTime);

            // A month field of 00 gives no valid date, so the setter throws rather than storing a
            // value.
            Assert.ThrowsAny<ArgumentException>(() => new PCCafe.PCCafeIPInfo { ulExpireTime = 250007140509250UL });
        }

        [Fact]
        public void HashAndAesGiveKnownAndReversibleResults()
        {
            // The expected value is the SHA-256 digest of "abc" as 64 lowercase hex characters.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", AppUtil.ComputeSha256Hash("abc"));

            // Korean text checks that non-ASCII characters survive the encrypt and decrypt round
            // trip.
            string encrypted = AppUtil.ComputeAES256Encrypt("key", "로그인 정보 123");
            Assert.NotEqual("로그인 정보 123", encrypted);
            Assert.Equal("로그인 정보 123", AppUtil.ComputeAES256Decrypt("key", encrypted));

            // Each message gets its own IV, so the same text never encrypts the same way twice.
            string again = AppUtil.ComputeAES256Encrypt("key", "로그인 정보 123");
            Assert.NotEqual(encrypted, again);
            Assert.Equal("로그인 정보 123", AppUtil.ComputeAES256Decrypt("key", again));
        }
    }
}
