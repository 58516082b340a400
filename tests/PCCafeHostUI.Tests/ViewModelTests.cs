/*
 * Feeds lists into the shared IP and cafe view-models through their static update methods and
 * checks the order and text they show. It also checks how ViewModels.PCCafeIPInfo turns a dotted
 * address into a number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCCafeHostUI.Contexts;
using PCCafeHostUI.ViewModels;
using Xunit;

namespace PCCafeHostUI.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void IPListShowsDottedAddressesEarliestExpiryFirst()
        {
            var entries = new List<PCCafe.PCCafeIPInfo>
            {
                new PCCafe.PCCafeIPInfo { IPStart = 127UL * 16777216 + 1, ExpireTime = new DateTime(2027, 5, 1) },
                new PCCafe.PCCafeIPInfo { IPStart = 192UL * 16777216 + 168 * 65536 + 10 * 256 + 1, ExpireTime = new DateTime(2027, 1, 1) },
            };

            PCCafeIPInfos.UpdateIPInfoList(entries);

            listCafeIP items = PCCafeIPInfos.PCCafeIPInfoInstance.IPList;
            Assert.Equal(new[] { "192.168.10.1", "127.0.0.1" }, items.Select(item => item.IP));
            Assert.Equal(new DateTime(2027, 1, 1), items[0].IPExpireTime);
        }

        [Fact]
        public void CafeListIsSortedByCID()
        {
            var entries = new List<PCCafe.PCCafeInfo>
            {
                new PCCafe.PCCafeInfo { CID = 30, Cafename = "C" },
                new PCCafe.PCCafeInfo { CID = 10, Cafename = "A" },
                new PCCafe.PCCafeInfo { CID = 20, Cafename = "B" },
            };

            PCCafeInfos.UpdateCafeInfoList(entries);

            Assert.Equal(new[] { "A", "B", "C" }, PCCafeInfos.PCCafeInfoInstance.CafeList.Select(item => item.Cafename));
        }

        [Fact]
        public void DottedAddressGivesItsNumberAndMalformedOnesThrow()
        {
            // 0xC0A80A01 holds the octets C0 = 192, A8 = 168, 0A = 10 and 01 = 1, with the first
            // octet highest.
            Assert.Equal(0xC0A80A01u, new ViewModels.PCCafeIPInfo { IP = "192.168.10.1" }.IPBytes);

            // Three parts fail when a fourth is read, and a part above 255 overflows.
            Assert.Throws<IndexOutOfRangeException>(() => new ViewModels.PCCafeIPInfo { IP = "192.168.10" });
            Assert.Throws<OverflowException>(() => new ViewModels.PCCafeIPInfo { IP = "192.168.10.256" });
        }
    }
}
