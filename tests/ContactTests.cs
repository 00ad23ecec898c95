/*
 * Exercises the add-in's contact calls on a private copy of the sample database. Each instance
 * logs on as Tester and runs Initialize, so the picture fields exist and the database starts with
 * one record, the user's own. Helpers keep the call orders the add-in expects: field values before
 * UpdateNewContact and AfterAddContact, and BeforeGetContactGuid before indexed GetContactGuid
 * calls with AfterGetContactGuid after them. Failed calls return false, and ErrorCode from the
 * base class reads the code they left.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Act.Framework.MutableEntities;
using ACT12Addin;
using Xunit;

namespace ACT12Addin.Tests
{
    public class ContactTests : SampleDatabase
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test logs on to its own fresh copy
        /// made by the base constructor. Initialize adds the Name Card picture fields that the
        /// picture checks read.
        /// </summary>
        public ContactTests()
        {
            Assert.True(card.LogOn(Pad, "Tester", ""));
            Assert.True(card.Initialize(Pad));
        }

        /// <summary>
        /// The add-in's field calls take the field identifier as a ulong, so each FieldID value is
        /// cast to its number.
        /// </summary>
        static ulong Id(FieldID field)
        {
            return (ulong)field;
        }

        /// <summary>
        /// Adds a contact with just a name and company and returns the guid UpdateNewContact gives.
        /// AfterAddContact ends the add, so IsAddingNewContact is false again afterwards.
        /// </summary>
        Guid AddContact(string fullName, string company)
        {
            Assert.True(card.AddStringFieldValue(Id(FieldID.FULLNAME), fullName));
            Assert.True(card.AddStringFieldValue(Id(FieldID.COMPANYNAME), company));
            Guid guid;
            Assert.True(card.UpdateNewContact(out guid));
            card.AfterAddContact();
            return guid;
        }

        /// <summary>
        /// Reads every contact's guid. The count comes first to size the array, then
        /// BeforeGetContactGuid opens the listing and indexes 0 to count-1 are read.
        /// AfterGetContactGuid closes the listing, and after that GetContactGuid fails.
        /// </summary>
        Guid[] List()
        {
            int count = 0;
            Assert.True(card.GetContactListCount(ref count));
            Assert.True(card.BeforeGetContactGuid());
            Guid[] ids = new Guid[count];
            for (int i = 0; i < count; i++)
            {
                Assert.True(card.GetContactGuid(i, ref ids[i]));
            }
            card.AfterGetContactGuid();
            return ids;
        }

        /// <summary>
        /// Reads one field as text. For a guid that matches no contact the call returns false with
        /// MSG_OPEN_EXISTED_CONTACT_ERROR, so the Assert fails there.
        /// </summary>
        string Get(Guid guid, FieldID field)
        {
            string value;
            Assert.True(card.GetStringFieldValue(ref guid, Id(field), out value));
            return value;
        }

        /// <summary>
        /// Gives the size of the picture that a named picture field holds. The using disposes the
        /// Image the add-in hands out once its Size is read.
        /// </summary>
        Size PictureSize(Guid guid, string displayName)
        {
            Image image;
            card.GetImageFromPictureField(ref guid, ref displayName, out image);
            using (image)
            {
                return image.Size;
            }
        }

        [Fact]
        public void ListGivesEveryContactsGuid()
        {
            // Two records exist: the added one and the user's own, whose full name is Tester.
            Guid added = AddContact("Jane Public", "Acme");
            Guid[] ids = List();
            Assert.Equal(2, ids.Length);
            Assert.Contains(added, ids);
            Assert.Equal("Tester", Get(ids.Single(id => id != added), FieldID.FULLNAME));

            // The guid starts as a real guid so the Equal below proves the failed call clears it
            // to Guid.Empty. List has already called AfterGetContactGuid, so index 0 fails.
            Guid guid = added;
            Assert.False(card.GetContactGuid(0, ref guid));
            Assert.Equal(ACT9MSG_ErrorCode.MSG_GET_GUID_ERROR, ErrorCode());
            Assert.Equal(Guid.Empty, guid);
            Assert.True(card.BeforeGetContactGuid());
            // Even with the listing open again, index ids.Length is one past the last record and
            // fails.
            Assert.False(card.GetContactGuid(ids.Length, ref guid));
        }

        [Fact]
        public void AddFieldByFieldStoresTheContactAndItsPicture()
        {
            // The same date also goes to CREATEDATE to show that the create date is not stored as
            // given: the read-back create date differs.
            DateTime birth = new DateTime(1980, 5, 17);
            Assert.False(card.IsAddingNewContact());
            Assert.True(card.AddStringFieldValue(Id(FieldID.FULLNAME), "Jane Q Public"));
            Assert.True(card.IsAddingNewContact());
            Assert.True(card.AddStringFieldValue(Id(FieldID.COMPANYNAME), "Acme Ltd"));
            Assert.True(card.AddStringFieldValue(Id(FieldID.JOBTITLE), "Buyer"));
            Assert.True(card.AddStringFieldValue(Id(FieldID.MOBILE_PHONE), "555-0100"));
            Assert.True(card.AddStringFieldValue(Id(FieldID.BUSINESS_ADDR), "1 Main St;Springfield;IL;62701;USA"));
            Assert.True(card.AddStringFieldValue(Id(FieldID.HOME_ADDR), "2 Side St;Flat 3;Shelbyville;IL;62565;USA"));
            // A picture field takes the path of an image file; the 60 by 40 JPEG comes back at
            // that size.
            Assert.True(card.AddStringFieldValue(Id(FieldID.CARD_FRONT), Picture("front", 60, 40)));
            Assert.True(card.AddDateTimeFieldValue(Id(FieldID.BIRTHDATE), birth));
            Assert.True(card.AddDateTimeFieldValue(Id(FieldID.CREATEDATE), birth));
            // ISPRIVATE set to true is read back both as the flag and as ACCESS_LEVEL "Private".
            Assert.True(card.AddBoolFieldValue(Id(FieldID.ISPRIVATE), true));
            Guid guid;
            Assert.True(card.UpdateNewContact(out guid));
            card.AfterAddContact();
            Assert.False(card.IsAddingNewContact());

            ACT9ContactFields fields = new ACT9ContactFields();
            Assert.True(card.GetContact(ref guid, ref fields));
            Assert.Equal(new[] { "Jane Q Public", "Acme Ltd", "Buyer", "555-0100" }, new[] { fields.FULLNAME, fields.COMPANYNAME, fields.JOBTITLE, fields.MOBILE_PHONE });
            Assert.Equal(new[] { "1 Main St", "", "", "Springfield", "IL", "62701", "USA" },
                new[] { fields.BUSINESS_LINE1, fields.BUSINESS_LINE2, fields.BUSINESS_LINE3, fields.BUSINESS_CITY, fields.BUSINESS_STATE, fields.BUSINESS_POSTALCODE, fields.BUSINESS_COUNTRYNAME });
            Assert.Equal(new[] { "2 Side StFlat 3", "Shelbyville" }, new[] { fields.HOME_LINE1, fields.HOME_CITY });
            Assert.Equal(birth, fields.BIRTHDATE);
            Assert.NotEqual(birth, fields.CREATEDATE);
            Assert.True(fields.ISPRIVATE);
            Assert.Equal("Private", fields.ACCESS_LEVEL);
            Assert.Equal(new Size(60, 40), PictureSize(guid, "Name Card-Front"));
        }

        [Fact]
        public void AddStringFieldValueRejectsAShortAddressAndCutsLongValues()
        {
            // An address of four parts is refused with MSG_ILLEGAL_ADDRESS_VALUE.
            Assert.False(card.AddStringFieldValue(Id(FieldID.BUSINESS_ADDR), "1 Main St;Springfield;IL;62701"));
            Assert.Equal(ACT9MSG_ErrorCode.MSG_ILLEGAL_ADDRESS_VALUE, ErrorCode());

            // The limit comes from the JOBTITLE column's StringSizeAttribute. A value 10
            // characters longer is accepted rather than refused and is stored cut to the limit, so
            // with a size of 50 the 60 x's read back as 50.
            int size = card.GetFieldDescriptors().Single(f => f.ColumnName == "JOBTITLE").Attributes.OfType<StringSizeAttribute>().Single().Size;
            Assert.True(card.AddStringFieldValue(Id(FieldID.JOBTITLE), new string('x', size + 10)));
            Guid guid;
            Assert.True(card.UpdateNewContact(out guid));
            Assert.Equal(new string('x', size), Get(guid, FieldID.JOBTITLE));
        }

        [Fact]
        public void AddContactStoresTheFieldsItLists()
        {
            // AddContact takes a whole record. Fields left unset read back empty (HOME_CITY), and
            // CREATEUSERNAME is the logged-on user.
            ACT9ContactFields fields = new ACT9ContactFields { FULLNAME = "John Roe", COMPANYNAME = "Roe & Co", JOBTITLE = "Owner", MOBILE_PHONE = "555-0100", MOBILE_SUFFIX = "12", BIRTHDATE = new DateTime(1975, 1, 2) };
            Assert.True(card.AddContact(ref fields));

            // AddContact gives back no guid, so the new contact is found by its full name.
            Guid guid = List().Single(id => Get(id, FieldID.FULLNAME) == "John Roe");
            ACT9ContactFields read = new ACT9ContactFields();
            Assert.True(card.GetContact(ref guid, ref read));
            Assert.Equal(new[] { "Roe & Co", "Owner", "555-0100", "12", "", "Tester" }, new[] { read.COMPANYNAME, read.JOBTITLE, read.MOBILE_PHONE, read.MOBILE_SUFFIX, read.HOME_CITY, read.CREATEUSERNAME });
            Assert.Equal(fields.BIRTHDATE, read.BIRTHDATE);
        }

        [Fact]
        public void ReadGivesFieldsJoinedAddressesAndPicturesAsTempFiles()
        {
            ACT9ContactFields fields = new ACT9ContactFields { FULLNAME = "Ann Lee", BUSINESS_LINE1 = "1 Main St", BUSINESS_LINE3 = "Suite 2", BUSINESS_CITY = "Springfield", BUSINESS_COUNTRYNAME = "USA", BIRTHDATE = new DateTime(1990, 3, 4) };
            Assert.True(card.AddContact(ref fields));
            Guid guid = List().Single(id => Get(id, FieldID.FULLNAME) == "Ann Lee");
            card.CloseExistedContact();
            string displayName = "Name Card-Front";
            Image front = new Bitmap(30, 20);
            card.SetImageToPictureField(ref guid, ref displayName, ref front);

            // Without ISPRIVATE the access level reads Public, and TYPENUM reads as the text
            // Contact.
            Assert.Equal("Contact", Get(guid, FieldID.TYPENUM));
            Assert.Equal("Public", Get(guid, FieldID.ACCESS_LEVEL));
            Assert.Equal("1 Main St, Suite 2;Springfield;;;USA", Get(guid, FieldID.BUSINESS_ADDR));
            // A picture field with no picture reads as an empty string; one with a picture reads
            // as the path of a temp file holding it.
            Assert.Equal("", Get(guid, FieldID.CARD_BACK));
            string path = Get(guid, FieldID.CARD_FRONT);
            Assert.StartsWith(Path.GetTempPath(), path);
            // Image.FromFile keeps the file open until the image is disposed, so the using must
            // close it before CloseExistedContact deletes the temp file below.
            using (Image saved = Image.FromFile(path))
            {
                Assert.Equal(new Size(30, 20), saved.Size);
            }
            DateTime birth;
            Assert.True(card.GetDateTimeFieldValue(ref guid, Id(FieldID.BIRTHDATE), out birth));
            Assert.Equal(fields.BIRTHDATE, birth);
            bool isPrivate;
            Assert.True(card.GetBoolFieldValue(ref guid, Id(FieldID.ISPRIVATE), out isPrivate));
            Assert.False(isPrivate);
            // Closing the contact deletes the temp picture file handed out above.
            card.CloseExistedContact();
            Assert.False(File.Exists(path));

            // A fresh guid matches no contact.
            Guid unknown = Guid.NewGuid();
            string value;
            Assert.False(card.GetStringFieldValue(ref unknown, Id(FieldID.FULLNAME), out value));
            Assert.Equal(ACT9MSG_ErrorCode.MSG_OPEN_EXISTED_CONTACT_ERROR, ErrorCode());
        }

        [Fact]
        public void ModifyStoresTheChangedValuesAndPicture()
        {
            // The Modify calls only queue edits for the guid; UpdateModifiedContact stores them.
            Guid guid = AddContact("Jane Public", "Acme");
            DateTime birth = new DateTime(1970, 7, 8);
            Assert.True(card.ModifyStringFieldValue(ref guid, Id(FieldID.FULLNAME), "Jane Doe"));
            Assert.True(card.ModifyStringFieldValue(ref guid, Id(FieldID.JOBTITLE), "Manager"));
            Assert.True(card.ModifyStringFieldValue(ref guid, Id(FieldID.MOBILE_PHONE), "555-0199"));
            Assert.True(card.ModifyStringFieldValue(ref guid, Id(FieldID.HOME_ADDR), "9 Elm St;Ogdenville;IL;62999;USA"));
            Assert.True(card.ModifyStringFieldValue(ref guid, Id(FieldID.CARD_BACK), Picture("back", 50, 30)));
            Assert.True(card.ModifyDateTimeFieldValue(ref guid, Id(FieldID.BIRTHDATE), birth));
            Assert.True(card.ModifyBoolFieldValue(ref guid, Id(FieldID.ISPRIVATE), true));
            Assert.True(card.UpdateModifiedContact(ref guid));
            card.CloseExistedContact();

            ACT9ContactFields fields = new ACT9ContactFields();
            Assert.True(card.GetContact(ref guid, ref fields));
            Assert.Equal(new[] { "Jane Doe", "Doe", "Manager", "555-0199", "", "9 Elm St", "Ogdenville", "Private" },
                new[] { fields.FULLNAME, fields.LASTNAME, fields.JOBTITLE, fields.MOBILE_PHONE, fields.MOBILE_SUFFIX, fields.HOME_LINE1, fields.HOME_CITY, fields.ACCESS_LEVEL });
            Assert.Equal(birth, fields.BIRTHDATE);
            Assert.Equal(new Size(50, 30), PictureSize(guid, "Name Card-Back"));
        }

        [Fact]
        public void ModifyRefusesAnotherGuidAndAnAddressOfOtherThanFiveParts()
        {
            // Two contacts are added so that an edit can be queued for one and committed with the
            // other's guid.
            Guid first = AddContact("Ann One", "X");
            Guid second = AddContact("Bob Two", "Y");
            Assert.True(card.ModifyStringFieldValue(ref first, Id(FieldID.JOBTITLE), "Clerk"));
            // UpdateModifiedContact with a guid other than the one being edited fails with
            // MSG_MODIFY_CONTACT_ERROR.
            Assert.False(card.UpdateModifiedContact(ref second));
            Assert.Equal(ACT9MSG_ErrorCode.MSG_MODIFY_CONTACT_ERROR, ErrorCode());

            // Modify refuses the six-part address that AddStringFieldValue accepts; only
            // street;city;state;postal code;country is allowed here.
            Assert.False(card.ModifyStringFieldValue(ref first, Id(FieldID.BUSINESS_ADDR), "Unit 4;1 Main St;Springfield;IL;62701;USA"));
            Assert.Equal(ACT9MSG_ErrorCode.MSG_ILLEGAL_ADDRESS_VALUE, ErrorCode());
            // The edit queued before the refusals is still applied.
            Assert.True(card.UpdateModifiedContact(ref first));
            card.CloseExistedContact();
            Assert.Equal("Clerk", Get(first, FieldID.JOBTITLE));
        }

        [Fact]
        public void DeleteRemovesAContactButNotTheUsersOwnRecord()
        {
            // The list holds the added contact plus the user's own record.
            Guid guid = AddContact("Jane Public", "Acme");
            Assert.Equal(2, List().Length);
            Assert.True(card.DeleteContact(ref guid));
            // Only the user's own record is left.
            Guid own = List().Single();

            // Deleting the logged-on user's own record fails with MSG_DELETE_CONTACT_ERROR and
            // leaves the record in place.
            Assert.False(card.DeleteContact(ref own));
            Assert.Equal(ACT9MSG_ErrorCode.MSG_DELETE_CONTACT_ERROR, ErrorCode());
            Assert.Single(List());
        }
    }
}
