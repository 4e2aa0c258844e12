using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using TaldeRo.RelevanceFeedback;

namespace TaldeRo.RelevanceFeedback
{
	/// <summary>
	/// An implementation of the Rocchio relevance feedback algorithm.
	/// </summary>
	/// <remarks>
	/// Not a real online-component, since it uses a linear search and does not need to store anything.
	/// </remarks>
	public class Rocchio : Profile.IOnlineComponent
	{
		#region Members, Constructors

		/// <summary>Rocchio's parameters, currently hard-coded. Doh!</summary><remarks>The value of 1 is currently missing in the algorithm, since it would be always 1 in the formula.</remarks>
		private const float m_alpha = 0.9f, m_beta = 1.0f;

		/// <summary>Store whether functions can be called.</summary>
		private bool m_initialized;

		/// <summary>Store the global unique identifier.</summary>
		private Guid m_guid;

		/// <summary>Store the caller for getting the implementation name.</summary>
		private Assembly m_assembly;

		/// <summary>Store the offline component version for falling back to linear search.</summary>
		private Profile.IOfflineComponent m_offlineComponent;

		/// <summary>Store the storage component, which may be used for storing user models.</summary>
		private Profile.IStorageComponent m_storageComponent;

		/// <summary>Store the error object for success.</summary>
		private IError m_success;

		/// <summary>Store hash table to lookup sessions by their identifier</summary>
		private Hashtable m_sessions;

		/// <summary>Store next session identifier</summary>
		private int m_sessionnext;

		/// <summary>Constructor for the Rocchio class.</summary>
		public Rocchio()
		{
			m_initialized = false;
			// Fixed identifier, so this component is recognised the same way on every run; it also
			// keys the distance in UserData.
			m_guid = new Guid("{F9E31902-B897-4E53-883A-C9F952B412F4}");
			m_assembly = Assembly.GetExecutingAssembly();
			m_success = new Success();
			m_sessions = new Hashtable();
			m_sessionnext = 0;
		}

		#endregion
		#region Properties

		/// <summary>Return the global unique identifier.</summary>
		public Guid Guid { get { return m_guid; } }

		/// <summary>Return the defining assembly.</summary>
		public Assembly Assembly { get { return m_assembly; } }

		/// <summary>Return a printable text representation.</summary>
		/// <returns>a string</returns>
		public override string ToString()
		{
			return "Rocchio";
		}
		#endregion

		/// <summary>Initialize the component, and pass the neigboring components.</summary>
		/// <param name="storageComponent">the storage component, which contains the feature vectors</param>
		/// <param name="offlineComponent">the offline component, used to query for the nearest images</param>
		/// <returns>whether the initialization was successful</returns>
		/// <remarks>If you call any function, but this one, you will get a not initialized error.</remarks>
		public IError Initialize(Profile.IStorageComponent storageComponent, Profile.IOfflineComponent offlineComponent)
		{
			if (storageComponent == null || offlineComponent == null)
				return new RocchioError(RocchioError.InvalidParameter);

			// A second Initialize is rejected even with valid arguments; Terminate must be called
			// first.
			if (m_initialized)
				return new RocchioError(RocchioError.AlreadyInitialized);

			m_offlineComponent = offlineComponent;
			m_storageComponent = storageComponent;
			m_initialized = true;
			return m_success;
		}

		/// <summary>Terminate the component.</summary>
		/// <returns>whether the termination was successful</returns>
		public IError Terminate()
		{
			if (!m_initialized)
				return new RocchioError(RocchioError.NotYetInitialized);

			// Sessions are kept across Terminate; after a new Initialize, earlier session
			// identifiers are still valid.
			m_initialized = false;
			return m_success;
		}

		/// <summary>Append necessary menu item(s) to the given menus.</summary>
		/// <param name="menuitemLists">the collection of menu item lists, that should be accessed by any feature requiring an external program</param>
		/// <returns>whether the returned list is valid</returns>
		/// <remarks>Since throwing an exception across DLL boundaries is not recommended at all, null may be returned if an error occured</remarks>
		public IError GetMenuItems(params List<ToolStripMenuItem>[] menuitemLists)
		{
			return m_success;
		}

		#region libImage-compliant

