/*
 * Declares the types that the add-in's callers and the add-in share: error codes, field
 * identifiers, the types of queued modifications and a struct for a whole contact. No member has
 * an explicit value except NONE, so a member's position is its number, and callers pass a FieldID
 * as its ordinal cast to UInt64, as Program does with (ulong)FieldID.FULLNAME. Inserting or
 * reordering members therefore changes the numbers that both sides must agree on.
 * ACT9ContactFields has one field for each FieldID member from FULLNAME to ACCESS_LEVEL, in the
 * same order, and none for the last five.
 */
using System;

namespace ACT12Addin
{
    /// <summary>
    /// Error codes that GetErrorCode reports. NONE means no error code; a failure with NONE still
    /// carries its text in GetErrorMessage.
    /// </summary>
    public enum ACT9MSG_ErrorCode
    {
        /// <summary>
        /// Only NONE is set, so the rest count on from it: MSG_NOT_FOUND_PAD is 1 and
        /// MSG_MODIFY_CONTACT_ERROR is 13, and Program's Check prints these names by casting the
        /// code.
        /// </summary>
        NONE = 0,
        MSG_NOT_FOUND_PAD,
        MSG_ACT_DATABASE_IS_BUSYING,
        MSG_NOT_FOUND_CLY,
        MSG_ADD_TAB_ERROR,
        MSG_GET_CONTACTID_ERROR,
        MSG_PREPARE_GETTING_GUID_ERROR,
        MSG_GET_GUID_ERROR,
        MSG_DELETE_CONTACT_ERROR,
        MSG_OPEN_EXISTED_CONTACT_ERROR,
        MSG_PREPARE_ADDING_CONTACT_ERROR,
        MSG_ILLEGAL_ADDRESS_VALUE,
        MSG_ADD_CONTACT_ERROR,
        MSG_MODIFY_CONTACT_ERROR
    }

    /// <summary>
    /// The fields that the Get/Add/Modify*FieldValue calls take. A member's name is the contact
    /// column it stands for ("TBL_CONTACT.&lt;name&gt;"); the last five are handled by the add-in.
    /// </summary>
    public enum FieldID
    {
        /// <summary>
        /// Numbered from 0 in order: FULLNAME is 0, ACCESS_LEVEL 68, BUSINESS_ADDR 69 and LOGO 73.
        /// </summary>
        FULLNAME,
        COMPANYNAME,
        TYPENUM,
        CREATEUSERNAME,
        EDITUSERNAME,
        MANAGERUSERNAME,
        BUSINESS_LINE2,
        BIRTHDATE,
        HOME_LINE3,
        MOBILE_PHONE,
        ALTERNATE_PHONE,
        CONTACTWEBADDRESS,
        SPOUSENAME,
        BUSINESS_PHONE,
        BUSINESS_COUNTRYNAME,
        DEPARTMENT,
        FAX_SUFFIX,
        NAMESUFFIX,
        NAMEPREFIX,
        CATEGORY,
        MOBILE_SUFFIX,
        USER5,
        USER3,
        HOME_LINE1,
        BUSINESS_LINE1,
        HOME_CITY,
        LASTATTEMPTDATE,
        LASTRESULTS,
        LASTEMAILDATE,
        LASTMEETDATE,
        PERSONAL_EMAIL,
        EDITDATE,
        HOME_PHONE,
        INSTANTMSGID,
        FIRSTNAME,
        BUSINESS_SUFFIX,
        PAGER_SUFFIX,
        SALUTATION,
        PAGER_PHONE,
        LASTNAME,
        FAX_PHONE,
        HOME_LINE2,
        BUSINESS_EMAIL,
        HOME_COUNTRYNAME,
        HOME_SUFFIX,
        LASTREACHDATE,
        BUSINESS_STATE,
        ISIMPORTED,
        REFERREDBY,
        USER10,
        USER7,
        USER6,
        USER4,
        CREATEDATE,
        USER2,
        USER1,
        BUSINESS_CITY,
        BUSINESS_LINE3,
        ISPRIVATE,
        USER9,
        USER8,
        HOME_STATE,
        ALTERNATE_SUFFIX,
        JOBTITLE,
        LASTLETTERDATE,
        HOME_POSTALCODE,
        BUSINESS_POSTALCODE,
        MIDDLENAME,
        ACCESS_LEVEL,
        /// <summary>
        /// Program passes the whole address as one string for this member, and ACT9ContactFields
        /// has no field for it or for the four after it.
        /// </summary>
        BUSINESS_ADDR,
        HOME_ADDR,
        /// <summary>
        /// Program passes its optional seventh argument, the card-front image, as the string for
        /// this member.
        /// </summary>
        CARD_FRONT,
        CARD_BACK,
        LOGO
    }

