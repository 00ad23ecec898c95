// Stand-in for the contact manager's .NET API, written from the add-in's calls; it is not the
// real product. Contacts handed out are copies; Update stores them back in the database.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Act.Framework.Database;
using Act.Framework.MutableEntities;

namespace Act.Framework.Contacts
{
    public enum ContactType { Contact, MyRecord }

    public class ContactManager
    {
        readonly ActFramework framework;

        internal ContactManager(ActFramework framework)
        {
            this.framework = framework;
        }

        /// <summary>A new contact, stored by its first Update.</summary>
        public Contact CreateContact()
        {
            return new Contact(framework, Guid.NewGuid(), ContactType.Contact, new Dictionary<string, object>());
        }

        // The add-in passes no sort order, and none is rebuilt here.
        public ContactList GetContacts(object sortCriteria)
        {
            return new ContactList(framework.LoggedOnStore.Records.Values.Select(c => c.CopyFor(framework)).ToList());
        }

        public ContactList GetContactsByID(object sortCriteria, Guid[] ids)
        {
            Dictionary<Guid, Contact> records = framework.LoggedOnStore.Records;
            return new ContactList(ids.Where(records.ContainsKey).Select(id => records[id].CopyFor(framework)).ToList());
        }

        public void DeleteContact(Contact contact)
        {
            framework.LoggedOnStore.Records.Remove(contact.ID);
        }

        /// <summary>
        /// Finds a field by its real name, "TABLE.COLUMN", or else by its display name. An unknown
        /// name throws.
        /// </summary>
        public ContactFieldDescriptor GetContactFieldDescriptor(string name, bool realName)
        {
            ContactFieldDescriptor field = framework.LoggedOnStore.Columns.FirstOrDefault(c => (realName ? c.RealName : c.DisplayName) == name);
            if (field == null)
            {
                throw new ArgumentException(string.Format("The contact field {0} does not exist.", name));
            }
            return field;
        }

        public ContactFieldDescriptor[] GetContactFieldDescriptors()
        {
            return framework.LoggedOnStore.Columns.ToArray();
        }
    }

    public class ContactList : ReadOnlyCollection<Contact>
    {
        internal ContactList(IList<Contact> contacts) : base(contacts)
        {
        }
    }

    public class Contact
    {
        readonly ActFramework framework;
        internal readonly Dictionary<string, object> Values;

        internal Contact(ActFramework framework, Guid id, ContactType type, Dictionary<string, object> values)
        {
            this.framework = framework;
            ID = id;
            ContactType = type;
            Values = values;
            Fields = new ContactFieldValues(framework, this);
        }

        public Guid ID { get; private set; }
        public ContactType ContactType { get; private set; }
        public ContactFieldValues Fields { get; private set; }

        public string FullName
        {
            get { return Get("TBL_CONTACT.FULLNAME") as string; }
            set { Values["TBL_CONTACT.FULLNAME"] = value; }
        }

        public string Company
        {
            get { return Get("TBL_CONTACT.COMPANYNAME") as string; }
            set { Values["TBL_CONTACT.COMPANYNAME"] = value; }
        }

        /// <summary>
        /// Stores the contact, after setting the columns that the database keeps: creation and
        /// edit dates and users, the name parts of the full name and the access level.
        /// </summary>
        public void Update()
        {
            ContactDatabase store = framework.LoggedOnStore;
            DateTime now = DateTime.Now;
            if (store.Records.ContainsKey(ID) == false)
            {
                Values["TBL_CONTACT.CREATEDATE"] = now;
                Values["TBL_CONTACT.CREATEUSERNAME"] = framework.UserName;
                Values["TBL_CONTACT.MANAGERUSERNAME"] = framework.UserName;
            }
            Values["TBL_CONTACT.EDITDATE"] = now;
            Values["TBL_CONTACT.EDITUSERNAME"] = framework.UserName;
            string[] names = (FullName ?? string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Values["TBL_CONTACT.FIRSTNAME"] = names.Length > 0 ? names[0] : string.Empty;
            Values["TBL_CONTACT.MIDDLENAME"] = names.Length > 2 ? string.Join(" ", names, 1, names.Length - 2) : string.Empty;
            Values["TBL_CONTACT.LASTNAME"] = names.Length > 1 ? names[names.Length - 1] : string.Empty;
            Values["VWT_CONTACTACCESS.ACCESS_LEVEL"] = true.Equals(Get("TBL_CONTACT.ISPRIVATE")) ? "Private" : "Public";
            store.Records[ID] = CopyFor(null);
        }

        internal object Get(string realName)
        {
            object value;
            Values.TryGetValue(realName, out value);
            return value;
        }

        internal Contact CopyFor(ActFramework owner)
        {
            return new Contact(owner, ID, ContactType, new Dictionary<string, object>(Values));
        }
    }

    /// <summary>A contact's fields by name, as in contact.Fields["TBL_CONTACT.JOBTITLE", true] = value.</summary>
    public class ContactFieldValues
    {
        readonly ActFramework framework;
        readonly Contact contact;

        internal ContactFieldValues(ActFramework framework, Contact contact)
        {
            this.framework = framework;
            this.contact = contact;
        }

        public object this[string name, bool realName]
        {
            set { framework.Contacts.GetContactFieldDescriptor(name, realName).SetValue(contact, value); }
        }
    }

    public class ContactFieldDescriptor
    {
        internal ContactFieldDescriptor(string tableName, string columnName, string displayName, FieldDataType type, bool isReadOnly)
        {
            RealName = tableName + "." + columnName;
            ColumnName = columnName;
            DisplayName = displayName;
            FieldDataType = type;
            IsReadOnly = isReadOnly;
            List<Attribute> attributes = new List<Attribute>();
            if (type == FieldDataType.String)
            {
                attributes.Add(new StringSizeAttribute(128));
            }
            Attributes = attributes.AsReadOnly();
        }

        internal string RealName { get; private set; }
        public string ColumnName { get; private set; }
        public string DisplayName { get; private set; }
        public FieldDataType FieldDataType { get; private set; }
        public bool IsReadOnly { get; private set; }
        public ReadOnlyCollection<Attribute> Attributes { get; private set; }

        /// <summary>The field's value, or null when it is unset. A picture comes back as a new image each time.</summary>
        public object GetValue(Contact contact)
        {
            object value = contact.Get(RealName);
            if (FieldDataType == FieldDataType.Picture && value != null)
            {
                return Image.FromStream(new MemoryStream((byte[])value));
            }
            return value;
        }

        /// <summary>Sets the value on the contact; Update stores it. A picture is kept as image bytes.</summary>
        public void SetValue(Contact contact, object value)
        {
            Image image = value as Image;
            if (image != null)
            {
                MemoryStream bytes = new MemoryStream();
                image.Save(bytes, ImageFormat.Png);
                value = bytes.ToArray();
            }
            contact.Values[RealName] = value;
        }
    }
}