		/// <summary>Create a new session.</summary>
		/// <param name="sessionId">the session identifier</param>
		/// <returns>whether the function call was successful</returns>
		public IError NewSession(out int sessionId)
		{
			sessionId = -1;

			if (!m_initialized)
				return new RocchioError(RocchioError.NotYetInitialized);

			// Identifiers come from a counter that only grows, so a closed session's number is
			// never handed out again while this instance lives.
			sessionId = m_sessionnext++;
			m_sessions.Add(sessionId, new Session(sessionId));

			return m_success;
		}

		/// <summary>Close a given session.</summary>
		/// <param name="sessionId">the session of the user</param>
		/// <returns>whether the process was successful</returns>
		/// <remarks>Sessions can be closed automatically after a timeout, specified in the settings file of the offline component</remarks>
		public IError CloseSession(int sessionId)
		{
			if (!m_initialized)
				return new RocchioError(RocchioError.NotYetInitialized);

			// Closing an unknown or already closed identifier is reported as an invalid parameter.
			if (!m_sessions.Contains(sessionId))
				return new RocchioError(RocchioError.InvalidParameter);

			m_sessions.Remove(sessionId);

			return m_success;
		}

		/// <summary>Get a rough overview of the image base.</summary>
		/// <param name="sessionId">the session of the user</param>
		/// <param name="resultList">the list, that should receive the representations of the random images</param>
		/// <returns>whether the list is valid</returns>
		/// <remarks>You should not use the same image twice or at least not take the same images for both the positive and negative set, otherwise you feed the algorithm with contradictional data.</remarks>
		public IError GetRandomImages(int sessionId, List<Representation> resultList)
		{
			if (!m_initialized)
				return new RocchioError(RocchioError.NotYetInitialized);

			// Capacity, not Count, sets how many images are requested; a list with zero capacity
			// is rejected.
			if (!m_sessions.Contains(sessionId) ||
				resultList.Capacity == 0)
				return new RocchioError(RocchioError.InvalidParameter);

			int imageCount = m_offlineComponent.ImageCount;
			// Capacity is clamped to the image count so that the request never asks for more
			// distinct images than exist.
			if (resultList.Capacity > imageCount)
				resultList.Capacity = imageCount;

			Session session = (Session)m_sessions[sessionId];
			// Identifiers already shown are skipped, so when fewer unseen images remain than
			// requested the history is cleared; otherwise the retry loop below could never find a
			// free identifier.
			if (imageCount - session.m_randomIdentifiers.Count < resultList.Capacity)
				session.m_randomIdentifiers.Clear();

			// The count is read once: each Add to a full list grows its Capacity.
			for (uint i = 0, count = (uint)resultList.Capacity; i < count; i++)
			{
				int identifier = 0;
				bool valid = false;
				while (!valid)
				{
					// Retries until the draw is not in the session history; this terminates
					// because the clearing above leaves at least Capacity unseen identifiers.
					identifier = StaticRandom.Next(imageCount);
					valid = true;
					foreach (int have in session.m_randomIdentifiers)
						if (have == identifier)
						{
							valid = false;
							break;
						}
				}
				session.m_randomIdentifiers.Add(identifier);

				Representation representation;
				IError error = m_offlineComponent.GetImageRepresentation(identifier, out representation);
				// Stops at the first failure; images already appended stay in resultList and their
				// identifiers stay in the session history.
				if (error.Code != m_success.Code)
					return error;
				resultList.Add(representation);
			}

			return m_success;
		}

