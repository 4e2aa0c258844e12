/*
 * Implements a Rocchio-style relevance feedback component that keeps per-session search state and
 * delegates image access, nearest-neighbour search, distance measurement and image synthesis to
 * the offline component passed to Initialize. Initialize must succeed before any session call, and
 * NewSession must supply the identifier that the later calls use to find their Session in the
 * hashtable. GetRandomImages serves a first round of images without repeating any until the
 * session's pool runs short. GetBetterImages merges the user's feedback into the session
 * histories, moves the session's query point towards the mean of the relevant examples, and
 * returns the nearest images. When asked, it also returns synthesized images built from the query
 * point and from midpoints of pairs of relevant examples.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using System.Windows.Forms;

namespace TaldeRo
{
    namespace RelevanceFeedback
    {
        /// <summary>
        /// The Rocchio profile component class, that gets inserted into the RF component at runtime.
        /// </summary>
        public class Rocchio : Profile.IOnlineComponent, Profile.IGenericComponent
        {
            /// <summary>
            /// Contains all information for the Rocchio algorithm regarding a session.
            /// </summary>
            private class Session
            {
                /// <summary>
                /// The session's identifier.
                /// </summary>
                public int m_identifier;

                /// <summary>
                /// The session's latest iteration.
                /// </summary>
                public int m_iteration;

                /// <summary>
                /// The profile session's query point.
                /// </summary>
                public float[] m_queryPoint;

                /// <summary>
                /// All image identifiers that that have been selected as random images
                /// so far.
                /// </summary>
                public List<int> m_randomIdentifiers;

                /// <summary>
                /// Remembers all relevant feedback so far.
                /// </summary>
                public List<Representation> m_relevantHistory;

                /// <summary>
                /// Remembers all irrelevant feedback so far.
                /// </summary>
                public List<Representation> m_irrelevantHistory;

                /// <summary>
                /// Constructor.
                /// </summary>
                /// <param name="identifier">The session's identifier</param>
                public Session(int identifier)
                {
                    m_identifier = identifier;
                    m_iteration = 0;
                    // Stays null until the first call to GetBetterImages that includes relevant
                    // feedback, and GetBetterImages uses that null to choose between building a
                    // fresh query point and blending into an existing one.
                    m_queryPoint = null;
                    m_randomIdentifiers = new List<int>();
                    m_relevantHistory = new List<Representation>();
                    m_irrelevantHistory = new List<Representation>();
                }
            }

            /// <summary>
            /// A flag that says whether the Rocchio profile component is between an Initialize
            /// and a Terminate call.
            /// 
            /// Initialized to false by default.
            /// </summary>
            private bool m_initialized;

            /// <summary>
            /// Holds the unique identifier of this component class.
            /// </summary>
            private Guid m_guid;

            /// <summary>
            /// Holds the handle of this assembly.
            /// </summary>
            private Assembly m_assembly;

            /// <summary>
            /// The online update rate.
            /// </summary>
            private const float m_alpha = 0.1f;

            /// <summary>
            /// The negative weighting.
            /// </summary>
            private const float m_beta = 1.0f;

            /// <summary>
            /// An internal success object that is ready at any time.
            /// </summary>
            private IError m_success;

            /// <summary>
            /// Set by Initialize and used for image counts, representations, nearest-neighbour
            /// search, distances and synthesis.
            /// </summary>
            private Profile.IOfflineComponent m_offlineComponent;

            /// <summary>
            /// Set by Initialize and held here, but no method below reads it.
            /// </summary>
            private Profile.IStorageComponent m_storageComponent;

            /// <summary>
            /// Worker data structures for accelerated access.
            /// </summary>
            private Hashtable m_sessions;
            /// <summary>
            /// Next session identifier to hand out; it only grows, so a closed session's identifier
            /// is never handed out again.
            /// </summary>
            private int m_sessionnext;

            /// <summary>
            /// Constructor.
            /// </summary>
            public Rocchio()
            {
                m_initialized = false;
                // Fixed identifier returned by the Guid property and used by GetBetterImages as
                // the key under which it stores distances in a representation's UserData.
                m_guid = new Guid(0xBF2A77CB, 0xC2E2, 0x4120, 0x95, 0xB9, 0xE4, 0x8D, 0xDF, 0x81, 0x5E, 0x2F);
                m_assembly = Assembly.GetExecutingAssembly();
                m_success = new Success();
                m_sessions = new Hashtable();
                m_sessionnext = 0;
            }

            /// <summary>
            /// Gets this component class's unique identifier.
            /// </summary>
            public Guid Guid
            {
                get
                {
                    return m_guid;
                }
            }

            /// <summary>
            /// Gets this component class's assembly handle.
            /// </summary>
            public Assembly Assembly
            {
                get
                {
                    return m_assembly;
                }
            }

            /// <summary>
            /// Generates a string representation of this object.
            /// </summary>
            /// <returns>A string representation of this object.</returns>
            public override string ToString()
            {
                return "Rocchio";
            }

            /// <summary>
            /// Initialize the Rocchio profile component.
            /// </summary>
            /// <param name="storageComponent">The storage component delegate.</param>
            /// <param name="offlineComponent">The chained offline component delegate.</param>
            /// <returns>An error object. Contains RocchioError.InvalidParameter if one of the parameters is a null reference
            /// or RocchioError.AlreadyInitialized if the RF component has already been intialized with this method.
            /// Success otherwise.</returns>
            public IError Initialize(Profile.IStorageComponent storageComponent, Profile.IOfflineComponent offlineComponent)
            {
                if (storageComponent == null || offlineComponent == null)
                {
                    return new RocchioError(RocchioError.InvalidParameter);
                }

                // The null check comes first, so null arguments return InvalidParameter even when
                // the component is already initialized.
                if (m_initialized)
                {
                    return new RocchioError(RocchioError.AlreadyInitialized);
                }

                m_offlineComponent = offlineComponent;
                m_storageComponent = storageComponent;

                // The flag is set only after both delegates are stored, so every method that
                // checks it can use them.
                m_initialized = true;

                return m_success;
            }

            /// <summary>
            /// Terminates the Rocchio profile component.
            /// </summary>
            /// <returns>An error object. Contains RocchioError.NotYetInitialized if the RF component has not been intialized with Initialize.
            /// Success otherwise.</returns>
            public IError Terminate()
            {
                if (!m_initialized)
                {
                    return new RocchioError(RocchioError.NotYetInitialized);
                }

                // Only the flag is cleared; the stored components and any open sessions remain in
                // their fields.
                m_initialized = false;

                return m_success;
            }

            /// <summary>
            /// Adds nothing to the supplied menu lists and always reports success.
            /// </summary>
            public IError GetMenuItems(params List<ToolStripMenuItem>[] menuitemLists)
            {
                return m_success;
            }

            public IError NewSession(out int sessionId)
            {
                // Callers get -1 whenever no session was created.
                sessionId = -1;

                if (!m_initialized)
                {
                    return new RocchioError(RocchioError.NotYetInitialized);
                }

                // Post-increment hands out 0, 1, 2, … in order, with the counter advanced before
                // the session is stored.
                sessionId = m_sessionnext++;
                m_sessions.Add(sessionId, new Session(sessionId));

                return m_success;
            }

            public IError CloseSession(int sessionId)
            {
                if (!m_initialized)
                {
                    return new RocchioError(RocchioError.NotYetInitialized);
                }

                // An unknown or already closed identifier returns InvalidParameter rather than
                // being ignored.
                if (!m_sessions.Contains(sessionId))
                {
                    return new RocchioError(RocchioError.InvalidParameter);
                }

                // Discards the session's query point and histories; the identifier cannot be
                // opened again.
                m_sessions.Remove(sessionId);

                return m_success;
            }

            public IError GetRandomImages(int sessionId, List<Representation> resultList)
            {
                if (!m_initialized)
                {
                    return new RocchioError(RocchioError.NotYetInitialized);
                }

                // The list's Capacity is read as the number of images requested, so a list created
                // with no capacity is rejected.
                if (!m_sessions.Contains(sessionId) || resultList.Capacity == 0)
                {
                    return new RocchioError(RocchioError.InvalidParameter);
                }

                Int32 imageCount = m_offlineComponent.ImageCount;

                // The request is clamped to the collection size, e.g. a capacity of 50 with 20
                // images becomes 20; with zero images the capacity drops to 0 and the call adds
                // nothing.
                if (resultList.Capacity > imageCount)
                {
                    resultList.Capacity = imageCount;
                }

                Session currentSession = (Session)m_sessions[sessionId];

                // If too few unused identifiers remain, the history is cleared so earlier picks
                // may repeat. For example, with 100 images, 95 already used and 10 requested, 5 <
                // 10 forces a clear. Afterwards at least as many unused identifiers exist as picks
                // requested.
                if (imageCount - currentSession.m_randomIdentifiers.Count < resultList.Capacity)
                {
                    currentSession.m_randomIdentifiers.Clear();
                }

                IError result;
                Representation representation = null;
                // The count is read once: each Add to a full list grows its Capacity.
                for (UInt32 i = 0, count = (UInt32)resultList.Capacity; i < count; i++)
                {
                    Int32 identifier = 0;
                    Boolean okay = false;
                    // Rejection sampling: each candidate is compared by a linear scan against
                    // every identifier this session has already picked, and it is redrawn until it
                    // is new.
                    while (!okay)
                    {
                        identifier = StaticRandom.Next(imageCount);

                        okay = true;
                        foreach (Int32 oldIdentifier in currentSession.m_randomIdentifiers)
                        {
                            if (oldIdentifier == identifier)
                            {
                                okay = false;
                                break;
                            }
                        }
                    }

                    // The identifier is recorded before its representation is fetched, so it
                    // counts as used even if the fetch below fails.
                    currentSession.m_randomIdentifiers.Add(identifier);

                    // add representation
                    result = m_offlineComponent.GetImageRepresentation(identifier, out representation);
                    // The first failing fetch is returned at once, and any representations already
                    // added stay in resultList.
                    if (result.Code != 0)
                    {
                        return result;
                    }

                    resultList.Add(representation);
                }

                return m_success;
            }

            public IError GetBetterImages(int sessionId, List<Representation> relevantList, List<Representation> irrelevantList, params List<Representation>[] resultLists)
            {
                if (!m_initialized)
                {
                    return new RocchioError(RocchioError.NotYetInitialized);
                }

                if (!m_sessions.Contains(sessionId) || (null == resultLists))
                {
                    return new RocchioError(RocchioError.InvalidParameter);
                }

                if (0 == resultLists.Length)
                {
                    return new RocchioError(RocchioError.InvalidParameter);
                }

                // An empty round of feedback returns before the iteration counter is advanced, so
                // it leaves no trace in the session.
                if (relevantList.Count + irrelevantList.Count == 0)
                {
                    return new RocchioError(RocchioError.NoFeedback);
                }

                Session currentSession = (Session)m_sessions[sessionId];
                // Counts feedback rounds for this session; the random fallback below resets it to
                // 0.
                currentSession.m_iteration++;

                Int32 featureCount = m_offlineComponent.FeatureCount;

                // Add any new positive examples to the relevant history.
                foreach (Representation newRelevant in relevantList)
                {
                    // A new relevant example goes into the relevant history once and leaves the
                    // irrelevant history, so a user may reclassify an image between rounds.
                    if (!currentSession.m_relevantHistory.Contains(newRelevant))
                    {
                        currentSession.m_relevantHistory.Add(newRelevant);
                    }
                    currentSession.m_irrelevantHistory.Remove(newRelevant);
                }

                // Add any new negative examples to the irrelevant history.
                foreach (Representation newIrrelevant in irrelevantList)
                {
                    if (!currentSession.m_irrelevantHistory.Contains(newIrrelevant))
                    {
                        currentSession.m_irrelevantHistory.Add(newIrrelevant);
                    }
                    // Because the irrelevant loop runs second, a representation present in both
                    // incoming lists ends up only in the irrelevant history.
                    currentSession.m_relevantHistory.Remove(newIrrelevant);
                }

                // Update the query point.
                float[] oldQueryPoint = currentSession.m_queryPoint;
                // No query point yet means this is the first round that can produce one.
                if (currentSession.m_queryPoint == null)
                {
                    if (relevantList.Count == 0)
                    {
                        // With only negative feedback there is nothing to centre on, so the round
                        // restarts as a random search. The histories updated above are kept, and
                        // any second result list is left untouched.
                        currentSession.m_iteration = 0;
                        // we have to do a random search
                        return GetRandomImages(sessionId, resultLists[0]);
                    }
                    else
                    {
                        // create a complete new query point
                        currentSession.m_queryPoint = new float[featureCount];
                        // The new query point is the plain per-feature mean of this round's
                        // relevant examples; e.g. features [1,3] and [3,5] give [2,4].
                        for (Int32 i = 0; i < featureCount; i++)
                        {
                            float mean = 0;
                            foreach (Representation rel in relevantList)
                            {
                                mean += rel.Features[i];
                            }
                            currentSession.m_queryPoint[i] = mean / relevantList.Count;
                        }
                    }
                }
                else
                {
                    // A round with only irrelevant examples leaves an existing query point
                    // unchanged here.
                    if (relevantList.Count > 0)
                    {
                        for (Int32 i = 0; i < featureCount; i++)
                        {
                            float mean = 0;
                            foreach (Representation rel in relevantList)
                            {
                                mean += rel.Features[i];
                            }
                            // Exponential blend in place: with m_alpha 0.1, an old value 2 and a
                            // relevant mean 4 give 0.1·2 + 0.9·4 = 3.8, so new feedback dominates.
                            currentSession.m_queryPoint[i] = m_alpha * (currentSession.m_queryPoint[i])
                                + (1.0f - m_alpha) * (mean / relevantList.Count);
                        }
                    }
                }

                if (irrelevantList.Count > 0)
                {
                    for (Int32 i = 0; i < featureCount; i++)
                    {
                        float mean = 0;
                        foreach (Representation irrel in irrelevantList)
                        {
                            mean += irrel.Features[i];
                        }
                        currentSession.m_queryPoint[i] = 1.0f * currentSession.m_queryPoint[i] + 0.0f * (mean / irrelevantList.Count);
                    }
                }

                // Search the k nearest images.
                List<ImageDistance> nearestImages = new List<ImageDistance>(resultLists[0].Capacity);
                // The result list's capacity is passed on as the initial capacity of the list
                // GetNearestImages fills; the current query point is the search centre.
                IError result = m_offlineComponent.GetNearestImages(currentSession.m_queryPoint, nearestImages);
                if (result.Code != 0)
                {
                    return result;
                }

                Representation rep;
                foreach (ImageDistance id in nearestImages)
                {
                    // Images the user has already judged are returned as the same representation
                    // objects stored in the histories, matched by identifier, so the distance
                    // written below also lands on those history entries.
                    rep = currentSession.m_relevantHistory.Find(Representation.EqualsID(id.Identifier));
                    if (null == rep)
                    {
                        rep = currentSession.m_irrelevantHistory.Find(Representation.EqualsID(id.Identifier));
                        if (null == rep)
                        {
                            result = m_offlineComponent.GetImageRepresentation(id.Identifier, out rep);
                            if (result.Code != 0)
                            {
                                return result;
                            }
                        }
                    }

                    // The distance is stored under this component's Guid so that values from other
                    // components in the same UserData stay separate.
                    rep.UserData[m_guid] = id.Distance;
                    resultLists[0].Add(rep);
                }

                // return the synthesized query point if wished.
                if ((resultLists.Length == 1) || (relevantList.Count <= 1))
                {
                    // Synthesized images are produced only when a second result list was passed
                    // and this round has at least two relevant examples.
                    return m_success;
                }

                // As with the first list, the second list's Capacity is the number of synthesized
                // images wanted, so zero is rejected.
                if (resultLists[1].Capacity == 0)
                {
                    return new RocchioError(RocchioError.InvalidParameter);
                }

                float[] features = new float[featureCount];
                // BlockCopy counts bytes, hence featureCount times sizeof(float). The copy keeps
                // the synthesized representation from sharing the session's array, which later
                // rounds change in place.
                Buffer.BlockCopy(currentSession.m_queryPoint, 0, features, 0, featureCount * sizeof(float));
                Int32 identifier;
                System.Drawing.Bitmap bitmap;
                // Failure to synthesize the query point image ends the call with that error,
                // unlike the pairwise candidates below, which are skipped.
                result = m_offlineComponent.SynthesizeImage(features, out identifier, out bitmap);
                if (result.Code != 0)
                {
                    return result;
                }

                // Synthesized images start with no categories.
                resultLists[1].Add(new Representation(identifier, bitmap, new List<Category>(), features));

                // Try some other synthesized query points, based on the average of two rel images.
                if (relevantList.Count <= 2)
                {
                    // With exactly two relevant examples, only the query point image is produced.
                    return m_success;
                }

                float[] irrelevantMean = new float[featureCount];

                if (irrelevantList.Count > 0)
                {
                    for (int i = 0; i < irrelevantList.Count; ++i)
                    {
                        for (int j = 0; j < featureCount; ++j)
                        {
                            irrelevantMean[j] += irrelevantList[i].Features[j];
                        }
                    }

                    for (int i = 0; i < featureCount; ++i)
                    {
                        irrelevantMean[i] /= irrelevantList.Count;
                    }
                }

                // Every unordered pair of relevant examples is tried once; e.g. four examples give
                // six pairs, (0,1), (0,2), (0,3), (1,2), (1,3), (2,3), in that order.
                for (int i = 0; i < relevantList.Count; ++i)
                {
                    for (int j = i + 1; j < relevantList.Count; ++j)
                    {
                        // Checked before each pair, so generation stops as soon as the second list
                        // reaches its requested capacity.
                        if (resultLists[1].Count == resultLists[1].Capacity)
                        {
                            return m_success;
                        }

                        features = new float[featureCount];
                        for (int k = 0; k < featureCount; ++k)
                        {
                            // The candidate is the feature-wise midpoint of the pair; e.g. 2 and 6
                            // give 4.
                            features[k] = (relevantList[i].Features[k] + relevantList[j].Features[k]) / 2.0f;
                        }

                        // The candidate is blended with the array held in oldQueryPoint only when
                        // the session had a query point before this round; on the first round the
                        // raw midpoint is used.
                        if (null != oldQueryPoint)
                        {
                            for (int k = 0; k < featureCount; ++k)
                            {
                                features[k] = m_alpha * oldQueryPoint[k] + (1.0f - m_alpha) * features[k];
                            }
                        }

                        // The nearest distance from the candidate to any example in the whole
                        // relevant history, not just this round's; the history is non-empty here
                        // because this round's relevant examples were added to it.
                        float minRelevant = float.MaxValue;
                        for (int k = 0; k < currentSession.m_relevantHistory.Count; ++k)
                        {
                            float distance;
                            m_offlineComponent.GetDistance(features, currentSession.m_relevantHistory[k].Features, out distance);

                            if (minRelevant > distance)
                            {
                                minRelevant = distance;
                            }
                        }

                        // Stays float.MaxValue when the irrelevant history is empty, so the test
                        // below then keeps the candidate.
                        float minIrrelevant = float.MaxValue;
                        for (int k = 0; k < currentSession.m_irrelevantHistory.Count; ++k)
                        {
                            float distance;
                            m_offlineComponent.GetDistance(features, currentSession.m_irrelevantHistory[k].Features, out distance);

                            if (minIrrelevant > distance)
                            {
                                minIrrelevant = distance;
                            }
                        }

                        // A candidate lying closer to some irrelevant example than to every
                        // relevant one is dropped; a tie keeps it.
                        if (minRelevant > minIrrelevant)
                        {
                            continue;
                        }

                        result = m_offlineComponent.SynthesizeImage(features, out identifier, out bitmap);
                        if (result.Code != 0)
                        {
                            // A failed synthesis drops just this candidate, and the remaining
                            // pairs are still tried.
                            continue;
                        }

                        resultLists[1].Add(new Representation(identifier, bitmap, new List<Category>(), features));
                    }
                }

                // Reached when all pairs are exhausted before the second list is full, so it may
                // hold fewer images than its capacity.
                return m_success;
            }
        }
    }
}
