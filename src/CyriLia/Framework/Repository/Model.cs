/*
 * Base persisted entity whose create, update and delete calls wrap the repository between Pre and
 * Pos hooks. These hooks raise the Will/Did events, keep ModelVersion and Signature current and
 * publish a messenger message. Signature is a string built by reflection over the column
 * properties and is the whole basis of Equals and GetHashCode, which MergeModel relies on to pair
 * list items. String fields can be stored as AES ciphertext under a key derived from the type
 * name, a device identifier and ModelVersion, with decrypted values cached per field. A property
 * snapshot supports change detection and rollback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using CyriLia.Framework.Extensions.Sqlite.Attributes;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Security;
using CyriLia.Framework.Utilities;
using SignatureIgnoreAttribute = CyriLia.Framework.Extensions.Sqlite.Attributes.SignatureIgnoreAttribute;
using SQLite;
using SQLiteNetExtensions.Attributes;
using MergeIgnoreAttribute = CyriLia.Framework.Model.MergeIgnoreAttribute;
using MergeLevelAttribute = CyriLia.Framework.iOS.Linked.Model.MergeLevelAttribute;


namespace CyriLia.Framework.Repository
{
    /// <summary>
    /// Services below are resolved from the MvvmCross IoC container on every access and never held
    /// in fields.
    /// </summary>
    public class Model : IModel, IModelBase
    {
        private int modelVersion;
        /// <summary>
        /// Snapshot of property values taken by SnapShotModel; null means no snapshot, which makes
        /// HasChanges and RoolBackLastSnapShot return false.
        /// </summary>
        private Dictionary<string, object> modelMap;

        [Ignore]
        public int Id { get; set; }

        /// <summary>
        /// Runtime type name, so subclasses report their own name; serialized as "modelName" and
        /// used by Token.
        /// </summary>
        [Ignore] [MergeIgnore] [JsonProperty(PropertyName = "modelName")] public string ModelName => GetType().Name;


        /// <summary>
        /// Setting the version clears modelKey, because ModelKey chooses its key recipe from this
        /// value.
        /// </summary>
        [MergeIgnore]
        public int ModelVersion
        {
            get => modelVersion;
            set
            {
                modelVersion = value;
                modelKey = null;
            }
        }

        [SignatureIgnore]
        [MergeIgnore]
        [JsonIgnore]
        public string Signature { get; set; }

        /// <summary>
        /// When true, Map leaves out [PrimaryKey] properties and PreInsert signs before the
        /// repository call; when false the insert signature is computed in PosInsert, after the
        /// call.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        internal bool IgnorePrimaryKeyInSignature { get; set; }

        /// <summary>
        /// While true, LoadChild returns false without asking the repository, so getters built on
        /// GetChildrenReference do not start loads; MergeModel sets it on both models while reading
        /// properties by reflection.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        [MergeIgnore]
        public virtual bool IgnoreAutoChildrenLoad { get; set; }

        #region Services

        [Ignore]
        protected IRepository Repository => Mvx.IoCProvider.Resolve<IRepository>();

        [Ignore]
        protected ICryptoService CryptoService => Mvx.IoCProvider.Resolve<ICryptoService>();

        [Ignore]
        protected IMvxMessenger Messenger => Mvx.IoCProvider.Resolve<IMvxMessenger>();

        [Ignore]
        protected IDeviceInfo DeviceInfo => Mvx.IoCProvider.Resolve<IDeviceInfo>();

        #endregion

        /// <summary>
        /// Any Id above zero counts as stored; zero and negative ids do not.
        /// </summary>
        [Ignore]
        [SignatureIgnore]
        [JsonIgnore]
        public virtual bool IsStoraged => (Id > 0) ? true : false;

        #region MergeUtil

        /// <summary>
        /// Both models' IgnoreCryptCache flags are forced on so GetCryptValue reads stored
        /// ciphertext instead of cached plaintext while merging. The flags are restored afterwards
        /// and both caches emptied, because the merged properties may no longer match what was
        /// cached. One property cache is shared by every recursive call.
        /// </summary>
        public async Task MergeModel(IModel model, bool includeCollections = true, int mergeLevel = 0) {
            Dictionary<Type, PropertyInfo[]> cache = new Dictionary<Type, PropertyInfo[]>();
            
            
            var currentStatus = IgnoreCryptCache;
            var otherStatus = model.IgnoreCryptCache;
            IgnoreCryptCache = true;
            model.IgnoreCryptCache = true;
            
            

            await Task.Run(() => {
                MergeModel(this, model, includeCollections, mergeLevel, cache);
            });


            IgnoreCryptCache = currentStatus;
            model.IgnoreCryptCache = otherStatus;

            CleanCryptMap();
            model.CleanCryptMap();
        }

        /// <summary>
        /// Copies values from model into currentModel using PropertyInfo taken from currentModel's
        /// type, so model must expose the same properties. Only writable properties without
        /// [MergeIgnore] take part.
        /// </summary>
        private static void MergeModel(IModel currentModel, IModel model, bool includingCollections, int mergeLevel,
            Dictionary<Type, PropertyInfo[]> cache)
        {
            var currentIgnoreLoad = currentModel.IgnoreAutoChildrenLoad;
            var otherIgnoreLoad = model.IgnoreAutoChildrenLoad;

            currentModel.IgnoreAutoChildrenLoad = true;
            model.IgnoreAutoChildrenLoad = true;

            PropertyInfo[] ps = null;
            var type = currentModel.GetType();
            if (cache.ContainsKey(type))
                ps = cache[type];
            else
            {
                ps = currentModel.GetType().GetProperties().ToArray();
                ps = ps.Where(info => info.CanWrite && info.GetCustomAttribute<MergeIgnoreAttribute>() == null)
                    .ToArray();
                cache[type] = ps;
            }


            foreach (var property in ps)
            {
                // Any property whose type name starts with "List" (for example List`1) is treated
                // as a list. Lists are skipped entirely when includingCollections is false and are
                // not subject to merge levels.
                if (property.PropertyType.Name.StartsWith("List"))
                {
                    if (includingCollections)
                    {
                        var otherList = (IEnumerable<object>) property.GetValue(model);
                        var currentList = (IEnumerable<object>) property.GetValue(currentModel);

                        // A null incoming list leaves the current list as it is.
                        if (otherList == null)
                            continue;

                        var otherListList = otherList.ToList();

                        var currentListList = currentList == null ? new List<object>() : currentList.ToList();

                        // Items are keyed by GetHashCode, which for models is the Signature hash.
                        // Current [A(s1), B(s2)] merged with incoming [A'(s1), C(s3)] merges A'
                        // into A recursively and adds C, giving A, B and C. Two current items with
                        // the same hash make Add throw.
                        var finalCollection = new Dictionary<int, object>();

                        currentListList.ForEach(o => {
                            finalCollection.Add(o.GetHashCode(), o);
                        });

                        otherListList.ForEach(o => {
                            if (finalCollection.ContainsKey(o.GetHashCode()))
                            {
                                if (o is IModel m1 && finalCollection[o.GetHashCode()] is IModel m2)
                                    MergeModel(m2, m1, includingCollections, mergeLevel, cache);
                            }
                            else
                            {
                                finalCollection.Add(o.GetHashCode(), o);
                            }
                        });

                        


                        // The existing list instance is cleared and refilled rather than replaced,
                        // so other holders of that list see the merged contents. A missing list
                        // gets a new one.
                        var tmp = (IList)property.GetValue(currentModel) ?? (IList)Activator.CreateInstance(property.PropertyType);
                        tmp?.Clear();
                        
                        
                        finalCollection.Values.ToList().ForEach(el => {
                            tmp.Add(el);
                        });

                        // Assigning back matters when the list was newly created above.
                        property.SetValue(currentModel, tmp);
                    }
                }
                else
                {
                    var val = property.GetValue(model);
                    // Without [MergeLevel] a property is copied only at level 0; with it, only
                    // when its Level equals mergeLevel. At mergeLevel 1 only [MergeLevel(1)]
                    // properties copy. A null incoming value still overwrites.
                    var propAttrs = property.GetCustomAttribute<MergeLevelAttribute>();

                    if ((propAttrs == null && mergeLevel != 0) || (propAttrs != null && propAttrs.Level != mergeLevel))
                        continue;

                    property.SetValue(currentModel, val);
                }
            }

            currentModel.IgnoreAutoChildrenLoad = currentIgnoreLoad;
            model.IgnoreAutoChildrenLoad = otherIgnoreLoad;
        }

        /// <summary>
        /// Copies every readable and writable property, including Id, Signature and [MergeIgnore]
        /// ones. A failure on one property is reported and the loop carries on with the rest.
        /// </summary>
        public void Copy(IModel model)
        {
            foreach (var info in GetType().GetProperties()) {
                if (info.CanRead && info.CanWrite)
                {
                    try
                    {
                        var val = info.GetValue(model);
                        info.SetValue(this, val);
                    }
                    catch (Exception e)
                    {
                        IxvelioSystemMessage.Create(SystemMessageType.Exception, e).Send();
                    }
                }
            }
        }

        #endregion
        #region Managage

        /// <summary>
        /// Each operation below runs its Pre hook, the repository call, then its Pos hook. Pos
        /// hooks run whatever bool the repository returns, but not if the call throws. The int
        /// overloads run inside the given transaction id and complete synchronously.
        /// </summary>
        public Task<bool> Insert() {
            return Insert(false);
        }
        
        public async Task<bool> Insert(bool recursive) {
            PreInsert();
            var result = await Repository.Insert(this, recursive);
            PosInsert();


            return result;
        }

        public bool Insert(int inTransactionId) {
            return Insert(inTransactionId, false);
        }
        public bool Insert(int inTransactionId, bool recursive) {
            PreInsert();
            var result = Repository.Insert(this, inTransactionId, recursive);
            PosInsert();

            return result;
        }

        public async Task<bool> InsertOrUpdate() {
            PreInsert();
            var result = await Repository.InsertOrUpdate(this);
            PosInsert();

            return result;
        }

        public bool InsertOrUpdate(int inTransactionId) {
            PreInsert();
            var result = Repository.InsertOrUpdate(this, inTransactionId);
            PosInsert();

            return result;
        }

        public Task<bool> Update() {
            return Update(false);
        }
        public async Task<bool> Update(bool recursive) {
            PreUpdate();
            var result = await Repository.Update(this, recursive);
            PosUpdate();

            return result;
        }

        public bool Update(int inTransactionId) {
            return Update(inTransactionId, false);
        }
        public bool Update(int inTransactionId, bool recursive) {
            PreUpdate();
            var result = Repository.Update(this, inTransactionId, recursive);
            PosUpdate();

            return result;
        }

        /// <summary>
        /// SaveAll goes straight to the repository: no hooks, events, signature or version change.
        /// </summary>
        public Task<bool> SaveAll() {
            return Repository.SaveAll(this);
        }

        public bool SaveAll(int inTransactionId) {
            return Repository.SaveAll(this, inTransactionId);
        }

        public Task<bool> Delete() {
            return Delete(false);
        }
        public virtual async Task<bool> Delete(bool recursive) {
            PreDelete();
            var result = await Repository.Delete(this, recursive);
            PosDelete();

            return result;
        }

        public bool Delete(int inTransactionId) {
            return Delete(inTransactionId, false);
        }
        public virtual bool Delete(int inTransactionId, bool recursive) {
            PreDelete();
            var result = Repository.Delete(this, inTransactionId, recursive);
            PosDelete();

            return result;
        }

        #endregion

        #region Update events

        /// <summary>
        /// The version is set to the new-key scheme before WillInsert, so handlers that call
        /// SetCryptValue encrypt with the Udid-based key. Any snapshot is discarded first.
        /// </summary>
        public virtual void PreInsert()
        {
            RemoveShapShot();
            ModelVersion = ModelBaseVersionNewKey;
            WillInsert?.Invoke(this);

            if (IgnorePrimaryKeyInSignature)
                Signature = ComputeSignature();
        }

        public virtual void PosInsert()
        {
            DidInsert?.Invoke(this);

            if (!IgnorePrimaryKeyInSignature)
                Signature = ComputeSignature();

            DispatchMessage(MessageModelType.Inserted);
        }

        public virtual void PreUpdate()
        {
            RemoveShapShot();

            if (ModelVersion == ModelBaseVersion)
            {
                SnapShotModel();
                ModelVersion = ModelBaseVersionNewKey;
                RoolBackLastSnapShot();
            }

            ModelVersion = ModelBaseVersionNewKey;
            WillUpdate?.Invoke(this);
            // Signed before the repository call, after WillUpdate handlers have had their chance
            // to change values.
            Signature = ComputeSignature();
        }

        public virtual void PosUpdate()
        {
            DidUpdate?.Invoke(this);
            DispatchMessage(MessageModelType.Updated);
        }

        public virtual void PreDelete()
        {
            RemoveShapShot();
            WillDelete?.Invoke(this);
        }

        public virtual void PosDelete()
        {
            DidDelete?.Invoke(this);
            DispatchMessage(MessageModelType.Removed);
        }

        #endregion


        #region Notifications

        public event PreActionHandler WillInsert;
        public event PreActionHandler DidInsert;
        public event PreActionHandler WillUpdate;
        public event PreActionHandler DidUpdate;
        public event PreActionHandler WillDelete;
        public event PreActionHandler DidDelete;

        /// <summary>
        /// The message is only built and published when someone subscribes to IXVELIOMessageModel.
        /// </summary>
        private void DispatchMessage(MessageModelType type)
        {
            if (Messenger.HasSubscriptionsFor<IXVELIOMessageModel>())
                Messenger.Publish(new IXVELIOMessageModel(this, type));
        }

        #endregion

        #region ModelSignature

        /// <summary>
        /// ModelVersion 1 to 3 selects the device-udid key, while 0 and 4 or above select the Udid
        /// key; a freshly created model (0) therefore uses the Udid key.
        /// </summary>
        private static int ModelBaseVersion = 2;
        private static int ModelBaseVersionNewKey = 4;

        public void SnapShotModel()
        {
            modelMap = ModelMap();
        }

        public bool HasChanges()
        {
            if (modelMap == null)
                return false;

            var map = ModelMap();

            return !IsEqual(modelMap, map);
        }

        /// <summary>
        /// Writes every captured value back through its setter, including ModelVersion and
        /// Signature. The snapshot is kept, so it can be rolled back again.
        /// </summary>
        public bool RoolBackLastSnapShot()
        {
            if (modelMap == null)
                return false;

            modelMap.Keys.ToList().ForEach(s => {
                var info = GetType().GetProperty(s);

                if (info != null && !info.CanWrite)
                    return;

                info.SetValue(this, modelMap[s]);
            });

            return true;
        }

        private void RemoveShapShot()
        {
            if (modelMap == null)
                return;

            modelMap.Clear();
            modelMap = null;
        }

        /// <summary>
        /// Captures every readable and writable property except names containing "Crypto".
        /// Reference-type values are stored as references, so changes made inside a list in place
        /// are not seen by HasChanges.
        /// </summary>
        private Dictionary<string, object> ModelMap()
        {
            var map = new Dictionary<string, object>();

            GetType().GetProperties().ToList().ForEach(info => {
                if (!info.CanRead || !info.CanWrite || info.Name.Contains("Crypto"))
                    return;

                var k = info.Name;
                var v = info.GetValue(this);

                map.Add(k, v);
            });

            return map;
        }

        /// <summary>
        /// Only keys of the first map are checked. Reference equality is tried first, then
        /// v1.Equals, which is what makes two boxed 5s compare equal. "a" against null gives not
        /// equal.
        /// </summary>
        private bool IsEqual(Dictionary<string, object> firstMap, Dictionary<string, object> secondyMap)
        {
            var ret = true;
            foreach (var key in firstMap.Keys)
            {
                var v1 = firstMap[key];
                if (!secondyMap.ContainsKey(key))
                {
                    ret = false;
                    break;
                }

                var v2 = secondyMap[key];

                if (v2 == v1)
                    continue;

                if (v1 == null)
                {
                    ret = false;
                    break;
                }

                if (!v1.Equals(v2))
                {
                    ret = false;
                    break;
                }
            }

            return ret;
        }

        public bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Concatenates "|Name:Value" for each mapped property in GetProperties order, with values
        /// formatted by string.Format. Name "x" and Age 3 give "|Name:x|Age:3", and null shows as
        /// empty.
        /// </summary>
        public string ComputeSignature()
        {
            var map = Map(GetType());
            var signature = "";

            map.Keys.ToList().ForEach(s => {
                var newVal = string.Format("|{0}:{1}", s, map[s]);
                signature += newVal;
            });

            return signature;
        }

        /// <summary>
        /// Leaves out SQLite [Ignore] properties (Id among them), [SignatureIgnore] properties
        /// (Signature among them) and relationships. ModelVersion is kept, so a version change
        /// alters the signature. Values are read from this instance whatever type is passed.
        /// </summary>
        public Dictionary<string, object> Map(Type type)
        {
            var map = new Dictionary<string, object>();

            if (type == null)
                return map;

            type.GetProperties().ToList().ForEach(info => {
                if (!info.CanRead || !info.CanWrite || info.GetCustomAttribute<SignatureIgnoreAttribute>() != null ||
                    info.GetCustomAttribute<IgnoreAttribute>() != null ||
                    info.GetCustomAttribute<RelationshipAttribute>() != null)
                    return;

                if (IgnorePrimaryKeyInSignature && info.GetCustomAttribute<PrimaryKeyAttribute>() != null)
                    return;

                var value =
                    info.GetValue(this, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, null,
                        null);

                map.Add(info.Name, value);
            });

            return map;
        }

        #endregion

        #region Cryptography

        [JsonIgnore]
        [Ignore]
        [MergeIgnore]
        public bool UseOldIdentifier
        {
            // Only matters in the old-version branch of ModelKey; setting it clears the cached
            // key.
            get => useOldIdentifier;
            set {
                useOldIdentifier = value;
                modelKey = null;
            }
        }

        private bool useOldIdentifier;
        /// <summary>
        /// Field name to plaintext cache filled by GetCryptValue and SetCryptValue.
        /// </summary>
        private Dictionary<string, string> cryptMap = new Dictionary<string, string>();

        private string modelKey;
        [JsonIgnore]
        private string ModelKey
        {
            get
            {
                if (modelKey == null)
                {
                    var key = "";

                    if (ModelVersion > 0 && ModelVersion < ModelBaseVersionNewKey) {
                        var deviceUdid = UseOldIdentifier ? DeviceInfo.OldDeviceUdid : DeviceInfo.DeviceUdid;
                        key = this.GetType().FullName + "|" + deviceUdid;
                    }
                    else  
                        key = this.GetType().FullName + "|" + DeviceInfo.Udid;

                    modelKey = MD5.Hash(key);
                }

                return modelKey;
            }
        }

        /// <summary>
        /// Base64 input is decoded, AES-decrypted with the model key and read back as a string. Any
        /// failure, such as bad Base64 or a key mismatch, is reported as a system message and
        /// yields null.
        /// </summary>
        public string Decrypt(string base64)
        {
            if (base64 == null) return null;

            string decryptContent = null;

            try {
                var key = CryptoService.AesKeyFromString(ModelKey);
                using (var encryptedStream = new MemoryStream(Convert.FromBase64String(base64)))
                using (var decryptStream = CryptoService.DecryptAes(key, encryptedStream, true))
                {
                    decryptContent = StreamHelper.String(decryptStream, false);
                }
            }
            catch (Exception e) {
                
                var message = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                message.Type = SystemMessageType.Exception;
                message.Data = e;
                message.Send();
            }

            return decryptContent;
        }

        /// <summary>
        /// UTF-8 bytes are AES-encrypted and returned as Base64; on failure the exception is
        /// reported and null returned.
        /// </summary>
        public string Crypt(string content)
        {
            if (content == null)
                return null;

            string cryptContent = null;

            try {
                var key = CryptoService.AesKeyFromString(ModelKey);
                using (var contentStream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
                using (var stream = CryptoService.EncryptAes(key, contentStream, null))
                {
                    cryptContent = Convert.ToBase64String(StreamHelper.ToBytes(stream));
                }
            }
            catch (Exception e) {
                
                var message = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                message.Type = SystemMessageType.Exception;
                message.Data = e;
                message.Send();
            }

            return cryptContent;
        }

        /// <summary>
        /// field names the property holding ciphertext, which may be non-public. A cache hit
        /// returns without reading the property. A missing property or failed decryption returns
        /// null and caches nothing. With IgnoreCryptAndDecrypt the raw value comes back uncached.
        /// </summary>
        public string GetCryptValue(string field)
        {
            if (field == null) return null;

            if (!IgnoreCryptCache && cryptMap.ContainsKey(field)) {
                var cachedValue = cryptMap[field];
                return cachedValue;
            }

            var property = this.GetType().GetProperty(field, BindingFlags.Public |
                                                              BindingFlags.Instance |
                                                              BindingFlags.NonPublic);

            var value = property?.GetValue(this) as string;

            if (IgnoreCryptAndDecrypt)
                return value;

            var decrypted = Decrypt(value);

            if (decrypted == null)
                return null;

            cryptMap[field] = decrypted;

            return decrypted;
        }

        /// <summary>
        /// The plaintext is cached before the property lookup, so it is cached even when no such
        /// property exists. If Crypt fails the property receives null while the cache keeps the
        /// plaintext.
        /// </summary>
        public void SetCryptValue(string field, string value)
        {
            cryptMap[field] = value;

            var property = this.GetType().GetProperty(field, BindingFlags.Public |
                                                              BindingFlags.Instance |
                                                              BindingFlags.NonPublic);

            if (property == null)
                return;

            if (IgnoreCryptAndDecrypt) {
                property.SetValue(this, value);
                return;
            }

            var crypted = Crypt(value);

            property.SetValue(this, crypted);
        }

        public void CleanCryptMap()
        {
            cryptMap.Clear();
        }

        [JsonIgnore]
        public bool IgnoreCryptCache
        {
            get;
            set;
        }

        /// <summary>
        /// When true, values are stored and returned as plain text with no AES step.
        /// </summary>
        public bool IgnoreCryptAndDecrypt
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Two models are equal when their signatures match, whatever their Id or instance. An
        /// unsigned model equals only itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;

            return obj is IModel m && this.Signature != null && this.Signature == m.Signature;
        }

        /// <summary>
        /// An unsigned model hashes by identity. Once a signature is set or recomputed the hash
        /// changes, which moves the model for any later hash-based lookup.
        /// </summary>
        public override int GetHashCode() {
            return Signature?.GetHashCode() ?? base.GetHashCode();
        }

        #region Children

        /// <summary>
        /// Returns the property named key after the repository reports the child loaded, or
        /// defaultObject when loading is disabled or GetChild returns false.
        /// </summary>
        protected async Task<T> GetChildrenReference<T>(string key, T defaultObject = default) where T : new() {
            if (await LoadChild(key)) {
                return (T) GetType().GetProperty(key).GetValue(this);
            }

            return defaultObject;
        }

        protected void SetChildrenReference(string key, object value) {
            childrenReferences[key] = value;
        }

        private async Task<bool> LoadChild(string propertyName) {
            if (IgnoreAutoChildrenLoad)
                return false;

            return await Repository.GetChild(this, propertyName).ConfigureAwait(false);
        }

        public void RemoveChildrenReferenceCache() {
            childrenReferences.Clear();
        }

        private Dictionary<string, object> childrenReferences = new Dictionary<string, object>();

        #endregion




        /// <summary>
        /// For a Person with Id 5 this yields "model:Person,id:5".
        /// </summary>
        public virtual string Token() {
            return $"model:{ModelName},id:{Id}";
        }
    }
}