    /// <summary>The type of a queued modification, as UpdateFieldValue applies it.</summary>
    public enum FieldType
    {
        /// <summary>
        /// Also numbered from 0: Boolean 0, DateTime 1, Int32 2, String 3.
        /// </summary>
        Boolean,
        DateTime,
        Int32,
        String
    }

    /// <summary>A whole contact, as GetContact fills it and AddContact stores it.</summary>
    public struct ACT9ContactFields
    {
        public string FULLNAME;
        public string COMPANYNAME;
        public string TYPENUM;
        public string CREATEUSERNAME;
        public string EDITUSERNAME;
        public string MANAGERUSERNAME;
        public string BUSINESS_LINE2;
        /// <summary>
        /// The date fields are DateTime, a value type, so a struct that is never filled holds
        /// DateTime.MinValue in them, not null.
        /// </summary>
        public DateTime BIRTHDATE;
        public string HOME_LINE3;
        public string MOBILE_PHONE;
        public string ALTERNATE_PHONE;
        public string CONTACTWEBADDRESS;
        public string SPOUSENAME;
        public string BUSINESS_PHONE;
        public string BUSINESS_COUNTRYNAME;
        public string DEPARTMENT;
        public string FAX_SUFFIX;
        public string NAMESUFFIX;
        public string NAMEPREFIX;
        public string CATEGORY;
        public string MOBILE_SUFFIX;
        public string USER5;
        public string USER3;
        public string HOME_LINE1;
        public string BUSINESS_LINE1;
        public string HOME_CITY;
        public DateTime LASTATTEMPTDATE;
        public string LASTRESULTS;
        public DateTime LASTEMAILDATE;
        public DateTime LASTMEETDATE;
        public string PERSONAL_EMAIL;
        public DateTime EDITDATE;
        public string HOME_PHONE;
        public string INSTANTMSGID;
        public string FIRSTNAME;
        public string BUSINESS_SUFFIX;
        public string PAGER_SUFFIX;
        public string SALUTATION;
        public string PAGER_PHONE;
        public string LASTNAME;
        public string FAX_PHONE;
        public string HOME_LINE2;
        public string BUSINESS_EMAIL;
        public string HOME_COUNTRYNAME;
        public string HOME_SUFFIX;
        public DateTime LASTREACHDATE;
        public string BUSINESS_STATE;
        /// <summary>
        /// Like ISPRIVATE, a bool, so false both when it is unset and when it is stored as false.
        /// </summary>
        public bool ISIMPORTED;
        public string REFERREDBY;
        public string USER10;
        public string USER7;
        public string USER6;
        public string USER4;
        public DateTime CREATEDATE;
        public string USER2;
        public string USER1;
        public string BUSINESS_CITY;
        public string BUSINESS_LINE3;
        public bool ISPRIVATE;
        public string USER9;
        public string USER8;
        public string HOME_STATE;
        public string ALTERNATE_SUFFIX;
        public string JOBTITLE;
        public DateTime LASTLETTERDATE;
        public string HOME_POSTALCODE;
        public string BUSINESS_POSTALCODE;
        public string MIDDLENAME;
        /// <summary>
        /// Unlike the other columns, this field's FieldID member is the last one that
        /// ACT9ContactFields mirrors.
        /// </summary>
        public string ACCESS_LEVEL;
    }
}