		/// <summary>Get better matching images, based on the preference of the user.</summary>
		/// <param name="sessionId">the session of the user</param>
		/// <param name="relevantList">the collection of relevant results</param>
		/// <param name="irrelevantList">the collection of irrelevant results</param>
		/// <param name="resultLists">the list, that should receive the representations of the top images</param>
		/// <returns>whether the list is valid</returns>
		/// <remarks>Whether only the number of representations in the first given list or in all lists are stored depends on the query engine. Instead of calling IOfflineComponent::GetNearestImages(array, resultList), we may want to also offer non-standard interfaces in here, like not-so-scientific terms...</remarks>
		public IError GetBetterImages(int sessionId, List<Representation> relevantList, List<Representation> irrelevantList, params List<Representation>[] resultLists)
		{
			if (!m_initialized)
				return new RocchioError(RocchioError.NotYetInitialized);

			if (!m_sessions.Contains(sessionId) ||
				resultLists == null)
				return new RocchioError(RocchioError.InvalidParameter);

			if (resultLists.Length == 0)
				return new RocchioError(RocchioError.InvalidParameter);

			// Both lists are dereferenced here without a null check, so null lists throw instead
			// of returning an error code.
			if (relevantList.Count + irrelevantList.Count == 0)
				return new RocchioError(RocchioError.NoFeedback);

			Session session = (Session)m_sessions[sessionId];
			// The iteration counter rises even if the call later returns NoFeedback or an offline
			// error.
			session.m_iteration++;

			int featureCount = m_offlineComponent.FeatureCount;

			// update history
			foreach (Representation representation in relevantList)
			{
				// An image marked in this round is moved to the matching history and taken out of
				// the other one, so the last judgement wins and no image sits in both lists.
				if (!session.m_relevantHistory.Contains(representation))
					session.m_relevantHistory.Add(representation);
				session.m_irrelevantHistory.Remove(representation);
			}
			// Irrelevant marks are applied after relevant ones, so an image given in both lists in
			// the same call ends up irrelevant.
			foreach (Representation representation in irrelevantList)
			{
				if (!session.m_irrelevantHistory.Contains(representation))
					session.m_irrelevantHistory.Add(representation);
				session.m_relevantHistory.Remove(representation);
			}

			// only irrelevant images so far: no change to the result set
			if (session.m_relevantHistory.Count == 0)
				return new RocchioError(RocchioError.NoFeedback);

			// The query point is rebuilt from the whole relevant history on every call, not moved
			// from the previous one.
			session.m_queryPoint = new float[featureCount];

			// build rocchio's vector
			for (int i = 0; i < featureCount; i++)
			{
				float sumRelevant = 0.0f;

				foreach (Representation representation in session.m_relevantHistory)
					sumRelevant += representation.Features[i];

				// Plain centroid of all relevant feature vectors; m_alpha and m_beta are not used.
				// Example: relevant features 2 and 4 in dimension i give 3. The count is never
				// zero here because of the check above.
				session.m_queryPoint[i] = sumRelevant / session.m_relevantHistory.Count;
			}

			// find closest image iteratively
			List<ImageDistance> distanceList = new List<ImageDistance>(resultLists[0].Capacity);
			IError error = m_offlineComponent.GetNearestImages(session.m_queryPoint, distanceList);
			if (error.Code != m_success.Code)
				return error;

			// add representation to result list
			foreach (ImageDistance imageDistance in distanceList)
			{
				// Representations already in the history are reused, so stored user data survives
				// and the offline component is not asked for them again.
				Representation representation = session.m_relevantHistory.Find(Representation.EqualsID(imageDistance.Identifier));
				if (representation == null)
				{
					representation = session.m_irrelevantHistory.Find(Representation.EqualsID(imageDistance.Identifier));
					if (representation == null)
					{
						// not in history, so we need to read the configuration file to get the features
						error = m_offlineComponent.GetImageRepresentation(imageDistance.Identifier, out representation);
						if (error.Code != m_success.Code)
							return error;
					}
				}

			    // The distance is stored per component under this instance's Guid, so it
			    // overwrites any earlier distance on a shared representation.
			    representation.UserData[m_guid] = imageDistance.Distance;
			    resultLists[0].Add(representation);
			}

			return m_success;
		}
		#endregion

		#region Sessions

		/// <summary>Stores a Rocchio session.</summary>
		private class Session
		{
			/// <summary>The session identifier</summary>
			public int m_identifier = 0;

			/// <summary>The current feedback iteration</summary>
			public int m_iteration = 0;

			/// <summary>Store the internal centroid query point.</summary>
			public float[] m_queryPoint = null;

			/// <summary>Identifiers for Random Image Search</summary>
			public List<int> m_randomIdentifiers = new List<int>();

			/// <summary>Store all user input cross iterations.</summary>
			public List<Representation> m_relevantHistory = new List<Representation>();

			/// <summary>Store all user input cross iterations.</summary>
			public List<Representation> m_irrelevantHistory = new List<Representation>();

			/// <summary>Create new Session</summary>
			/// <param name="identifier">the session identifier</param>
			public Session(int identifier)
			{
			}
		}
		#endregion
	}
}
