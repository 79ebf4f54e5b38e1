/*
 * Records a download access token and its expiry for a content item under a credential level.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Security;
using CyriLia.Framework.Utilities;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace CyriLia.Framework.Model
{
	public class ContentAccessModel : Repository.Model
	{
        [PrimaryKey]
        [AutoIncrement]
        [MergeIgnore]
        public int Id { get; set; }

        public string ContentId { get; set; }

        public string ContentDonwloadAccessToken { get; set; }

        public DateTime ContentDonwloadAccessExpireAt { get; set; }

        public int CredentialLevelFk { get; set; }

        public string Passphrase { get; set; }

        /// <summary>
        /// Hashes the device UDID, ContentId and CredentialLevelFk joined by pipes; with ContentId
        /// "abc" and level 3 the input ends in "|abc|3". The result therefore differs between
        /// devices for the same record.
        /// </summary>
        public string ComputeHash()
        {
            var udid = global::MvvmCross.Mvx.IoCProvider.Resolve<IDeviceInfo>().DeviceUdid;
            return SHA1.Hash(String.Format("{0}|{1}|{2}", udid, ContentId, CredentialLevelFk));
        }
	}
}
