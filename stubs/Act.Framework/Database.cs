// Stand-in for the contact manager's .NET API, written from the add-in's calls; it is not the
// real product. Schema changes and the database lock act on the in-memory database.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Act.Framework.Contacts;

namespace Act.Framework.Database
{
    public enum FieldDataType { String, Date, YesNo, Picture }

    public enum DatabaseLockReason { SchemaChanges }

    public enum FieldProperty { Length }

    public class DatabaseManager
    {
        readonly ActFramework framework;

        internal DatabaseManager(ActFramework framework)
        {
            this.framework = framework;
        }

        /// <summary>True unless another session holds the database's lock.</summary>
        public bool CanILockImmediately()
        {
            ActFramework owner = framework.LoggedOnStore.LockOwner;
            return owner == null || owner == framework;
        }

        public void LockDatabase(DatabaseLockReason reason)
        {
            ContactDatabase store = framework.LoggedOnStore;
            lock (store)
            {
                if (CanILockImmediately() == false)
                {
                    throw new InvalidOperationException("The database is locked by another session.");
                }
                store.LockOwner = framework;
            }
        }

        /// <summary>Releases the lock when this session holds it; otherwise, logged on or not, does nothing.</summary>
        public void UnlockDatabase()
        {
            ContactDatabase store = framework.Store;
            if (store != null && store.LockOwner == framework)
            {
                store.LockOwner = null;
            }
        }
    }

    public class FieldManager
    {
        readonly ActFramework framework;

        internal FieldManager(ActFramework framework)
        {
            this.framework = framework;
        }

        /// <summary>Adds a custom contact column and names it: CUST_&lt;display name's letters and digits&gt;_&lt;n&gt;.</summary>
        public void Save(FieldDescriptor field)
        {
            ContactDatabase store = framework.LoggedOnStore;
            store.CustomFieldCount++;
            field.ColumnName = string.Format("CUST_{0}_{1}", new string(field.DisplayName.Where(char.IsLetterOrDigit).ToArray()), store.CustomFieldCount);
            store.Columns.Add(new ContactFieldDescriptor("TBL_CONTACT", field.ColumnName, field.DisplayName, field.FieldDataType, false));
        }

        public FieldDescriptorCollection GetFields(RecordType recordType)
        {
            return new FieldDescriptorCollection(framework.LoggedOnStore.Columns
                .Where(c => c.RealName.StartsWith("TBL_CONTACT."))
                .Select(c => new FieldDescriptor(c.DisplayName, recordType, c.FieldDataType) { ColumnName = c.ColumnName })
                .ToList());
        }

        public void Delete(FieldDescriptor field)
        {
            framework.LoggedOnStore.Columns.RemoveAll(c => c.RealName == "TBL_CONTACT." + field.ColumnName);
        }
    }

    public class FieldDescriptor
    {
        internal readonly string DisplayName;
        internal readonly FieldDataType FieldDataType;

        public FieldDescriptor(string displayName, RecordType recordType, FieldDataType fieldDataType)
        {
            DisplayName = displayName;
            FieldDataType = fieldDataType;
            Attributes = new Dictionary<FieldProperty, Attribute>();
        }

        public string ColumnName { get; internal set; }
        public bool IsPrimary { get; set; }
        public bool IsTracked { get; set; }
        public bool AllowEmpty { get; set; }
        public Dictionary<FieldProperty, Attribute> Attributes { get; private set; }
    }

    public class FieldDescriptorCollection : ReadOnlyCollection<FieldDescriptor>
    {
        internal FieldDescriptorCollection(IList<FieldDescriptor> fields) : base(fields)
        {
        }

        /// <summary>The field with that column name, or null.</summary>
        public FieldDescriptor FindByColumnName(string columnName)
        {
            return this.FirstOrDefault(f => f.ColumnName == columnName);
        }
    }
}
