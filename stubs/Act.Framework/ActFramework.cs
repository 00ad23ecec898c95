// Stand-in for the contact manager's .NET API, written from the add-in's calls; it is not the
// real product. Databases live in memory for the life of the process; sign-in is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Act.Framework.Contacts;
using Act.Framework.Database;

namespace Act.Framework
{
    public enum RecordType { Contact }

    public class ActFramework
    {
        // Every database opened in this process, by folder and name, so that a later log-on to
        // the same PAD file sees what an earlier one wrote.
        static readonly Dictionary<string, ContactDatabase> Databases = new Dictionary<string, ContactDatabase>();

        internal ContactDatabase Store;
        internal string UserName;

        public ActFramework()
        {
            Contacts = new ContactManager(this);
            Fields = new FieldManager(this);
            Database = new DatabaseManager(this);
        }

        public ContactManager Contacts { get; private set; }
        public FieldManager Fields { get; private set; }
        public DatabaseManager Database { get; private set; }
        public bool IsLoggedOn { get { return Store != null; } }

        /// <summary>
        /// Opens the database that the PAD file names: &lt;PAD&gt;&lt;Database&gt;name&lt;/Database&gt;
        /// &lt;Location&gt;folder&lt;/Location&gt;&lt;/PAD&gt;. Any user name and password are accepted.
        /// </summary>
        public void LogOn(string padFile, string userName, string password)
        {
            XElement pad;
            try
            {
                pad = XDocument.Load(padFile).Root;
            }
            catch (Exception Error)
            {
                throw new InvalidDataException(string.Format("The PAD file {0} cannot be read: {1}", padFile, Error.Message), Error);
            }
            string name = (string)pad.Element("Database");
            string location = (string)pad.Element("Location");
            if (pad.Name != "PAD" || string.IsNullOrEmpty(name))
            {
                throw new InvalidDataException(string.Format("{0} is not a PAD file naming a database.", padFile));
            }
            if (string.IsNullOrEmpty(location) || Directory.Exists(location) == false)
            {
                throw new DirectoryNotFoundException(string.Format("The database folder \"{0}\" of {1} does not exist.", location, padFile));
            }
            lock (Databases)
            {
                string key = Path.GetFullPath(location) + "|" + name;
                if (Databases.TryGetValue(key, out Store) == false)
                {
                    Store = new ContactDatabase();
                    Databases[key] = Store;
                }
            }
            UserName = userName;
            // Each user has a record of its own, made on the user's first log-on.
            if (Store.Records.Values.Any(r => r.ContactType == ContactType.MyRecord && r.FullName == userName) == false)
            {
                Contact myRecord = new Contact(this, Guid.NewGuid(), ContactType.MyRecord, new Dictionary<string, object>());
                myRecord.FullName = userName;
                myRecord.Update();
            }
        }

        public void LogOff()
        {
            Database.UnlockDatabase();
            Store = null;
            UserName = null;
        }

        internal ContactDatabase LoggedOnStore
        {
            get
            {
                if (Store == null)
                {
                    throw new InvalidOperationException("Not logged on to a database.");
                }
                return Store;
            }
        }
    }

    /// <summary>The contents of one database: its contacts, its contact columns and its lock.</summary>
    class ContactDatabase
    {
        const string StandardColumns = "FULLNAME COMPANYNAME CREATEUSERNAME EDITUSERNAME MANAGERUSERNAME BUSINESS_LINE2 BIRTHDATE HOME_LINE3 " +
            "MOBILE_PHONE ALTERNATE_PHONE CONTACTWEBADDRESS SPOUSENAME BUSINESS_PHONE BUSINESS_COUNTRYNAME DEPARTMENT FAX_SUFFIX " +
            "NAMESUFFIX CATEGORY MOBILE_SUFFIX USER5 USER3 HOME_LINE1 NAMEPREFIX BUSINESS_LINE1 HOME_CITY LASTATTEMPTDATE LASTRESULTS " +
            "LASTEMAILDATE LASTMEETDATE PERSONAL_EMAIL EDITDATE HOME_PHONE INSTANTMSGID FIRSTNAME BUSINESS_SUFFIX PAGER_SUFFIX " +
            "SALUTATION PAGER_PHONE LASTNAME FAX_PHONE HOME_LINE2 BUSINESS_EMAIL HOME_COUNTRYNAME HOME_SUFFIX LASTREACHDATE " +
            "BUSINESS_STATE ISIMPORTED REFERREDBY USER10 USER7 USER6 USER4 CREATEDATE USER2 USER1 BUSINESS_CITY BUSINESS_LINE3 " +
            "ISPRIVATE USER9 USER8 HOME_STATE ALTERNATE_SUFFIX JOBTITLE LASTLETTERDATE HOME_POSTALCODE BUSINESS_POSTALCODE MIDDLENAME";

        // Kept by the database itself (see Contact.Update), never by its callers.
        static readonly string[] KeptColumns = { "CREATEUSERNAME", "EDITUSERNAME", "MANAGERUSERNAME", "FIRSTNAME", "MIDDLENAME", "LASTNAME", "ISIMPORTED" };

        internal readonly Dictionary<Guid, Contact> Records = new Dictionary<Guid, Contact>();
        internal readonly List<ContactFieldDescriptor> Columns = new List<ContactFieldDescriptor>();
        internal int CustomFieldCount;
        internal ActFramework LockOwner;

        internal ContactDatabase()
        {
            foreach (string column in StandardColumns.Split(' '))
            {
                FieldDataType type = column.EndsWith("DATE") ? FieldDataType.Date : column.StartsWith("IS") ? FieldDataType.YesNo : FieldDataType.String;
                bool isReadOnly = (type == FieldDataType.Date && column != "BIRTHDATE") || KeptColumns.Contains(column);
                Columns.Add(new ContactFieldDescriptor("TBL_CONTACT", column, column, type, isReadOnly));
            }
            Columns.Add(new ContactFieldDescriptor("VWT_CONTACTACCESS", "ACCESS_LEVEL", "ACCESS_LEVEL", FieldDataType.String, true));
        }
    }
}
