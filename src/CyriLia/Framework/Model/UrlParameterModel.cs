/*
 * Keeps one parameter row linked to a service through ServiceId. Key, type and value are read and
 * written as plain text through wrapper properties over their Crypto* columns. GetValue decrypts
 * the value and passes it to IUrlService for expansion.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using MvvmCross;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model
{
    /// <summary>
    /// A parameter of a UrlServiceModel; key, type and value are stored encrypted.
    /// </summary>
    public class UrlParameterModel : Repository.Model, IUrlParameterModel
    {
        [PrimaryKey, AutoIncrement, MergeIgnore]
        public int Id { get; set; }

        [Indexed]
        [ForeignKey(typeof (UrlServiceModel))]
        public int ServiceId { get; set; }

        public bool Dynamic { get; set; }

        public string CryptoKey { get; set; }

        /// <summary>
        /// Key is not a column itself (Ignore); its text lives in the CryptoKey property, which the
        /// string argument names.
        /// </summary>
        [Ignore, JsonIgnore]
        public string Key
        {
            get { return GetCryptValue("CryptoKey"); }
            set { SetCryptValue("CryptoKey", value); }
        }

        public string CryptoType { get; set; }

        [Ignore, JsonIgnore]
        public string InternalType
        {
            get { return GetCryptValue("CryptoType"); }
            set { SetCryptValue("CryptoType", value); }
        }

        /// <summary>
        /// An unknown or missing stored type falls back to ParameterType.GetOrPost instead of throwing.
        /// </summary>
        [Ignore, JsonIgnore]
        public ParameterType Type
        {
            get
            {
                ParameterType enumType;
                // Without an ignoreCase argument TryParse is case-sensitive, so a name stored in
                // other casing falls back to GetOrPost; numeric text such as "7" parses even when
                // no member has that value.
                if (!System.Enum.TryParse(InternalType, out enumType))
                {
                    enumType = ParameterType.GetOrPost;
                }
                return enumType;
            }
            // The setter stores the member name, which the getter's TryParse reads back unchanged.
            set { InternalType = value.ToString(); }
        }

        /// <summary>
        /// Write-only; reading goes through GetValue, which expands dynamic parts via IUrlService.
        /// </summary>
        [Ignore, MergeIgnore]
        public string Value
        {
            set { InternalValue = value; }
        }

        public async Task<string> GetValue()
        {
            // IUrlService is resolved on every call, so expansion uses whichever service is
            // registered at that moment.
            return await Mvx.IoCProvider.Resolve<IUrlService>().ProcessDynamicUrl(InternalValue).ConfigureAwait(false);
        }

        public string CryptoInternalValue { get; set; }

        [Ignore, JsonIgnore]
        public string InternalValue
        {
            get { return GetCryptValue("CryptoInternalValue"); }
            set { SetCryptValue("CryptoInternalValue", value); }
        }

        /// <summary>
        /// Unlike the Type getter, this parse ignores case and throws on unknown text instead of
        /// falling back.
        /// </summary>
        private T ParseEnum<T>(string value)
        {
            return (T)System.Enum.Parse(typeof(T), value, true);
        }
    }
}
