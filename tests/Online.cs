/*
 * Joins an online component, chosen from bin/online by Guid, to a newly built MPEG-7 offline part
 * and opens one session; the Rocchio and interface tests use it as a shared fixture. All() asks
 * that session for every image of the collection, and the static helpers filter or summarize a
 * list by each image's single category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback.Tests
{
    /// <summary>An online part on FileSystem and the MPEG-7 offline part with a built collection, as RunProfile joins them.</summary>
    class Online
    {
        public static readonly Guid Rocchio001 = new Guid("{F9E31902-B897-4E53-883A-C9F952B412F4}");
        /// <summary>
        /// Each of the two Guids must match exactly one component in bin/online.
        /// </summary>
        public static readonly Guid Rocchio014 = new Guid(0xBF2A77CB, 0xC2E2, 0x4120, 0x95, 0xB9, 0xE4, 0x8D, 0xDF, 0x81, 0x5E, 0x2F);

        public readonly Offline Offline = new Offline("MPEG-7");
        public readonly IOnlineComponent Component;
        public int Session;

        public Online(Guid guid)
        {
            Assert.Equal(0u, Offline.Build("MForm", Collection.Make()).Code);
            Component = Layout.Component<IOnlineComponent>("online", guid);
            Assert.Equal(0u, Component.Initialize(Offline.Storage, Offline.Component).Code);
            // The session id is kept in Session for every later call of the same test.
            Assert.Equal(0u, Component.NewSession(out Session).Code);
        }

        /// <summary>Every image of the collection, as random images of one call.</summary>
        public List<Representation> All()
        {
            var all = new List<Representation>(Offline.Component.ImageCount);
            // The list's capacity, set to ImageCount, is how many images the call returns, so one
            // call yields the whole collection.
            Assert.Equal(0u, Component.GetRandomImages(Session, all).Code);
            return all;
        }

        public static List<Representation> In(List<Representation> images, string category)
        {
            // Single throws if an image has more or fewer than one category, so these helpers
            // assume one category per image.
            return images.Where(r => r.Categories.Single().Name == category).ToList();
        }

        public static string[] Categories(List<Representation> images)
        {
            return images.Select(r => r.Categories.Single().Name).Distinct().ToArray();
        }
    }
}
