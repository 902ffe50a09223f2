/*
 * Base for stored records of type T. Serialize copies the object's InternalID and content hash
 * into the record and keeps the object typed as T. It then runs the PreSerialize hook, writes
 * SerializedObject and runs PostSerialize, so subclasses can act on either side of serialization.
 */
using SQLite;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Newtonsoft.Json;
using System;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Storage
{
    public abstract class HashedStoredBase<T> : StoredBase where T : class , IDeclarationData
    {
        [JsonIgnore]
        public bool ForceSave;

        [Indexed]
        public string Hash { get; set; }

        public DateTime? LastModified { get; set; }

        [JsonIgnore, Ignore]
        public T DataObject { get; private set; }

        protected override void Serialize(IDeclarationData obj)
        {
            InternalID = obj.InternalID;
            Hash = SerializerAndCompressor.GetObjectHash(obj);
            // Null when obj is not a T, because of the as cast.
            DataObject = obj as T;
            PreSerialize();
            SerializedObject = SerializeObject(obj);
            PostSerialize();
        }

        public virtual void PreSerialize()
        {
        }

        public virtual void PostSerialize()
        {
        }

        public virtual void WasSaved()
        {
        }

    }
}
