using System;
using System.Collections.Generic;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using Xunit;

namespace De.Lantavo.Tests.Model
{
    /// <summary>
    /// Notification entries and the accounting tiers that meter reports sum up.
    /// </summary>
    public class NotificationModelTests
    {
        [Fact]
        public void TiersAreOrderedAndEachBeginsWhereTheOneBeforeOfItsKindEnds()
        {
            var tiers = new List<LantavoAccountingTierEntry>
            {
                new LantavoAccountingTierEntry { IsColor = true, MaximumCoverage = 110 },
                new LantavoAccountingTierEntry { IsColor = false, MaximumCoverage = 600 },
                new LantavoAccountingTierEntry { IsColor = true, MaximumCoverage = 25 },
            };

            LantavoAccountingTierEntry.ConsolidateTiers(tiers);

            Assert.Equal(new[] { 600.0, 25.0, 110.0 }, tiers.Select(x => x.MaximumCoverage));
            Assert.Equal(new[] { 0.0, 0.0, 25.0 }, tiers.Select(x => x.MinimumCoverage));
            Assert.Equal(new[] { 1, 2, 3 }, tiers.Select(x => x.Id));
        }

        [Fact]
        public void AccumulatedTierInfoSumsTheMonthsOfEachTier()
        {
            var coated = new LantavoAccountingTierEntry { Id = 1 };
            var banner = new LantavoAccountingTierEntry { Id = 2 };
            var months = new[]
            {
                new LantavoAccountingTierInfo(coated, 1.5, new DateTime(2020, 1, 3), new DateTime(2020, 1, 30)),
                new LantavoAccountingTierInfo(coated, 2.0, new DateTime(2020, 2, 1), new DateTime(2020, 2, 27)),
                new LantavoAccountingTierInfo(banner, 4.0, new DateTime(2020, 2, 1), new DateTime(2020, 2, 27)),
            };

            var total = LantavoAccountingTierInfo.AccumulateTierInfo(months).ToList();

            Assert.Equal(2, total.Count);
            var coatedTotal = total.Single(x => x.TierEntry == coated);
            Assert.Equal(3.5, coatedTotal.Area);
            Assert.Equal(new DateTime(2020, 1, 3), coatedTotal.StartDate);
            Assert.Equal(new DateTime(2020, 2, 27), coatedTotal.EndDate);
        }

        [Fact]
        public void MeteredNotificationIsDueOneIntervalAfterItWasSent()
        {
            var sent = new DateTime(2020, 1, 31, 8, 0, 0);
            var entry = new LantavoNotificationEntry { EmailSendingInterval = LantavoEmailSendingInterval.Weekly };
            Assert.Equal(new DateTime(2020, 2, 7, 8, 0, 0), entry.NextMeteredEmailSendingTime(sent));

            entry.EmailSendingInterval = LantavoEmailSendingInterval.Monthly;
            Assert.Equal(new DateTime(2020, 2, 29, 8, 0, 0), entry.NextMeteredEmailSendingTime(sent));
        }
    }
}
