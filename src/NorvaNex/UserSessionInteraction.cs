/*
 * Keeps one in-memory session shared by all callers and renews it after a configurable period of
 * inactivity. GetSession runs under a static semaphore. Each call bumps Sequence and stamps
 * LastInteraction. New sessions take the next id from a persisted counter and get a random Udid.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NorvaNex.Models;
using NorvaNex.Utils;
using CyriLia.Framework.Manager.Storage;
using CyriLia.Framework.Repository;

namespace NorvaNex
{
	public static class UserSessionInteraction
	{
		private static UserSessionInteractionModel userSession;

		private const string SessionKey = "SessionKey";

		public static async Task<UserSessionInteractionModel> GetSession(IRepository repo, EventHubConf conf)
		{
			try
			{
                await Semaphoro.WaitAsync();
                // With no configuration the timeout is 30 minutes.
                string sessionTime = conf == null ? "30" : conf.SessionTime;

                long timeNow = EpochTimeUtil.GetNowEpochUtc();

                // With timeout "30" and timeNow 10,000,000 ms, the cutoff is 10,000,000 −
                // 1,800,000 = 8,200,000. A session last touched earlier than that is discarded.
                long lastInteractionAcceptable = (long)( timeNow - TimeSpan.FromMinutes( Convert.ToInt32(sessionTime) ).TotalMilliseconds );
                
				// The lifted comparison is false when userSession is null, so a missing session
				// goes straight to creation.
				if( (userSession?.LastInteraction < lastInteractionAcceptable))
				{
					userSession = null;
				}

				if (userSession == null)
				{
                    userSession = await CreateSession();
					userSession.CreateSession = timeNow;
				}

				// A new session starts at 0, so its first returned Sequence is 1.
				userSession.Sequence++;
				userSession.LastInteraction = timeNow;
			}
			catch (Exception)
			{
				// Any failure, such as a non-numeric sessionTime raising FormatException, replaces
				// the session with a fresh one that has no CreateSession time and no sequence
				// increment.
				userSession = await CreateSession();
			}
            finally
            {
                Semaphoro.Release();
            }
            

			return userSession;
		}

		private static async Task<UserSessionInteractionModel> CreateSession()
		{
			IStorageServices storageService = EventHubInteractions.InstanceService.Resolve<IStorageServices>();
            var lastSessionId = await storageService.GetValue(SessionKey).ConfigureAwait(false);
			int id = 0;
            if (lastSessionId != null)
            {                
                // An unparsable or absent stored value leaves id at 0, so the first session gets
                // id 1. For example, a stored "4" yields 5.
                int.TryParse(lastSessionId, out id);
            }
			id++;
			var session = new UserSessionInteractionModel
			{
				Id = id,
				Sequence = 0,
				Udid = Guid.NewGuid().ToString()
			};
			// The new id is persisted so later sessions continue numbering from it.
			await storageService.InsertValue( new Dictionary<string, string> { { SessionKey, id.ToString() } }, true ).ConfigureAwait(false);
			return session;
		}

        /// <summary>
        /// Public and static, so every caller of GetSession shares this one gate.
        /// </summary>
        public static SemaphoreSlim Semaphoro = new SemaphoreSlim(1);

	}
}
