/*
 * Checks both Rocchio online components against the six-image MPEG-7 fixture. It covers random
 * images per session, better images from relevant and irrelevant feedback, the 014 component's
 * fallback, query movement, synthesized images and error codes. A list's capacity sets how many
 * images a call asks for, so each result list is sized on purpose.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace TaldeRo.RelevanceFeedback.Tests
{
    /// <summary>The online parts "Rocchio" of 001 and 014.</summary>
    public class RocchioTests
    {
        [Theory]
        [InlineData("001")]
        [InlineData("014")]
        public void SessionGivesRandomThenBetterImages(string part)
        {
            var online = new Online(part == "001" ? Online.Rocchio001 : Online.Rocchio014);
            var first = new List<Representation>(3);
            var second = new List<Representation>(3);
            Assert.Equal(0u, online.Component.GetRandomImages(online.Session, first).Code);
            Assert.Equal(0u, online.Component.GetRandomImages(online.Session, second).Code);
            // Two calls of three images must together cover all six images, with no repeats.
            Assert.Equal(6, first.Concat(second).Select(r => r.Identifier).Distinct().Count());
            // A list filled to its capacity asks for as many images again.
            Assert.Equal(0u, online.Component.GetRandomImages(online.Session, first).Code);
            // first already held three images with capacity 3, so three more are appended, giving
            // six.
            Assert.Equal(6, first.Count);

            // The first three images of first plus the three of second form the whole collection.
            var all = first.Take(3).Concat(second).ToList();
            var better = new List<Representation>(2);
            // With Red relevant and Blue irrelevant, both of the two returned images are Red. Each
            // one carries an entry in UserData under the component's Guid.
            Assert.Equal(0u, online.Component.GetBetterImages(online.Session, Online.In(all, "Red"), Online.In(all, "Blue"), better).Code);
            Assert.Equal(new[] { "Red" }, Online.Categories(better));
            Assert.All(better, r => Assert.True(r.UserData.ContainsKey(online.Component.Guid)));

            Assert.Equal(0u, online.Component.CloseSession(online.Session).Code);
            // Closing a session that is already closed gives 4002.
            Assert.Equal(4002u, online.Component.CloseSession(online.Session).Code);
        }

        [Theory]
        [InlineData("001")]
        [InlineData("014")]
        public void ReportsTheErrorsItChecks(string part)
        {
            var guid = part == "001" ? Online.Rocchio001 : Online.Rocchio014;
            var fresh = Layout.Component<Profile.IOnlineComponent>("online", guid);
            int session;
            // Before Initialize, NewSession gives 4000. Initialize with no storage and no offline
            // part gives 4002.
            Assert.Equal(4000u, fresh.NewSession(out session).Code);
            Assert.Equal(4002u, fresh.Initialize(null, null).Code);

            var online = new Online(guid);
            // A second Initialize gives 4001. An unknown session id, or a result list of capacity
            // 0, gives 4002.
            Assert.Equal(4001u, online.Component.Initialize(online.Offline.Storage, online.Offline.Component).Code);
            Assert.Equal(4002u, online.Component.GetRandomImages(online.Session + 1, new List<Representation>(3)).Code);
            Assert.Equal(4002u, online.Component.GetRandomImages(online.Session, new List<Representation>()).Code);
            var none = new List<Representation>();
            // No feedback at all gives 4005. A call that has all images as relevant but no result
            // list gives 4002.
            Assert.Equal(4005u, online.Component.GetBetterImages(online.Session, none, none, new List<Representation>(2)).Code);
            Assert.Equal(4002u, online.Component.GetBetterImages(online.Session, online.All(), none).Code);
            Assert.Equal(0u, online.Component.Terminate().Code);
            // Terminate gives 0 the first time and 4000 the second time.
            Assert.Equal(4000u, online.Component.Terminate().Code);
        }

        [Fact]
        public void Rocchio001GivesNothingForIrrelevantFeedbackAlone()
        {
            var online = new Online(Online.Rocchio001);
            var result = new List<Representation>(2);
            // Irrelevant images alone give 4005 from 001 and leave the result empty.
            Assert.Equal(4005u, online.Component.GetBetterImages(online.Session, new List<Representation>(), Online.In(online.All(), "Blue"), result).Code);
            Assert.Empty(result);
        }

        [Fact]
        public void Rocchio014FallsBackToRandomImagesWithoutRelevantFeedback()
        {
            var online = new Online(Online.Rocchio014);
            var result = new List<Representation>(4);
            // Without relevant images, 014 still returns as many images as the result list's
            // capacity, four here.
            Assert.Equal(0u, online.Component.GetBetterImages(online.Session, new List<Representation>(), Online.In(online.All(), "Blue"), result).Code);
            Assert.Equal(4, result.Count);
        }

        [Fact]
        public void Rocchio014MovesTheQueryMostlyTowardsTheNewRelevantImages()
        {
            var online = new Online(Online.Rocchio014);
            var all = online.All();
            var none = new List<Representation>();
            // The first round makes Red relevant. When the second round marks only Blue, the
            // results must be Blue, so the newest relevant images outweigh the earlier query.
            Assert.Equal(0u, online.Component.GetBetterImages(online.Session, Online.In(all, "Red"), none, new List<Representation>(2)).Code);

            var better = new List<Representation>(2);
            Assert.Equal(0u, online.Component.GetBetterImages(online.Session, Online.In(all, "Blue"), none, better).Code);
            Assert.Equal(new[] { "Blue" }, Online.Categories(better));
        }

        [Fact]
        public void Rocchio014SynthesizesTheQueryAndMidpointsOfRelevantPairs()
        {
            var online = new Online(Online.Rocchio014);
            var all = online.All();
            var relevant = Online.In(all, "Red").Concat(Online.In(all, "Stripes")).ToList();
            var better = new List<Representation>(2);
            var synthesized = new List<Representation>(3);

            // The synthesized list's capacity of three limits how many images come back. They are
            // numbered -1, -2 and -3 in order, and each one carries a bitmap.
            Assert.Equal(0u, online.Component.GetBetterImages(online.Session, relevant, Online.In(all, "Blue"), better, synthesized).Code);
            Assert.Equal(3, synthesized.Count);
            Assert.Equal(new[] { -1, -2, -3 }, synthesized.Select(r => r.Identifier));
            Assert.All(synthesized, r => Assert.NotNull(r.Bitmap));
        }
    }
}
