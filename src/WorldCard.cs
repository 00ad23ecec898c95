/*
 * Connects COM clients to an Act.Framework contact database through WorldCard_Interface. It logs
 * on with an XML PAD file, makes sure three picture fields exist on contacts, and updates the
 * layout files so they show them. It also reads, adds, changes and deletes contacts. LogOn and
 * Initialize each pass their work to a thread-pool thread and poll a finish flag every 100 ms; the
 * inputs reach the thread through fields set before queueing. Reads and changes work on one cached
 * contact opened by GUID, with changes staged in a hashtable until UpdateModifiedContact writes
 * them. Additions collect on one lazily created contact that UpdateNewContact saves, and pictures
 * travel as JPEG file paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using Microsoft.VisualBasic;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.Entities;
using Act.Framework.InfoCenter;
using Act.Framework.MutableEntities;
using Act.Shared;
using Act.Shared.Collections;

namespace ACT12Addin
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("864A5C15-FB45-4bd3-8680-3D7DE03295D1")]
    [ComSourceInterfaces(typeof(WorldCard_Events))]
    public partial class WorldCard : WorldCard_Interface
    {
        /// <summary>
        /// Product name passed to the layout helpers in Initialize_Thread, both to test whether a
        /// layout already has the WorldCard layout and to create and modify that layout.
        /// </summary>
        const string m_ProductName = "WorldCard";

        /// <summary>
        /// The one framework session of this object, created in the constructor and used by LogOn,
        /// LogOff and every contact call; LogOn_Thread logs it off first when it is still logged on
        /// from an earlier call.
        /// </summary>
        Act.Framework.ActFramework m_ActFramework;

        /// <summary>
        /// Inputs passed from LogOn and Initialize to their worker threads: the public method
        /// stores them before queueing the work item, and the thread copies them into locals when
        /// it starts.
        /// </summary>
        string strXmlPADFile;
        string strUserName;
        string strPassword;
        /// <summary>
        /// bLogOnEnd ends the wait loop in LogOn and bLogOnSuccessful is the value LogOn returns;
        /// LogOn resets only bLogOnEnd, and each exit path of LogOn_Thread sets both.
        /// </summary>
        bool bLogOnEnd = false;
        bool bLogOnSuccessful = false;

        /// <summary>
        /// Same pair for Initialize and Initialize_Thread: the end flag stops the caller's polling
        /// and the success flag is returned.
        /// </summary>
        bool bInitialEnd = false;
        bool bInitialSuccessful = false;

        /// <summary>
        /// Lowercase hex MD5 of the PAD path joined to the user name. It is set after a successful
        /// logon and cleared when logon throws and on LogOff; while it is empty GetMD5Hash fails.
        /// </summary>
        string m_MD5Hash = "";
        /// <summary>
        /// Snapshot of all contacts taken by BeforeGetContactGuid, indexed by GetContactGuid and
        /// dropped by AfterGetContactGuid.
        /// </summary>
        Act.Framework.Contacts.ContactList m_GetContactGuid = null;

        /// <summary>
        /// Last error text and code, read back through GetErrorMessage and GetErrorCode. Many catch
        /// blocks store the exception text and set the code to NONE directly rather than through
        /// SetErrorMessage, so a caller can see code NONE together with a non-empty message after a
        /// failure.
        /// </summary>
        string m_ErrorMessage;
        ACT9MSG_ErrorCode m_ErrorCode = ACT9MSG_ErrorCode.NONE;

        /// <summary>
        /// Static counter for temporary JPEG names, shared by all instances; LogOn_Thread resets it
        /// to 0 and GetUniqueFilename advances it.
        /// </summary>
        static ulong m_UniqueFilenameCounter = 0;

        /// <summary>
        /// Display names of the three picture fields. Initialize_Thread creates fields under these
        /// names, and the picture get, add and modify paths look the fields up by them.
        /// </summary>
        string m_DisplayName_CardFront = "Name Card-Front";
        string m_DisplayName_CardBack = "Name Card-Back";
        string m_DisplayName_Logo = "Logo";

        /// <summary>
        /// Contact cached by OpenExistedContact for the Get* and Modify* calls; it is replaced when
        /// a call names a different GUID and dropped by CloseExistedContact.
        /// </summary>
        Act.Framework.Contacts.Contact m_ExistedContact = null;
        /// <summary>
        /// Changes staged for the cached contact, keyed by the bare FieldID name such as "JOBTITLE"
        /// with no table prefix. It is cleared when the cached contact changes and by
        /// CloseExistedContact, and UpdateFields reads it.
        /// </summary>
        Hashtable m_ModifyFields = new Hashtable();
        /// <summary>
        /// Temporary JPEG files written by GetStringFieldValue for the three picture fields;
        /// CloseExistedContact deletes the files at these paths.
        /// </summary>
        string m_Get_CardFrontPath = string.Empty;
        string m_Get_CardBackPath = string.Empty;
        string m_Get_LogoPath = string.Empty;

        /// <summary>
        /// Contact being built by the Add*FieldValue calls and the ID recorded when it was created;
        /// BeforeAddContact, UpdateNewContact and IsAddingNewContact accept the pair only while the
        /// contact's ID still equals m_NewContactGuid.
        /// </summary>
        Act.Framework.Contacts.Contact m_NewContact = null;
        Guid m_NewContactGuid = Guid.Empty;
        /// <summary>
        /// Image file paths given for the new contact's pictures; UpdateNewContact loads the ones
        /// whose files exist and then empties all three on every outcome.
        /// </summary>
        string m_Add_CardFrontPath = string.Empty;
        string m_Add_CardBackPath = string.Empty;
        string m_Add_LogoPath = string.Empty;

        /// <summary>
        /// Image file paths given for the cached existing contact; UpdateModifiedContact loads the
        /// ones whose files exist and then empties all three.
        /// </summary>
        string m_Modify_CardFrontPath = string.Empty;
        string m_Modify_CardBackPath = string.Empty;
        string m_Modify_LogoPath = string.Empty;

        util logUtil = new util();

        /// <summary>
        /// Creates the framework object only; no session exists until LogOn has finished.
        /// </summary>
        public WorldCard()
        {
        
            m_ActFramework = new Act.Framework.ActFramework();
        }

        /// <summary>
        /// Looks up a single contact by passing a one-element ID array to GetContactsByID; returns
        /// null when no contact has that ID.
        /// </summary>
        Act.Framework.Contacts.Contact GetContactReference(ref Guid in_GUID)
        {
            Guid[] ids;
            Act.Framework.Contacts.ContactList aContactList;
            ids = new Guid[1] { in_GUID };
            aContactList = m_ActFramework.Contacts.GetContactsByID(null, ids);
            if (aContactList.Count < 1)
            {
                return null;
            }
            return aContactList[0];
        }

         /// <summary>
         /// Runs the logon on a thread-pool thread and blocks the caller until it ends. The inputs
         /// go into fields that LogOn_Thread reads, bLogOnEnd is reset, and a loop runs until the
         /// worker sets that flag. Returns bLogOnSuccessful; details of a failure are left in
         /// m_ErrorCode and m_ErrorMessage. An exception while queueing returns false and keeps
         /// only the exception text.
         /// </summary>
         public bool LogOn(string in_XmlPADFile, string in_UserName, string in_Password)
        {
             try
            {
                strXmlPADFile = in_XmlPADFile;
                strUserName = in_UserName;
                strPassword = in_Password;
                // Must be cleared before the work item is queued; a true value left over from an
                // earlier call would end the wait loop at once.
                bLogOnEnd = false;
				logUtil.WriteLine("initialize LogOn thread");
				System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(LogOn_Thread), null);
				logUtil.WriteLine("initialize LogOn thread ok");
				
                // Polls about ten times a second, creating a new Win32FuncInvoker and calling
                // PeekMessage_win32 before each 100 ms sleep.
                while (!bLogOnEnd)
                {
                    Win32FuncInvoker win32Invoker = new Win32FuncInvoker();
                    win32Invoker.PeekMessage_win32();
                    System.Threading.Thread.Sleep(100);
                }
				logUtil.WriteLine("initialize end");
                return bLogOnSuccessful;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
				logUtil.WriteLine("exception when LogOn(): " + m_ErrorMessage);
                return false;
            }
        }

        /// <summary>
        /// Worker for LogOn. It checks that the PAD file exists, runs CheckLocationTag on it,
        /// closes any open session, logs on and stores the MD5 of path plus user name. Every exit
        /// sets bLogOnEnd, which releases LogOn. A missing file sets MSG_NOT_FOUND_PAD; an
        /// exception keeps its message, clears m_MD5Hash and reports failure.
        /// </summary>
        public void LogOn_Thread(object o)
        {
			logUtil.WriteLine("LogOn_Thread start");
			string in_XmlPADFile = strXmlPADFile;
			string in_UserName = strUserName;
			string in_Password = strPassword;
			
			logUtil.WriteLine("in_XmlPADFile:" + in_XmlPADFile);
			logUtil.WriteLine("in_UserName:" + in_UserName);
			
            try
            {
                // Restarts temp-file numbering for each logon; GetUniqueFilename skips names whose
                // files already exist, so restarting at 0 cannot return a path that is already on
                // disk.
                m_UniqueFilenameCounter = 0;
                if (System.IO.File.Exists(in_XmlPADFile) == false)
                {
					logUtil.WriteLine("File.Exists(in_XmlPADFile) == false:");
                    SetErrorMessage(ACT9MSG_ErrorCode.MSG_NOT_FOUND_PAD);
                    bLogOnEnd = true;
                    bLogOnSuccessful = false;
					logUtil.WriteLine("Logon failed");
                    return;
                }

                LayoutModifier.Modifier.CheckLocationTag(in_XmlPADFile);

                // A session left open by an earlier LogOn is closed before the new logon, so one
                // object can be moved to another PAD file or user.
                if (m_ActFramework.IsLoggedOn == true)
                {
					logUtil.WriteLine("m_ActFramework.IsLoggedOn == true,LogOff");
                    m_ActFramework.LogOff();
                }
				logUtil.WriteLine("m_ActFramework.LogOn");
                m_ActFramework.LogOn(in_XmlPADFile, in_UserName, in_Password);
				logUtil.WriteLine("m_ActFramework.LogOn ok");
                // The hash input is the PAD path followed directly by the user name, with no
                // separator; for example "db.pad" and "u" hash the string "db.padu". The password
                // is not part of it.
                m_MD5Hash = CreateMD5HashString(in_XmlPADFile + in_UserName);
				logUtil.WriteLine("CreateMD5HashString ok");
				
                // Clears the code and the leftover message before the success flags are set.
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                bLogOnEnd = true;
                bLogOnSuccessful = true;
				logUtil.WriteLine("LogOn_Thread end");
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_MD5Hash = string.Empty;
				logUtil.WriteLine("Exception when log on:" + m_ErrorMessage);
                bLogOnEnd = true;
                bLogOnSuccessful = false;
				logUtil.WriteLine("Logon failed");
            }
        }

        /// <summary>
        /// Polls CanILockImmediately until it reports true or the wait runs out. After the first
        /// check, each failed pass sleeps 500 ms and rechecks. On the eleventh failed pass count
        /// becomes 11 and the method gives up, after about 5.5 seconds, returning false with
        /// MSG_ACT_DATABASE_IS_BUSYING. An exception from the framework is stored and rethrown to
        /// the caller.
        /// </summary>
        public bool CanDatabasebeLocked()
        {
			logUtil.WriteLine("----CanDatabasebeLocked start");
            try
            {
                bool bResult;
                int count = 0;
                bResult = m_ActFramework.Database.CanILockImmediately();
                while (bResult == false)
                {
                    System.Threading.Thread.Sleep(500);
                    count++;
                    if (count > 10)
                    {
						logUtil.WriteLine("----wait time for locking database exceeds 5 seconds");
                        SetErrorMessage(ACT9MSG_ErrorCode.MSG_ACT_DATABASE_IS_BUSYING);
                        return false;
                    }
                    bResult = m_ActFramework.Database.CanILockImmediately();
                }
				logUtil.WriteLine("----CanDatabasebeLocked : true");
                return true;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
				logUtil.WriteLine("exception when CanDatabasebeLocked: " + m_ErrorMessage);
                throw Error;
            }
        }

        /// <summary>
        /// Same hand-off as LogOn, for creating the picture fields and updating the layouts. It
        /// returns bInitialSuccessful, which is true even when only the layout steps failed, so
        /// callers must also check GetErrorCode for MSG_NOT_FOUND_CLY or MSG_ADD_TAB_ERROR.
        /// </summary>
        public bool Initialize(string in_XmlPADFile)
        {
            try
            {
                strXmlPADFile = in_XmlPADFile;
                bInitialEnd = false;
				logUtil.WriteLine("Initialize() : start initial thread ");
				System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(Initialize_Thread), null);
				logUtil.WriteLine("Initialize() : start initial thread ok");
				
                // Same polling as in LogOn: PeekMessage_win32 then a 100 ms sleep until
                // Initialize_Thread sets bInitialEnd.
                while (!bInitialEnd)
                {
                    Win32FuncInvoker win32Invoker = new Win32FuncInvoker();
                    win32Invoker.PeekMessage_win32();
                    System.Threading.Thread.Sleep(100);
                }
				logUtil.WriteLine("Initialize() end");
                return bInitialSuccessful;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
				logUtil.WriteLine("exception when Initialize(): " + m_ErrorMessage);
                return false;
            }
        }

        /// <summary>
        /// Worker for Initialize. It unlocks the database, creates or finds the card-front,
        /// card-back and logo picture fields, then adds the card layout to each layout file listed
        /// for the PAD that does not have it yet. Every exit sets bInitialEnd; only an exception
        /// reports failure.
        /// </summary>
        public void Initialize_Thread(object o)
        {
			logUtil.WriteLine("Initialize_Thread() start");
            string in_XmlPADFile = strXmlPADFile;
            try
            {
                // Releases any lock left on the database before the schema work; the field helpers
                // below take and release their own SchemaChanges lock.
                m_ActFramework.Database.UnlockDatabase();
                string ActualColumnName_NameCardFront;
                string ActualColumnName_NameCardBack;
                string ActualColumnName_Logo;
                bool AddFieldResult = false;
				logUtil.WriteLine("AddPictureField");
                // AddFieldResult is overwritten by each call, so only the third (logo) result
                // decides whether the layouts are updated below. The column names come back
                // through out even when a call gives up after its retries.
                AddFieldResult = AddPictureField(ref m_DisplayName_CardFront, out ActualColumnName_NameCardFront);
				logUtil.WriteLine("AddPictureField ok");
				logUtil.WriteLine("AddPictureField2 ");
                AddFieldResult = AddPictureField(ref m_DisplayName_CardBack, out ActualColumnName_NameCardBack);
				logUtil.WriteLine("AddPictureField2 ok");
				logUtil.WriteLine("AddPictureField3 ");
                AddFieldResult = AddPictureField(ref m_DisplayName_Logo, out ActualColumnName_Logo);
				logUtil.WriteLine("AddPictureField3 ok ");

                // Replaces any busy code set by the AddPictureField retries above, so only the
                // layout codes set after this point reach the caller.
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);

                if (AddFieldResult == true)
                {
					logUtil.WriteLine("AddFieldResult :true ");
                    string[] CLYFiles = LayoutModifier.Modifier.GetLayouts(in_XmlPADFile);
                    // A null list and an empty list are handled alike: MSG_NOT_FOUND_CLY is set,
                    // but the thread still ends with success.
                    if (CLYFiles == null)
                    {
                        SetErrorMessage(ACT9MSG_ErrorCode.MSG_NOT_FOUND_CLY);
                        bInitialEnd = true;
                        bInitialSuccessful = true;
						logUtil.WriteLine("CLYFiles == null");
                        return;
                    }
                    if (CLYFiles.Length <= 0)
                    {
                        SetErrorMessage(ACT9MSG_ErrorCode.MSG_NOT_FOUND_CLY);
                        bInitialEnd = true;
                        bInitialSuccessful = true;
						logUtil.WriteLine("CLYFiles.Length <= 0");
                        return;
                    }

                    
                    
					logUtil.WriteLine("Initialize_Thread,Modifier layout ");
                    LayoutModifier.Modifier layoutModifier = new LayoutModifier.Modifier();
                    // Layout field references take the form "TBL_CONTACT.<column>", using the
                    // column names the framework returned when the picture fields were found or
                    // created.
                    layoutModifier.FieldName_NameCardFront = string.Format("TBL_CONTACT.{0}", ActualColumnName_NameCardFront);
                    layoutModifier.FieldName_NameCardBack = string.Format("TBL_CONTACT.{0}", ActualColumnName_NameCardBack);
                    layoutModifier.FieldName_Logo = string.Format("TBL_CONTACT.{0}", ActualColumnName_Logo);
                    // A layout that already has the WorldCard layout is skipped. A failed Modify
                    // sets MSG_ADD_TAB_ERROR but does not stop the loop, so later files are still
                    // processed and the last code set is the one the caller sees.
                    for (int i = 0; i < CLYFiles.Length; i++)
                    {
                        if (LayoutModifier.Modifier.HasWorldCardLayout(CLYFiles[i], m_ProductName) == false)
                        {
                            LayoutModifier.Modifier.CreateWorldCardLayoutPath(CLYFiles[i], m_ProductName);
                            string OutputXMLFile;
                            if (layoutModifier.Modify(CLYFiles[i], System.IO.Path.GetDirectoryName(CLYFiles[i]), out OutputXMLFile, m_ProductName) == false)
                            {
                                SetErrorMessage(ACT9MSG_ErrorCode.MSG_ADD_TAB_ERROR);
                            }
                        }
                    }
                }
				logUtil.WriteLine("Modifier layout ok,Initialize_Thread() end");
                bInitialEnd = true;
                bInitialSuccessful = true;
            }
            catch (Exception Error)
            {
                // The exception text is kept, the code is set to NONE, and failure is reported to
                // Initialize.
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
				logUtil.WriteLine("exception when initialize: " + m_ErrorMessage);
                bInitialEnd = true;
                bInitialSuccessful = false;
            }
        }

        /// <summary>
        /// Ends the session only when it is logged on, clearing the MD5 hash with it;
        /// SuppressFinalize and the ISWin32API PostMessage call run in either case.
        /// </summary>
        public void LogOff()
        {
            if (m_ActFramework.IsLoggedOn == true)
            {
                m_MD5Hash = string.Empty;
                m_ActFramework.LogOff();
            }
            System.GC.SuppressFinalize(this);
            ISWin32API win32API = new ISWin32API();
            win32API.PostMessage();
        }

        /// <summary>
        /// Hashes the string's bytes in the system default encoding and writes the 16-byte digest
        /// as 32 lowercase hex characters, two per byte through "x2". Machines with different
        /// default code pages can therefore hash the same non-ASCII text differently.
        /// </summary>
        string CreateMD5HashString(string in_String)
        {
            System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create();
            byte[] aByte = md5Hash.ComputeHash(System.Text.Encoding.Default.GetBytes(in_String));
            System.Text.StringBuilder StrBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < aByte.Length; i++)
            {
                StrBuilder.Append(aByte[i].ToString("x2"));
            }
            return StrBuilder.ToString();
        }

        /// <summary>
        /// Copies the logon hash out and sets in_Length to its length, which is 32 after a
        /// successful logon. Before logon, after LogOff or after a failed logon the hash is empty,
        /// so the method returns false with MSG_GET_CONTACTID_ERROR.
        /// </summary>
        public bool GetMD5Hash(out string out_Result, ref int in_Length)
        {
            if (m_MD5Hash.Length > 0)
            {
                out_Result = m_MD5Hash;
                in_Length = m_MD5Hash.Length;
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                return true;
            }
            else
            {
                in_Length = 0;
                out_Result = string.Empty;
                SetErrorMessage(ACT9MSG_ErrorCode.MSG_GET_CONTACTID_ERROR);
                return false;
            }
        }

        /// <summary>
        /// Counts contacts by fetching the whole list with GetContacts(null) and reading its Count;
        /// after an exception the count is 0, the text is kept and false is returned.
        /// </summary>
        public bool GetContactListCount(ref int out_Count)
        {
			logUtil.WriteLine("GetContactListCount start ");
            try
            {
                Act.Framework.Contacts.ContactList aContactList = m_ActFramework.Contacts.GetContacts(null);
                out_Count = aContactList.Count;
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
				logUtil.WriteLine("GetContactListCount: " + out_Count);
                return true;
            }
            catch (Exception Error)
            {
                out_Count = 0;
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
				logUtil.WriteLine("exception when GetContactListCount: " + m_ErrorMessage);
                return false;
            }
        }

        /// <summary>
        /// First step of the GUID enumeration: take the snapshot here, call GetContactGuid with
        /// indexes from 0 to the snapshot's count minus one, then call AfterGetContactGuid. Calling
        /// this again replaces the earlier snapshot; a null list gives
        /// MSG_PREPARE_GETTING_GUID_ERROR.
        /// </summary>
        public bool BeforeGetContactGuid()
        {
            if (m_GetContactGuid != null)
            {
                m_GetContactGuid = null;
            }
            try
            {
                m_GetContactGuid = m_ActFramework.Contacts.GetContacts(null);
                if (m_GetContactGuid == null)
                {
                    SetErrorMessage(ACT9MSG_ErrorCode.MSG_PREPARE_GETTING_GUID_ERROR);
                    return false;
                }
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                return true;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                return false;
            }
        }

        /// <summary>
        /// Reads the ID at in_Index from the snapshot. Without a snapshot it fails with
        /// MSG_GET_GUID_ERROR; an index outside the list lands in the catch, with out_GUID set to
        /// Guid.Empty and the exception text kept.
        /// </summary>
        public bool GetContactGuid(int in_Index, ref Guid out_GUID)
        {
            try
            {
                if (m_GetContactGuid != null)
                {
                    out_GUID = m_GetContactGuid[in_Index].ID;
                    SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                    return true;
                }
                else
                {
                    out_GUID = Guid.Empty;
                    SetErrorMessage(ACT9MSG_ErrorCode.MSG_GET_GUID_ERROR);
                    return false;
                }
            }
            catch (Exception Error)
            {
                out_GUID = Guid.Empty;
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                return false;
            }
        }

        /// <summary>
        /// Drops the snapshot; GetContactGuid then fails until BeforeGetContactGuid runs again.
        /// </summary>
        public void AfterGetContactGuid()
        {
            m_GetContactGuid = null;
        }

        public void GetErrorMessage(out string out_ErrorMessage)
        {
            out_ErrorMessage = m_ErrorMessage;
        }

        /// <summary>
        /// Returns the int value of the ACT9MSG_ErrorCode member.
        /// </summary>
        public void GetErrorCode(ref int out_ErrorCode)
        {
            out_ErrorCode = (int)m_ErrorCode;
        }

        /// <summary>
        /// Sets the code but clears the message only for NONE. For any other code, text stored by
        /// an earlier caught exception stays next to the new code; for example, a later
        /// MSG_ADD_TAB_ERROR keeps the older exception text.
        /// </summary>
        void SetErrorMessage(ACT9MSG_ErrorCode in_ErrorCode)
        {
            m_ErrorCode = in_ErrorCode;
            if (in_ErrorCode == ACT9MSG_ErrorCode.NONE)
            {
                m_ErrorMessage = string.Empty;
            }
        }

        #region interface for get data

        #region DeleteContact

        /// <summary>
        /// Deletes the contact only when its type is ContactType.Contact; other types return false
        /// with MSG_DELETE_CONTACT_ERROR. An unknown GUID leaves GetContactReference returning
        /// null, and the method ends in the catch. A successful delete is followed by
        /// ISWin32API.PostMessage, as after adds and saved changes.
        /// </summary>
        public bool DeleteContact(ref Guid in_GUID)
        {
            try
            {
                Act.Framework.Contacts.Contact delContact = GetContactReference(ref in_GUID);
                if (delContact.ContactType == ContactType.Contact)
                {
                    m_ActFramework.Contacts.DeleteContact(delContact);
                    ISWin32API win32 = new ISWin32API();
                    win32.PostMessage();
                    SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                    return true;
                }
                else
                {
                    SetErrorMessage(ACT9MSG_ErrorCode.MSG_DELETE_CONTACT_ERROR);
                    return false;
                }
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                return false;
            }
        }

        #endregion

        #region custom fields

        /// <summary>
        /// Looks up a contact field descriptor and retries while the helper signals an exception
        /// through exceptionOccurs. Each retry waits one second, so the lookup runs up to eleven
        /// times over about eleven seconds before MSG_ACT_DATABASE_IS_BUSYING is set. Whatever the
        /// last attempt produced is returned, and callers decide found or missing by a null test.
        /// </summary>
        Act.Framework.Contacts.ContactFieldDescriptor GetCustomFieldDescriptor(ref string in_DisplayName, FieldDataType in_FieldDataType)
        {
			logUtil.WriteLine("GetCustomFieldDescriptor start");
            bool exceptionOccurs;
            int count = 0;
            exceptionOccurs = false;
            Act.Framework.Contacts.ContactFieldDescriptor resField = GetCustomFieldDescriptorinACTDatabase(ref in_DisplayName, in_FieldDataType, ref exceptionOccurs);
            while (exceptionOccurs == true)
            {
                System.Threading.Thread.Sleep(1000);
                count++;
                if (count > 10)
                {
					logUtil.WriteLine("retrying GetCustomFieldDescriptor() exceeds 10 times");
                    SetErrorMessage(ACT9MSG_ErrorCode.MSG_ACT_DATABASE_IS_BUSYING);
                    return resField;
                }
				logUtil.WriteLine("GetCustomFieldDescriptorinACTDatabase fail, retry:" + Convert.ToString(count) + "time(s)");
                resField = GetCustomFieldDescriptorinACTDatabase(ref in_DisplayName, in_FieldDataType, ref exceptionOccurs);
            }
            return resField;
        }

        /// <summary>
        /// Turns the retried descriptor lookup into a bool plus the field's database column name,
        /// which is empty when the field is missing.
        /// </summary>
        bool IsCustomFieldExisted(ref string in_DisplayName, FieldDataType in_FieldDataType, out string out_ColumnName)
        {			
			logUtil.WriteLine("GetCustomFieldDescriptor");
            Act.Framework.Contacts.ContactFieldDescriptor checkFieldName = GetCustomFieldDescriptor(ref in_DisplayName, in_FieldDataType);
			logUtil.WriteLine("GetCustomFieldDescriptor ok");
            if (checkFieldName != null)
            {
                out_ColumnName = checkFieldName.ColumnName;
                return true;
            }
            else
            {
                out_ColumnName = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Creates a custom contact field with the given display name and type. The database is
        /// locked for schema changes only when CanDatabasebeLocked succeeds within its wait;
        /// otherwise the method goes on without the lock. The field is not primary, not tracked and
        /// may be empty. The database is unlocked after success and after failure, and exceptions
        /// are rethrown.
        /// </summary>
        FieldDescriptor AddCustomField(ref string in_DisplayName, FieldDataType in_FieldDataType, int in_Length)
        {
            try
            {
				logUtil.WriteLine("---AddCustomField start");
                if (CanDatabasebeLocked())
                {
					logUtil.WriteLine("---LockDatabase (SchemaChanges)");
					m_ActFramework.Database.LockDatabase(DatabaseLockReason.SchemaChanges);
                }
                FieldDescriptor fd = null;
				logUtil.WriteLine("---AddCustomField, new FieldDescriptor");
                fd = new Act.Framework.Database.FieldDescriptor(in_DisplayName, RecordType.Contact, in_FieldDataType);
                if (fd != null)
                {
                    fd.IsPrimary = false;
                    fd.IsTracked = false;
                    fd.AllowEmpty = true;
                    // Only String fields get a length attribute, so the 0 passed for picture
                    // fields is never used.
                    if (in_FieldDataType == FieldDataType.String)
                    {
                        fd.Attributes[FieldProperty.Length] = new LengthAttribute(in_Length);
                    }
                }
				logUtil.WriteLine("---AddCustomField, save to database");
				m_ActFramework.Fields.Save(fd);
				logUtil.WriteLine("---AddCustomField, save to database ok");
                
				logUtil.WriteLine("---UnlockDatabase");
                m_ActFramework.Database.UnlockDatabase();
                return fd;
            }
            catch (Exception Error)
            {
				logUtil.WriteLine("---UnlockDatabase, exception when AddCustomField");
                m_ActFramework.Database.UnlockDatabase();
                throw Error;
            }
        }

        /// <summary>
        /// Builds the next free name of the form "&lt;dir&gt;&lt;separator&gt;_ACT9Addin_&lt;n&gt;.JPG",
        /// with the system's directory separator (\ on Windows). Example:
        /// for "C:\Temp" with the counter at 3 and _ACT9Addin_3.JPG already present, it returns
        /// "C:\Temp\_ACT9Addin_4.JPG" and leaves the counter at 5. The counter is static, so it is
        /// shared by all instances.
        /// </summary>
        public string GetUniqueFilename(string in_Directory, string in_Seed)
        {
            if (System.IO.Directory.Exists(in_Directory))
            {
                System.Text.StringBuilder strBuilder = new System.Text.StringBuilder(in_Directory);
                // Checks the last character so a trailing separator is not doubled.
                // Directory.Exists has already rejected an empty path, so the index is valid.
                if (strBuilder[strBuilder.Length - 1] != System.IO.Path.DirectorySeparatorChar)
                {
                    strBuilder.Append(System.IO.Path.DirectorySeparatorChar);
                }
                System.Text.StringBuilder strBuilderResult;
                // Each pass uses up one counter value whether or not the name is free; the loop
                // stops at the first name with no file on disk.
                do
                {
                    strBuilderResult = new System.Text.StringBuilder(strBuilder.ToString());
                    strBuilderResult.Append(string.Format("_ACT9Addin_{0}", m_UniqueFilenameCounter));
                    strBuilderResult.Append(".JPG");
                    m_UniqueFilenameCounter++;
                } while (System.IO.File.Exists(strBuilderResult.ToString()));

                return strBuilderResult.ToString();
            }
            else
            {
                // in_Directory must exist; callers pass the user's temp folder from
                // SpecialDirectories.Temp.
                throw new Exception("GetUniqueFilename() parameter 1: The directory doesn't exist.");
            }
        }

        /// <summary>
        /// Reads a picture field from a contact object and casts the stored value to Image. A
        /// missing field descriptor throws an exception that names the display name; the callers in
        /// GetStringFieldValue check the image for null before saving it.
        /// </summary>
        void GetImageFromPictureField(ref Act.Framework.Contacts.Contact in_Contact, ref string in_DisplayName, out System.Drawing.Image out_Image)
        {
            Act.Framework.Contacts.ContactFieldDescriptor cfd = GetCustomFieldDescriptor(ref in_DisplayName, FieldDataType.Picture);
            if (cfd != null)
            {
                try
                {
                    //Get the image
                    out_Image = (Image)cfd.GetValue(in_Contact);
                }
                catch (Exception Error)
                {
                    throw Error;
                }
            }
            else
            {
                out_Image = null;
                throw new Exception(string.Format("The Field: {0} is not found.", in_DisplayName));
            }
        }

        /// <summary>
        /// Fetches the contact by GUID before reading; an unknown GUID passes a null contact on to
        /// the descriptor's GetValue.
        /// </summary>
        public void GetImageFromPictureField(ref Guid in_GUID, ref string in_DisplayName, out System.Drawing.Image out_Image)
        {
            Act.Framework.Contacts.Contact GetContact = GetContactReference(ref in_GUID);
            GetImageFromPictureField(ref GetContact, ref in_DisplayName, out out_Image);
        }

        /// <summary>
        /// Stores an image in a picture field and saves the contact with Update, then reads the
        /// field back. A missing field is reported before a missing image; both cases throw rather
        /// than setting an error code, so the caller's catch handles them.
        /// </summary>
        void SetImageToPictureField(ref Act.Framework.Contacts.Contact in_Contact, ref string in_DisplayName, ref System.Drawing.Image in_Image)
        {
            Act.Framework.Contacts.ContactFieldDescriptor cfd = GetCustomFieldDescriptor(ref in_DisplayName, FieldDataType.Picture);
            if (cfd != null && in_Image != null)
            {
                try
                {
                    //Set the image
                    cfd.SetValue(in_Contact, in_Image);
                    in_Contact.Update();   

                    //Get the image
                    Image getImage;
                    // Reads the picture back through the Guid overload, which fetches the contact
                    // again by its ID and looks the field up again; the returned image is not used
                    // here, so this step only matters when it throws.
                    Guid FindContactGuid = in_Contact.ID;
                    GetImageFromPictureField(ref FindContactGuid, ref in_DisplayName, out getImage);
                }
                catch (Exception Error)
                {
                    throw Error;
                }
            }
            else
            {
                if (cfd == null)
                {
                    throw new Exception(string.Format("The Field: {0} is not found.", in_DisplayName));
                }
                else if (in_Image == null)
                {
                    throw new Exception("The image is not found.");
                }
            }
        }

        /// <summary>
        /// GUID-based entry point: resolves the contact with GetContactReference, then stores the
        /// image through the private overload.
        /// </summary>
        public void SetImageToPictureField(ref Guid in_GUID, ref string in_DisplayName, ref System.Drawing.Image in_Image)
        {
            Act.Framework.Contacts.Contact SetContact = GetContactReference(ref in_GUID);
            SetImageToPictureField(ref SetContact, ref in_DisplayName, ref in_Image);
        }

        /// <summary>
        /// Creates the picture field or finds it, retrying while AddPictureFieldtoACTDatabase
        /// reports an exception. Each retry waits one second and at most eleven attempts are made;
        /// after that it returns false with MSG_ACT_DATABASE_IS_BUSYING. It returns true as soon as
        /// an attempt ends without the exception flag, whatever that attempt returned.
        /// </summary>
        public bool AddPictureField(ref string in_DisplayName, out string out_ColumnName)
        {
			logUtil.WriteLine("-AddPictureField start");
            bool exceptionOccurs = false;
            AddPictureFieldtoACTDatabase(ref in_DisplayName, out out_ColumnName, ref exceptionOccurs);
            int count = 0;
            while (exceptionOccurs == true)
            {
                System.Threading.Thread.Sleep(1000);
                count++;
                if (count > 10)
                {
					logUtil.WriteLine("-retrying AddPictureField() exceeds 10 times");
                    SetErrorMessage(ACT9MSG_ErrorCode.MSG_ACT_DATABASE_IS_BUSYING);
                    return false;
                }
				logUtil.WriteLine("-AddPictureFieldtoACTDatabase fail, retry: " + Convert.ToString(count) + " time(s)");
                AddPictureFieldtoACTDatabase(ref in_DisplayName, out out_ColumnName, ref exceptionOccurs);
            }
            return true;
        }

        /// <summary>
        /// Adds a picture field when none with this display name exists and returns its column
        /// name. When the field already exists, it locks the schema, deletes any contact field
        /// whose column name equals the display name, and unlocks. Exceptions are caught and
        /// reported through bExceptionOccurs so AddPictureField can retry.
        /// </summary>
        public bool AddPictureFieldtoACTDatabase(ref string in_DisplayName, out string out_ColumnName, ref bool bExceptionOccurs)
        {
            bExceptionOccurs = false;
			logUtil.WriteLine("--AddPictureFieldtoACTDatabase start");
            if (IsCustomFieldExisted(ref in_DisplayName, FieldDataType.Picture, out out_ColumnName) == false)
            {
				logUtil.WriteLine("--AddPictureFieldtoACTDatabase:IsCustomFieldExisted == false");
                try
                {
					logUtil.WriteLine("--AddCustomField");
                    // Picture fields take no length, so 0 is passed and never used.
                    Act.Framework.Database.FieldDescriptor pic = AddCustomField(ref in_DisplayName, FieldDataType.Picture, 0);
					logUtil.WriteLine("--AddCustomField ok");
                    if (pic != null)
                    {
                        // The column name the framework gave the new field; Initialize_Thread
                        // writes it into the layouts.
                        out_ColumnName = pic.ColumnName;
                        bExceptionOccurs = false;
                        return true;
                    }
                    else
                    {
                        bExceptionOccurs = false;
                        return false;
                    }
                }
                catch (Exception Error)
                {
                    // Flags a retry for AddPictureField; the database is unlocked again here after
                    // the unlock in AddCustomField's own catch.
                    bExceptionOccurs = true;
					logUtil.WriteLine("--UnlockDatabase");
					logUtil.WriteLine("--Exception occurs when AddCustomField :" + Error.Message);
                    m_ActFramework.Database.UnlockDatabase();
                    return false;
                }
            }
            else
            {
				logUtil.WriteLine("--AddPictureFieldtoACTDatabase:IsCustomFieldExisted == true");
                try
                {
                    //must lockdatabase for FieldDescriptor
                    if (CanDatabasebeLocked())
                    {
						logUtil.WriteLine("--LockDatabase");
                        m_ActFramework.Database.LockDatabase(DatabaseLockReason.SchemaChanges);
                    }

					logUtil.WriteLine("--FieldDescriptor");
                    // Searches the contact fields for one whose column name equals the display
                    // name; with no match nothing is deleted, out_ColumnName keeps the column
                    // found by IsCustomFieldExisted, and the method returns true.
                    FieldDescriptor pic1 = new FieldDescriptor(in_DisplayName, RecordType.Contact, FieldDataType.Picture);
					logUtil.WriteLine("--GetFields");
                    FieldDescriptorCollection fields = m_ActFramework.Fields.GetFields(RecordType.Contact);
					logUtil.WriteLine("--FindByColumnName");
                    FieldDescriptor picField1 = fields.FindByColumnName(in_DisplayName);
					logUtil.WriteLine("--FindByColumnName ok");
                    if (picField1 != null)
                    {
						logUtil.WriteLine("--Delete picField1");
                        m_ActFramework.Fields.Delete(picField1);
						logUtil.WriteLine("--Delete picField1 ok");
                    }
                    bExceptionOccurs = false;
					logUtil.WriteLine("--UnlockDatabase");
                    // Unlocked on this path whether or not a field was deleted.
                    m_ActFramework.Database.UnlockDatabase();
                    return true;
                }
                catch (Exception Error)
                {
                    bExceptionOccurs = true;
					logUtil.WriteLine("--UnlockDatabase");
					logUtil.WriteLine("--Exception occurs when AddPictureField :" + Error.Message);
                    m_ActFramework.Database.UnlockDatabase();
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the descriptors of all contact fields straight from the framework.
        /// </summary>
        public Act.Framework.Contacts.ContactFieldDescriptor[] GetFieldDescriptors()
        {
            return m_ActFramework.Contacts.GetContactFieldDescriptors();
        }

        #endregion
        #region Get infomation

        /// <summary>
        /// Walks the public fields of the FieldID enum type through reflection and reads each one's
        /// value from a new instance of that type; the values are not kept and nothing is returned.
        /// </summary>
        public void TestReflection()
        {
            FieldID f = FieldID.USER10;
            Type type = f.GetType();
            if (type.IsEnum)
            {
                System.Reflection.FieldInfo[] fInfo = type.GetFields();
                System.Collections.IEnumerator fEnum = fInfo.GetEnumerator();
                fEnum.Reset();
                while (fEnum.MoveNext())
                {
                    System.Reflection.FieldInfo strReg = fEnum.Current as System.Reflection.FieldInfo;
                    object value = strReg.GetValue(type.Assembly.CreateInstance(type.FullName));
                }
            }
        }

        /// <summary>
        /// Resolves the descriptor by its qualified name, such as "TBL_CONTACT.JOBTITLE", and reads
        /// the contact's raw value; the typed overloads below convert that value to their out
        /// parameter's type.
        /// </summary>
        object RetrieveFieldValue(Act.Framework.Contacts.Contact CurrentContact,
                                            string FieldName)
        {
            Act.Framework.Contacts.ContactFieldDescriptor fieldDesc = m_ActFramework.Contacts.GetContactFieldDescriptor(FieldName, true);
            return fieldDesc.GetValue(CurrentContact);
        }

        /// <summary>
        /// Null becomes an empty string; any other non-string value fails the cast and throws
        /// InvalidCastException into the caller's catch.
        /// </summary>
        void RetrieveFieldValue(Act.Framework.Contacts.Contact CurrentContact,
                                            string FieldName,
                                            out string OutputValue)
        {
            object propValue = RetrieveFieldValue(CurrentContact, FieldName);
            OutputValue = (propValue == null) ? string.Empty : (string)propValue;
        }

        /// <summary>
        /// Null becomes 0; otherwise the unboxing cast needs the stored object to be exactly an
        /// int.
        /// </summary>
        void RetrieveFieldValue(Act.Framework.Contacts.Contact CurrentContact,
                                            string FieldName,
                                            out int OutputValue)
        {
            object propValue = RetrieveFieldValue(CurrentContact, FieldName);
            OutputValue = (propValue == null) ? 0 : (int)propValue;
        }

        /// <summary>
        /// Null becomes default(DateTime), the same value that AddFieldValue and UpdateFieldValue
        /// treat as no value.
        /// </summary>
        void RetrieveFieldValue(Act.Framework.Contacts.Contact CurrentContact,
                                            string FieldName,
                                            out DateTime OutputValue)
        {
            object propValue = RetrieveFieldValue(CurrentContact, FieldName);
            OutputValue = (propValue == null) ? default(DateTime) : (DateTime)propValue;
        }

        /// <summary>
        /// Null becomes false; otherwise the stored value must be a boxed bool.
        /// </summary>
        void RetrieveFieldValue(Act.Framework.Contacts.Contact CurrentContact,
                                            string FieldName,
                                            out bool OutputValue)
        {
            object propValue = RetrieveFieldValue(CurrentContact, FieldName);
            OutputValue = (propValue == null) ? false : (bool)propValue;
        }

        /// <summary>
        /// Fills the whole ACT9ContactFields structure from one contact. Name, company and type
        /// come from contact properties; every other member uses the RetrieveFieldValue overload
        /// chosen by its declared type. An unknown GUID or a failed read returns false, and members
        /// filled before the failure keep their values.
        /// </summary>
        public bool GetContact(ref Guid GUID, ref ACT9ContactFields Fields)
        {
            try
            {
                Act.Framework.Contacts.Contact GetContact = GetContactReference(ref GUID);

                Fields.FULLNAME = GetContact.FullName;
                Fields.COMPANYNAME = GetContact.Company;
                Fields.TYPENUM = GetContact.ContactType.ToString();
                RetrieveFieldValue(GetContact, "TBL_CONTACT.CREATEUSERNAME", out Fields.CREATEUSERNAME);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.EDITUSERNAME", out Fields.EDITUSERNAME);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.MANAGERUSERNAME", out Fields.MANAGERUSERNAME);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.BUSINESS_LINE2", out Fields.BUSINESS_LINE2);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.BIRTHDATE", out Fields.BIRTHDATE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.HOME_LINE3", out Fields.HOME_LINE3);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.MOBILE_PHONE", out Fields.MOBILE_PHONE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.ALTERNATE_PHONE", out Fields.ALTERNATE_PHONE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.CONTACTWEBADDRESS", out Fields.CONTACTWEBADDRESS);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.SPOUSENAME", out Fields.SPOUSENAME);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.BUSINESS_PHONE", out Fields.BUSINESS_PHONE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.BUSINESS_COUNTRYNAME", out Fields.BUSINESS_COUNTRYNAME);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.DEPARTMENT", out Fields.DEPARTMENT);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.FAX_SUFFIX", out Fields.FAX_SUFFIX);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.NAMESUFFIX", out Fields.NAMESUFFIX);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.CATEGORY", out Fields.CATEGORY);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.MOBILE_SUFFIX", out Fields.MOBILE_SUFFIX);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.USER5", out Fields.USER5);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.USER3", out Fields.USER3);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.HOME_LINE1", out Fields.HOME_LINE1);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.NAMEPREFIX", out Fields.NAMEPREFIX);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.BUSINESS_LINE1", out Fields.BUSINESS_LINE1);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.HOME_CITY", out Fields.HOME_CITY);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.LASTATTEMPTDATE", out Fields.LASTATTEMPTDATE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.LASTRESULTS", out Fields.LASTRESULTS);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.LASTEMAILDATE", out Fields.LASTEMAILDATE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.LASTMEETDATE", out Fields.LASTMEETDATE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.PERSONAL_EMAIL", out Fields.PERSONAL_EMAIL);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.EDITDATE", out Fields.EDITDATE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.HOME_PHONE", out Fields.HOME_PHONE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.INSTANTMSGID", out Fields.INSTANTMSGID);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.FIRSTNAME", out Fields.FIRSTNAME);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.BUSINESS_SUFFIX", out Fields.BUSINESS_SUFFIX);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.PAGER_SUFFIX", out Fields.PAGER_SUFFIX);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.SALUTATION", out Fields.SALUTATION);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.PAGER_PHONE", out Fields.PAGER_PHONE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.LASTNAME", out Fields.LASTNAME);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.FAX_PHONE", out Fields.FAX_PHONE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.HOME_LINE2", out Fields.HOME_LINE2);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.BUSINESS_EMAIL", out Fields.BUSINESS_EMAIL);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.HOME_COUNTRYNAME", out Fields.HOME_COUNTRYNAME);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.HOME_SUFFIX", out Fields.HOME_SUFFIX);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.LASTREACHDATE", out Fields.LASTREACHDATE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.BUSINESS_STATE", out Fields.BUSINESS_STATE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.ISIMPORTED", out Fields.ISIMPORTED);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.REFERREDBY", out Fields.REFERREDBY);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.USER10", out Fields.USER10);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.USER7", out Fields.USER7);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.USER6", out Fields.USER6);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.USER4", out Fields.USER4);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.CREATEDATE", out Fields.CREATEDATE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.USER2", out Fields.USER2);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.USER1", out Fields.USER1);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.BUSINESS_CITY", out Fields.BUSINESS_CITY);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.BUSINESS_LINE3", out Fields.BUSINESS_LINE3);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.ISPRIVATE", out Fields.ISPRIVATE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.USER9", out Fields.USER9);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.USER8", out Fields.USER8);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.HOME_STATE", out Fields.HOME_STATE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.ALTERNATE_SUFFIX", out Fields.ALTERNATE_SUFFIX);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.JOBTITLE", out Fields.JOBTITLE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.LASTLETTERDATE", out Fields.LASTLETTERDATE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.HOME_POSTALCODE", out Fields.HOME_POSTALCODE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.BUSINESS_POSTALCODE", out Fields.BUSINESS_POSTALCODE);
                RetrieveFieldValue(GetContact, "TBL_CONTACT.MIDDLENAME", out Fields.MIDDLENAME);
                // ACCESS_LEVEL is read from VWT_CONTACTACCESS rather than TBL_CONTACT;
                // GetStringFieldValue reads it from the same place.
                RetrieveFieldValue(GetContact, "VWT_CONTACTACCESS.ACCESS_LEVEL", out Fields.ACCESS_LEVEL);
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                return true;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                return false;
            }
        }

        /// <summary>
        /// Makes m_ExistedContact the contact with this GUID, reusing it when it is already cached.
        /// Switching to another GUID drops the cached contact and clears the staged changes, so
        /// changes staged for one contact are lost once a call names another. An unknown GUID sets
        /// MSG_OPEN_EXISTED_CONTACT_ERROR.
        /// </summary>
        bool OpenExistedContact(ref Guid GUID)
        {
            if (m_ExistedContact != null && m_ExistedContact.ID != GUID)
            {
                m_ExistedContact = null;
            }
            if (m_ExistedContact == null)
            {
                m_ExistedContact = GetContactReference(ref GUID);
                if (m_ModifyFields.Count > 0)
                {
                    m_ModifyFields.Clear();
                }
            }
            if (m_ExistedContact != null && m_ModifyFields != null)
            {
                return true;
            }
            SetErrorMessage(ACT9MSG_ErrorCode.MSG_OPEN_EXISTED_CONTACT_ERROR);
            return false;
        }

        /// <summary>
        /// Reads one field of the cached contact as a string. The ID is cast to FieldID. Name,
        /// company and type come from contact properties, the two address IDs are built from
        /// several columns, and the picture IDs are exported to temp JPEG files whose paths are
        /// returned. Any other ID is read from the TBL_CONTACT column named after the enum member.
        /// </summary>
        public bool GetStringFieldValue(ref Guid in_GUID, UInt64 in_FieldID, out string out_FieldValue)
        {
            try
            {
                if (OpenExistedContact(ref in_GUID) == false)
                {
                    out_FieldValue = string.Empty;
                    return false;
                }

                FieldID fieldID = (FieldID)in_FieldID;
                switch (fieldID)
                {
                    case FieldID.FULLNAME:
                        out_FieldValue = m_ExistedContact.FullName;
                        break;
                    case FieldID.COMPANYNAME:
                        out_FieldValue = m_ExistedContact.Company;
                        break;
                    case FieldID.TYPENUM:
                        out_FieldValue = m_ExistedContact.ContactType.ToString();
                        break;
                    case FieldID.ACCESS_LEVEL:
                        RetrieveFieldValue(m_ExistedContact, "VWT_CONTACTACCESS.ACCESS_LEVEL", out out_FieldValue);
                        break;
                    // Builds "street;city;state;postal;country". The non-empty street lines are
                    // joined with ", ". For example, lines "A", "" and "B" with city "C", state
                    // "D", postal code "E" and country "F" give "A, B;C;D;E;F". With all street
                    // lines empty the result starts with ';'.
                    case FieldID.BUSINESS_ADDR:
                        {
                            System.Text.StringBuilder stb = new System.Text.StringBuilder();
                            bool fillGapbefore = false;
                            string getValue;
                            RetrieveFieldValue(m_ExistedContact, "TBL_CONTACT.BUSINESS_LINE1", out getValue);
                            if (getValue.Length > 0)
                            {
                                stb.Append(getValue);
                                getValue = string.Empty;
                                fillGapbefore = true;
                            }
                            RetrieveFieldValue(m_ExistedContact, "TBL_CONTACT.BUSINESS_LINE2", out getValue);
                            if (getValue.Length > 0)
                            {
                                stb.AppendFormat("{0}{1}", fillGapbefore == true ? ", " : "", getValue);
                                getValue = string.Empty;
                                fillGapbefore = true;
                            }
                            RetrieveFieldValue(m_ExistedContact, "TBL_CONTACT.BUSINESS_LINE3", out getValue);
                            if (getValue.Length > 0)
                            {
                                stb.AppendFormat("{0}{1}", fillGapbefore == true ? ", " : "", getValue);
                                getValue = string.Empty;
                            }
                            RetrieveFieldValue(m_ExistedContact, "TBL_CONTACT.BUSINESS_CITY", out getValue);
                            // City, state, postal code and country are each appended with a
                            // leading ';' even when empty, so the result splits into the five
                            // parts that AddStringFieldValue and ModifyStringFieldValue expect,
                            // unless a value itself contains ';'.
                            stb.AppendFormat(";{0}", getValue);
                            getValue = string.Empty;

                            RetrieveFieldValue(m_ExistedContact, "TBL_CONTACT.BUSINESS_STATE", out getValue);
                            stb.AppendFormat(";{0}", getValue);
                            getValue = string.Empty;

                            RetrieveFieldValue(m_ExistedContact, "TBL_CONTACT.BUSINESS_POSTALCODE", out getValue);
                            stb.AppendFormat(";{0}", getValue);
                            getValue = string.Empty;

                            RetrieveFieldValue(m_ExistedContact, "TBL_CONTACT.BUSINESS_COUNTRYNAME", out getValue);
                            stb.AppendFormat(";{0}", getValue);
                            getValue = string.Empty;

                            out_FieldValue = stb.ToString();
                        }
                        break;
                    // Same format as the business address, built from the HOME_ columns.
                    case FieldID.HOME_ADDR:
                        {
                            System.Text.StringBuilder stb = new System.Text.StringBuilder();
                            bool fillGapbefore = false;
                            string getValue;
                            RetrieveFieldValue(m_ExistedContact, "TBL_CONTACT.HOME_LINE1", out getValue);
                            if (getValue.Length > 0)
                            {
                                stb.Append(getValue);
                                getValue = string.Empty;
                                fillGapbefore = true;
                            }
                            RetrieveFieldValue(m_ExistedContact, "TBL_CONTACT.HOME_LINE2", out getValue);
                            if (getValue.Length > 0)
                            {
                                stb.AppendFormat("{0}{1}", fillGapbefore == true ? ", " : "", getValue);
                                getValue = string.Empty;
                                fillGapbefore = true;
                            }
                            RetrieveFieldValue(m_ExistedContact, "TBL_CONTACT.HOME_LINE3", out getValue);
                            if (getValue.Length > 0)
                            {
                                stb.AppendFormat("{0}{1}", fillGapbefore == true ? ", " : "", getValue);
                                getValue = string.Empty;
                            }
                            RetrieveFieldValue(m_ExistedContact, "TBL_CONTACT.HOME_CITY", out getValue);
                            stb.AppendFormat(";{0}", getValue);
                            getValue = string.Empty;

                            RetrieveFieldValue(m_ExistedContact, "TBL_CONTACT.HOME_STATE", out getValue);
                            stb.AppendFormat(";{0}", getValue);
                            getValue = string.Empty;

                            RetrieveFieldValue(m_ExistedContact, "TBL_CONTACT.HOME_POSTALCODE", out getValue);
                            stb.AppendFormat(";{0}", getValue);
                            getValue = string.Empty;

                            RetrieveFieldValue(m_ExistedContact, "TBL_CONTACT.HOME_COUNTRYNAME", out getValue);
                            stb.AppendFormat(";{0}", getValue);
                            getValue = string.Empty;

                            out_FieldValue = stb.ToString();
                        }
                        break;
                    // Exports the picture as a new JPEG in the user's temp folder and returns its
                    // path. The path is also kept so CloseExistedContact can delete the file; a
                    // second read replaces the kept path, so only the newest one is remembered. A
                    // null image gives an empty string.
                    case FieldID.CARD_FRONT:
                        {
                            System.Drawing.Image image;
                            GetImageFromPictureField(ref m_ExistedContact, ref m_DisplayName_CardFront, out image);
                            if (image != null)
                            {
                                string jpegPath = GetUniqueFilename(SpecialDirectories.Temp, m_DisplayName_CardFront);
                                image.Save(jpegPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                                // The Image is disposed right after saving; the caller receives
                                // the file path only.
                                image.Dispose();
                                out_FieldValue = jpegPath;
                                m_Get_CardFrontPath = jpegPath;
                            }
                            else
                            {
                                out_FieldValue = string.Empty;
                            }
                        }
                        break;
                    // Same as CARD_FRONT, using the card-back field and m_Get_CardBackPath.
                    case FieldID.CARD_BACK:
                        {
                            System.Drawing.Image image;
                            GetImageFromPictureField(ref m_ExistedContact, ref m_DisplayName_CardBack, out image);
                            if (image != null)
                            {
                                string jpegPath = GetUniqueFilename(SpecialDirectories.Temp, m_DisplayName_CardBack);
                                image.Save(jpegPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                                image.Dispose();
                                out_FieldValue = jpegPath;
                                m_Get_CardBackPath = jpegPath;
                            }
                            else
                            {
                                out_FieldValue = string.Empty;
                            }
                        }
                        break;
                    // Same as CARD_FRONT, using the logo field and m_Get_LogoPath.
                    case FieldID.LOGO:
                        {
                            System.Drawing.Image image;
                            GetImageFromPictureField(ref m_ExistedContact, ref m_DisplayName_Logo, out image);
                            if (image != null)
                            {
                                string jpegPath = GetUniqueFilename(SpecialDirectories.Temp, m_DisplayName_Logo);
                                image.Save(jpegPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                                image.Dispose();
                                out_FieldValue = jpegPath;
                                m_Get_LogoPath = jpegPath;
                            }
                            else
                            {
                                out_FieldValue = string.Empty;
                            }
                        }
                        break;
                    default:
                        // The column is named after the enum member, for example FieldID.JOBTITLE
                        // gives "TBL_CONTACT.JOBTITLE"; a number that names no FieldID member
                        // formats as its digits instead.
                        string fieldName = string.Format("TBL_CONTACT.{0}", fieldID.ToString());
                        RetrieveFieldValue(m_ExistedContact, fieldName, out out_FieldValue);
                        break;
                }
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                return true;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                out_FieldValue = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Reads a date from the TBL_CONTACT column named after the FieldID member of the cached
        /// contact; an empty field gives default(DateTime), and an unknown GUID or failed read
        /// gives default(DateTime) with false.
        /// </summary>
        public bool GetDateTimeFieldValue(ref Guid GUID, UInt64 defineFieldID, out DateTime FieldValue)
        {
            try
            {
                if (OpenExistedContact(ref GUID) == false)
                {
                    FieldValue = default(DateTime);
                    return false;
                }
                FieldID fieldID = (FieldID)defineFieldID;
                string fieldName = string.Format("TBL_CONTACT.{0}", fieldID.ToString());
                RetrieveFieldValue(m_ExistedContact, fieldName, out FieldValue);
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                return true;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                FieldValue = default(DateTime);
                return false;
            }
        }

        /// <summary>
        /// Reads a bool from the TBL_CONTACT column named after the FieldID member of the cached
        /// contact; an empty field gives false, as does a failure.
        /// </summary>
        public bool GetBoolFieldValue(ref Guid GUID, UInt64 defineFieldID, out bool FieldValue)
        {
            try
            {
                if (OpenExistedContact(ref GUID) == false)
                {
                    FieldValue = false;
                    return false;
                }
                FieldID fieldID = (FieldID)defineFieldID;
                string fieldName = string.Format("TBL_CONTACT.{0}", fieldID.ToString());
                RetrieveFieldValue(m_ExistedContact, fieldName, out FieldValue);
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                return true;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                FieldValue = false;
                return false;
            }
        }

        /// <summary>
        /// Ends a get or modify session. It drops the cached contact, deletes the temp JPEGs
        /// exported by GetStringFieldValue if they still exist, and discards staged changes. The
        /// kept paths are not reset, and later calls skip them once the files are gone. Picture
        /// paths staged by ModifyStringFieldValue are left for UpdateModifiedContact to clear.
        /// </summary>
        public void CloseExistedContact()
        {
            m_ExistedContact = null;
            if (m_Get_CardFrontPath.Length > 0 && System.IO.File.Exists(m_Get_CardFrontPath))
            {
                System.IO.File.Delete(m_Get_CardFrontPath);
            }
            if (m_Get_CardBackPath.Length > 0 && System.IO.File.Exists(m_Get_CardBackPath))
            {
                System.IO.File.Delete(m_Get_CardBackPath);
            }
            if (m_Get_LogoPath.Length > 0 && System.IO.File.Exists(m_Get_LogoPath))
            {
                System.IO.File.Delete(m_Get_LogoPath);
            }
            if (m_ModifyFields.Count > 0)
            {
                m_ModifyFields.Clear();
            }
        }

        #endregion

        #region Add new contact

        /// <summary>
        /// Asks the field's descriptor whether it is read-only; AddFieldValue uses this to skip
        /// such fields silently, without an error code.
        /// </summary>
        bool IsReadOnlyField(ref string FieldName)
        {
            Act.Framework.Contacts.ContactFieldDescriptor fieldDesc = m_ActFramework.Contacts.GetContactFieldDescriptor(FieldName, true);
            return fieldDesc.IsReadOnly;
        }

        /// <summary>
        /// Writes a value into the contact's field collection without saving it. Null means leave
        /// the field unset. An empty string is not null, so passing "" writes an empty value, which
        /// is how the address paths blank LINE2 and LINE3. A bool is boxed and is therefore written
        /// whether it is true or false.
        /// </summary>
        void AddFieldValue(Act.Framework.Contacts.Contact CurrentContact,
                                        string FieldName,
                                        object FieldValue)
        {
            if (FieldValue != null)
            {
                if (IsReadOnlyField(ref FieldName) == false)
                {
                    CurrentContact.Fields[FieldName, true] = FieldValue;
                }
            }
        }

        /// <summary>
        /// default(DateTime), 0001-01-01 00:00, marks no value, so that exact date is never stored
        /// through this overload.
        /// </summary>
        void AddFieldValue(Act.Framework.Contacts.Contact CurrentContact,
                                        string FieldName,
                                        DateTime FieldValue)
        {
            if (FieldValue != default(DateTime))
            {
                if (IsReadOnlyField(ref FieldName) == false)
                {
                    CurrentContact.Fields[FieldName, true] = FieldValue;
                }
            }
        }

        /// <summary>
        /// One-call alternative to the Add*FieldValue sequence: creates a contact, copies the
        /// structure's members through AddFieldValue and saves it with a single Update. Null
        /// members are skipped, as are read-only fields. It sets no picture fields, posts no
        /// ISWin32API message and does not return the new contact's ID.
        /// </summary>
        public bool AddContact(ref ACT9ContactFields Fields)
        {
            try
            {
                Act.Framework.Contacts.Contact NewContact = m_ActFramework.Contacts.CreateContact();

                NewContact.FullName = Fields.FULLNAME;
                NewContact.Company = Fields.COMPANYNAME;

                AddFieldValue(NewContact, "TBL_CONTACT.BUSINESS_LINE2", Fields.BUSINESS_LINE2);
                AddFieldValue(NewContact, "TBL_CONTACT.BIRTHDATE", Fields.BIRTHDATE);
                AddFieldValue(NewContact, "TBL_CONTACT.HOME_LINE3", Fields.HOME_LINE3);
                AddFieldValue(NewContact, "TBL_CONTACT.MOBILE_PHONE", Fields.MOBILE_PHONE);
                AddFieldValue(NewContact, "TBL_CONTACT.ALTERNATE_PHONE", Fields.ALTERNATE_PHONE);
                AddFieldValue(NewContact, "TBL_CONTACT.CONTACTWEBADDRESS", Fields.CONTACTWEBADDRESS);
                AddFieldValue(NewContact, "TBL_CONTACT.SPOUSENAME", Fields.SPOUSENAME);
                AddFieldValue(NewContact, "TBL_CONTACT.BUSINESS_PHONE", Fields.BUSINESS_PHONE);
                AddFieldValue(NewContact, "TBL_CONTACT.BUSINESS_COUNTRYNAME", Fields.BUSINESS_COUNTRYNAME);
                AddFieldValue(NewContact, "TBL_CONTACT.DEPARTMENT", Fields.DEPARTMENT);
                AddFieldValue(NewContact, "TBL_CONTACT.FAX_SUFFIX", Fields.FAX_SUFFIX);
                AddFieldValue(NewContact, "TBL_CONTACT.CATEGORY", Fields.CATEGORY);
                AddFieldValue(NewContact, "TBL_CONTACT.MOBILE_SUFFIX", Fields.MOBILE_SUFFIX);
                AddFieldValue(NewContact, "TBL_CONTACT.USER5", Fields.USER5);
                AddFieldValue(NewContact, "TBL_CONTACT.USER3", Fields.USER3);
                AddFieldValue(NewContact, "TBL_CONTACT.HOME_LINE1", Fields.HOME_LINE1);
                AddFieldValue(NewContact, "TBL_CONTACT.BUSINESS_LINE1", Fields.BUSINESS_LINE1);
                AddFieldValue(NewContact, "TBL_CONTACT.HOME_CITY", Fields.HOME_CITY);
                AddFieldValue(NewContact, "TBL_CONTACT.LASTRESULTS", Fields.LASTRESULTS);
                AddFieldValue(NewContact, "TBL_CONTACT.PERSONAL_EMAIL", Fields.PERSONAL_EMAIL);
                AddFieldValue(NewContact, "TBL_CONTACT.HOME_PHONE", Fields.HOME_PHONE);
                AddFieldValue(NewContact, "TBL_CONTACT.INSTANTMSGID", Fields.INSTANTMSGID);
                AddFieldValue(NewContact, "TBL_CONTACT.BUSINESS_SUFFIX", Fields.BUSINESS_SUFFIX);
                AddFieldValue(NewContact, "TBL_CONTACT.PAGER_SUFFIX", Fields.PAGER_SUFFIX);
                AddFieldValue(NewContact, "TBL_CONTACT.SALUTATION", Fields.SALUTATION);
                AddFieldValue(NewContact, "TBL_CONTACT.PAGER_PHONE", Fields.PAGER_PHONE);
                AddFieldValue(NewContact, "TBL_CONTACT.FAX_PHONE", Fields.FAX_PHONE);
                AddFieldValue(NewContact, "TBL_CONTACT.HOME_LINE2", Fields.HOME_LINE2);
                AddFieldValue(NewContact, "TBL_CONTACT.BUSINESS_EMAIL", Fields.BUSINESS_EMAIL);
                AddFieldValue(NewContact, "TBL_CONTACT.HOME_COUNTRYNAME", Fields.HOME_COUNTRYNAME);
                AddFieldValue(NewContact, "TBL_CONTACT.HOME_SUFFIX", Fields.HOME_SUFFIX);
                AddFieldValue(NewContact, "TBL_CONTACT.BUSINESS_STATE", Fields.BUSINESS_STATE);
                AddFieldValue(NewContact, "TBL_CONTACT.REFERREDBY", Fields.REFERREDBY);
                AddFieldValue(NewContact, "TBL_CONTACT.USER10", Fields.USER10);
                AddFieldValue(NewContact, "TBL_CONTACT.USER7", Fields.USER7);
                AddFieldValue(NewContact, "TBL_CONTACT.USER6", Fields.USER6);
                AddFieldValue(NewContact, "TBL_CONTACT.USER4", Fields.USER4);
                AddFieldValue(NewContact, "TBL_CONTACT.USER2", Fields.USER2);
                AddFieldValue(NewContact, "TBL_CONTACT.USER1", Fields.USER1);
                AddFieldValue(NewContact, "TBL_CONTACT.BUSINESS_CITY", Fields.BUSINESS_CITY);
                AddFieldValue(NewContact, "TBL_CONTACT.BUSINESS_LINE3", Fields.BUSINESS_LINE3);
                AddFieldValue(NewContact, "TBL_CONTACT.ISPRIVATE", Fields.ISPRIVATE);
                AddFieldValue(NewContact, "TBL_CONTACT.USER9", Fields.USER9);
                AddFieldValue(NewContact, "TBL_CONTACT.USER8", Fields.USER8);
                AddFieldValue(NewContact, "TBL_CONTACT.HOME_STATE", Fields.HOME_STATE);
                AddFieldValue(NewContact, "TBL_CONTACT.ALTERNATE_SUFFIX", Fields.ALTERNATE_SUFFIX);
                AddFieldValue(NewContact, "TBL_CONTACT.JOBTITLE", Fields.JOBTITLE);
                AddFieldValue(NewContact, "TBL_CONTACT.HOME_POSTALCODE", Fields.HOME_POSTALCODE);
                AddFieldValue(NewContact, "TBL_CONTACT.BUSINESS_POSTALCODE", Fields.BUSINESS_POSTALCODE);

                NewContact.Update();
                
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                return true;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                return false;
            }
        }

        /// <summary>
        /// Starts, on first use, the contact that the Add*FieldValue calls fill. The first call
        /// creates it and records its ID, and later calls reuse it until AfterAddContact clears
        /// both, so several add calls before UpdateNewContact build a single contact.
        /// </summary>
        bool BeforeAddContact()
        {
            if (m_NewContact == null)
            {
                m_NewContact = m_ActFramework.Contacts.CreateContact();
                m_NewContactGuid = m_NewContact.ID;
            }
            // Accepts the contact only while its ID still matches the one recorded at creation;
            // otherwise MSG_PREPARE_ADDING_CONTACT_ERROR is set.
            if (m_NewContact != null && m_NewContact.ID == m_NewContactGuid)
            {
                return true;
            }
            SetErrorMessage(ACT9MSG_ErrorCode.MSG_PREPARE_ADDING_CONTACT_ERROR);
            return false;
        }

        /// <summary>
        /// Sets one string field on the pending new contact, cut to the column size. The address
        /// IDs split a "street;city;state;postal;country" value into columns, the picture IDs only
        /// record an image file path, and any other ID writes the TBL_CONTACT column named after
        /// the FieldID member. A null value or any exception returns false with the exception text
        /// kept.
        /// </summary>
        public bool AddStringFieldValue(UInt64 in_FieldID, string in_FieldValue)
        {
            try
            {
                if (BeforeAddContact() == false)
                {
                    return false;
                }

                FieldID fieldID = (FieldID)in_FieldID;
                switch (fieldID)
                {
                    case FieldID.FULLNAME:
                        m_NewContact.FullName = FilterStringSize("TBL_CONTACT.FULLNAME", ref in_FieldValue);
                        break;
                    case FieldID.COMPANYNAME:
                        m_NewContact.Company = FilterStringSize("TBL_CONTACT.COMPANYNAME", ref in_FieldValue);
                        break;
                    // Splits on ';' and reads the last four parts from the end: country, postal
                    // code, state, city. With exactly five parts the first becomes LINE1. With
                    // more, every part before the city is joined with no separator; for example,
                    // "A;B;C;D;E;F" gives LINE1 "AB", city "C", state "D", postal code "E" and
                    // country "F".
                    case FieldID.BUSINESS_ADDR:
                        {
                            string [] strArray = in_FieldValue.Split(';');
                            int count = strArray.Length;
                            if (count >= 5)
                            {
                                AddFieldValue(m_NewContact, "TBL_CONTACT.BUSINESS_COUNTRYNAME", FilterStringSize("TBL_CONTACT.BUSINESS_COUNTRYNAME",ref strArray[count - 1]));
                                AddFieldValue(m_NewContact, "TBL_CONTACT.BUSINESS_POSTALCODE", FilterStringSize("TBL_CONTACT.BUSINESS_POSTALCODE", ref strArray[count - 2]));
                                AddFieldValue(m_NewContact, "TBL_CONTACT.BUSINESS_STATE", FilterStringSize("TBL_CONTACT.BUSINESS_STATE", ref strArray[count - 3]));
                                AddFieldValue(m_NewContact, "TBL_CONTACT.BUSINESS_CITY", FilterStringSize("TBL_CONTACT.BUSINESS_CITY", ref strArray[count - 4]));
                                if (count == 5)
                                {
                                    AddFieldValue(m_NewContact, "TBL_CONTACT.BUSINESS_LINE1", FilterStringSize("TBL_CONTACT.BUSINESS_LINE1", ref strArray[count - 5]));
                                }
                                else if (count > 5)
                                {
                                    System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                                    // i runs from count down to 5, so count - i runs from 0 to
                                    // count - 5, covering every part before the last four.
                                    for (int i = count; i > 4; i--)
                                    {
                                        strBuilder.Append(strArray[count - i]);
                                    }
                                    // The joined text is cut to the column size by the int
                                    // overload of FilterStringSize; for example, a 70-character
                                    // join for a 64-character column keeps the first 64.
                                    AddFieldValue(m_NewContact, "TBL_CONTACT.BUSINESS_LINE1", strBuilder.ToString(0, FilterStringSize("TBL_CONTACT.BUSINESS_LINE1", strBuilder.Length)));
                                }
                                // LINE2 and LINE3 are written as empty strings, so the whole
                                // street part is stored in LINE1; "A, B;C;D;E;F" read back from
                                // GetStringFieldValue stores "A, B" in LINE1.
                                AddFieldValue(m_NewContact, "TBL_CONTACT.BUSINESS_LINE2", "");
                                AddFieldValue(m_NewContact, "TBL_CONTACT.BUSINESS_LINE3", "");
                            }
                            else
                            {
                                // Fewer than five parts is refused before any column is written,
                                // leaving the contact's address unchanged.
                                SetErrorMessage(ACT9MSG_ErrorCode.MSG_ILLEGAL_ADDRESS_VALUE);
                                return false;
                            }
                        }
                        break;
                    // Same splitting and rules as the business address, writing the HOME_ columns.
                    case FieldID.HOME_ADDR:
                        {
                            string[] strArray = in_FieldValue.Split(';');
                            int count = strArray.Length;
                            if (count >= 5)
                            {
                                AddFieldValue(m_NewContact, "TBL_CONTACT.HOME_COUNTRYNAME", FilterStringSize("TBL_CONTACT.HOME_COUNTRYNAME", ref strArray[count - 1]));
                                AddFieldValue(m_NewContact, "TBL_CONTACT.HOME_POSTALCODE", FilterStringSize("TBL_CONTACT.HOME_POSTALCODE", ref strArray[count - 2]));
                                AddFieldValue(m_NewContact, "TBL_CONTACT.HOME_STATE", FilterStringSize("TBL_CONTACT.HOME_STATE", ref strArray[count - 3]));
                                AddFieldValue(m_NewContact, "TBL_CONTACT.HOME_CITY", FilterStringSize("TBL_CONTACT.HOME_CITY", ref strArray[count - 4]));
                                if (count == 5)
                                {
                                    AddFieldValue(m_NewContact, "TBL_CONTACT.HOME_LINE1", FilterStringSize("TBL_CONTACT.HOME_LINE1", ref strArray[count - 5]));
                                }
                                else if (count > 5)
                                {
                                    System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                                    for (int i = count; i > 4; i--)
                                    {
                                        strBuilder.Append(strArray[count - i]);
                                    }
                                    AddFieldValue(m_NewContact, "TBL_CONTACT.HOME_LINE1", strBuilder.ToString(0, FilterStringSize("TBL_CONTACT.HOME_LINE1", strBuilder.Length)));
                                }
                                AddFieldValue(m_NewContact, "TBL_CONTACT.HOME_LINE2", "");
                                AddFieldValue(m_NewContact, "TBL_CONTACT.HOME_LINE3", "");
                            }
                            else
                            {
                                SetErrorMessage(ACT9MSG_ErrorCode.MSG_ILLEGAL_ADDRESS_VALUE);
                                return false;
                            }
                        }
                        break;
                    // Only the path is recorded here; UpdateNewContact reads the image from disk
                    // later, so the file must still exist then or the picture is skipped.
                    case FieldID.CARD_FRONT:
                        m_Add_CardFrontPath = in_FieldValue;
                        break;
                    case FieldID.CARD_BACK:
                        m_Add_CardBackPath = in_FieldValue;
                        break;
                    case FieldID.LOGO:
                        m_Add_LogoPath = in_FieldValue;
                        break;
                    default:
                        // The TBL_CONTACT column named after the FieldID member receives the value
                        // cut to that column's size.
                        string fieldName = string.Format("TBL_CONTACT.{0}", fieldID.ToString());
                        AddFieldValue(m_NewContact, fieldName, FilterStringSize(fieldName, ref in_FieldValue));
                        break;
                }
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                return true;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                return false;
            }
        }

        /// <summary>
        /// Sets a date on the pending new contact through the DateTime overload of AddFieldValue,
        /// which drops default(DateTime) without an error.
        /// </summary>
        public bool AddDateTimeFieldValue(UInt64 defineFieldID, DateTime FieldValue)
        {
            try
            {
                if (BeforeAddContact() == false)
                {
                    return false;
                }

                FieldID fieldID = (FieldID)defineFieldID;
                string fieldName = string.Format("TBL_CONTACT.{0}", fieldID.ToString());
                AddFieldValue(m_NewContact, fieldName, FieldValue);
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                return true;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                return false;
            }
        }

        /// <summary>
        /// Sets a bool on the pending new contact; the value is boxed into the object overload, so
        /// false is written as well as true.
        /// </summary>
        public bool AddBoolFieldValue(UInt64 defineFieldID, bool FieldValue)
        {
            try
            {
                if (BeforeAddContact() == false)
                {
                    return false;
                }

                FieldID fieldID = (FieldID)defineFieldID;
                string fieldName = string.Format("TBL_CONTACT.{0}", fieldID.ToString());
                AddFieldValue(m_NewContact, fieldName, FieldValue);
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                return true;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                return false;
            }
        }

        /// <summary>
        /// Saves the pending new contact and then stores any recorded pictures whose files exist.
        /// Each picture is loaded with Image.FromFile, stored through SetImageToPictureField and
        /// disposed. On success it posts the ISWin32API message and returns the new ID. The
        /// recorded picture paths are cleared on every outcome.
        /// </summary>
        public bool UpdateNewContact(out Guid GUID)
        {
            try
            {
                if (m_NewContact != null && m_NewContact.ID == m_NewContactGuid)
                {
                    // GUID is set before the save so the caller receives the new ID; the catch
                    // resets it to Guid.Empty if a later step throws.
                    GUID = m_NewContact.ID;
                    // The save comes before the pictures, since SetImageToPictureField reads each
                    // picture back by fetching the contact through its ID.
                    m_NewContact.Update();
                    if (m_Add_CardFrontPath.Length > 0 && System.IO.File.Exists(m_Add_CardFrontPath))
                    {
                        Image pic = Image.FromFile(m_Add_CardFrontPath);
                        SetImageToPictureField(ref m_NewContact, ref m_DisplayName_CardFront, ref pic);
                        pic.Dispose();
                    }
                    if (m_Add_CardBackPath.Length > 0 && System.IO.File.Exists(m_Add_CardBackPath))
                    {
                        Image pic = Image.FromFile(m_Add_CardBackPath);
                        SetImageToPictureField(ref m_NewContact, ref m_DisplayName_CardBack, ref pic);
                        pic.Dispose();
                    }
                    if (m_Add_LogoPath.Length > 0 && System.IO.File.Exists(m_Add_LogoPath))
                    {
                        Image pic = Image.FromFile(m_Add_LogoPath);
                        SetImageToPictureField(ref m_NewContact, ref m_DisplayName_Logo, ref pic);
                        pic.Dispose();
                    }
                    // Cleared so pictures from this contact are not applied to the next one; each
                    // add must give its picture paths again.
                    m_Add_CardFrontPath = string.Empty;
                    m_Add_CardBackPath = string.Empty;
                    m_Add_LogoPath = string.Empty;

                    ISWin32API win32 = new ISWin32API();
                    win32.PostMessage();
                    
                    SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                    return true;
                }
                else
                {
                    // No pending contact, or its ID changed: nothing is saved and
                    // MSG_ADD_CONTACT_ERROR is reported.
                    GUID = Guid.Empty;
                    m_Add_CardFrontPath = string.Empty;
                    m_Add_CardBackPath = string.Empty;
                    m_Add_LogoPath = string.Empty;
                    SetErrorMessage(ACT9MSG_ErrorCode.MSG_ADD_CONTACT_ERROR);
                    return false;
                }
            }
            catch (Exception Error)
            {
                // The contact may already be saved at this point, since a picture step can throw
                // after Update; the caller still receives Guid.Empty.
                m_Add_CardFrontPath = string.Empty;
                m_Add_CardBackPath = string.Empty;
                m_Add_LogoPath = string.Empty;
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                GUID = Guid.Empty;
                return false;
            }
        }

        /// <summary>
        /// Ends the add session so the next Add*FieldValue call starts a new contact. Without it,
        /// further adds change the contact already saved, and another UpdateNewContact saves it
        /// again.
        /// </summary>
        public void AfterAddContact()
        {
            m_NewContactGuid = Guid.Empty;
            m_NewContact = null;
        }

        /// <summary>
        /// True from the first Add*FieldValue call until AfterAddContact, including after
        /// UpdateNewContact has saved the contact.
        /// </summary>
        public bool IsAddingNewContact()
        {
            if (m_NewContact != null && m_NewContact.ID == m_NewContactGuid)
            {
                return true;
            }
            return false;
        }

        #endregion
        #region Modify

        //if field value is null, don't add to field values
        void UpdateFieldValue(ref Act.Framework.Contacts.Contact CurrentContact,
                                        string FieldName,
                                        object FieldValue,
                                        FieldType type)
        {
            if (FieldValue == null)
            {
                return;
            }
            // For dates, the default value also counts as no value, matching the read side, where
            // an empty date comes back as default(DateTime).
            if (type == FieldType.DateTime)
            {
                if ((DateTime)FieldValue == default(DateTime))
                {
                    return;
                }
            }

            // Read-only fields are skipped silently. Each cast must match the staged object's
            // type; for example, a string staged under "BIRTHDATE" by ModifyStringFieldValue fails
            // the DateTime test above with InvalidCastException, which ends UpdateFields.
            Act.Framework.Contacts.ContactFieldDescriptor fieldDesc = m_ActFramework.Contacts.GetContactFieldDescriptor(FieldName, true);
            if (fieldDesc.IsReadOnly == false)
            {
                switch (type)
                {
                    case FieldType.Boolean:
                        fieldDesc.SetValue(CurrentContact, (bool)FieldValue);
                        break;
                    case FieldType.DateTime:
                        fieldDesc.SetValue(CurrentContact, (DateTime)FieldValue);
                        break;
                    case FieldType.Int32:
                        fieldDesc.SetValue(CurrentContact, (int)FieldValue);
                        break;
                    case FieldType.String:
                        fieldDesc.SetValue(CurrentContact, (string)FieldValue);
                        break;
                    default:
                        fieldDesc.SetValue(CurrentContact, FieldValue);
                        break;
                }
                // Each field is saved by its own Update, so a failure partway leaves the earlier
                // fields stored.
                CurrentContact.Update();
            }
        }

        /// <summary>
        /// Writes the staged changes to the cached contact in a fixed order of columns, each
        /// through UpdateFieldValue. With no cached contact it returns false with
        /// MSG_MODIFY_CONTACT_ERROR; an exception returns false with the text kept and the code set
        /// to NONE.
        /// </summary>
        bool UpdateFields()
        {
            try
            {
                if (m_ExistedContact != null)
                {
                    // Saves property changes made directly on the contact, such as FullName and
                    // Company from ModifyStringFieldValue, before the staged columns are applied.
                    m_ExistedContact.Update();

                    // A Hashtable returns null for a missing key, so fields that were never staged
                    // pass null and are skipped. Only the keys in this list are applied; a key
                    // staged under any other FieldID name stays in m_ModifyFields and is not
                    // written here.
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.BUSINESS_LINE2", m_ModifyFields["BUSINESS_LINE2"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.BIRTHDATE", m_ModifyFields["BIRTHDATE"], FieldType.DateTime);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.HOME_LINE3", m_ModifyFields["HOME_LINE3"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.MOBILE_PHONE", m_ModifyFields["MOBILE_PHONE"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.ALTERNATE_PHONE", m_ModifyFields["ALTERNATE_PHONE"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.CONTACTWEBADDRESS", m_ModifyFields["CONTACTWEBADDRESS"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.SPOUSENAME", m_ModifyFields["SPOUSENAME"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.BUSINESS_PHONE", m_ModifyFields["BUSINESS_PHONE"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.BUSINESS_COUNTRYNAME", m_ModifyFields["BUSINESS_COUNTRYNAME"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.DEPARTMENT", m_ModifyFields["DEPARTMENT"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.FAX_SUFFIX", m_ModifyFields["FAX_SUFFIX"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.CATEGORY", m_ModifyFields["CATEGORY"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.MOBILE_SUFFIX", m_ModifyFields["MOBILE_SUFFIX"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.USER5", m_ModifyFields["USER5"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.USER3", m_ModifyFields["USER3"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.HOME_LINE1", m_ModifyFields["HOME_LINE1"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.BUSINESS_LINE1", m_ModifyFields["BUSINESS_LINE1"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.HOME_CITY", m_ModifyFields["HOME_CITY"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.LASTRESULTS", m_ModifyFields["LASTRESULTS"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.PERSONAL_EMAIL", m_ModifyFields["PERSONAL_EMAIL"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.HOME_PHONE", m_ModifyFields["HOME_PHONE"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.INSTANTMSGID", m_ModifyFields["INSTANTMSGID"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.BUSINESS_SUFFIX", m_ModifyFields["BUSINESS_SUFFIX"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.PAGER_SUFFIX", m_ModifyFields["PAGER_SUFFIX"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.SALUTATION", m_ModifyFields["SALUTATION"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.PAGER_PHONE", m_ModifyFields["PAGER_PHONE"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.FAX_PHONE", m_ModifyFields["FAX_PHONE"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.HOME_LINE2", m_ModifyFields["HOME_LINE2"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.BUSINESS_EMAIL", m_ModifyFields["BUSINESS_EMAIL"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.HOME_COUNTRYNAME", m_ModifyFields["HOME_COUNTRYNAME"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.HOME_SUFFIX", m_ModifyFields["HOME_SUFFIX"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.BUSINESS_STATE", m_ModifyFields["BUSINESS_STATE"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.REFERREDBY", m_ModifyFields["REFERREDBY"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.USER10", m_ModifyFields["USER10"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.USER7", m_ModifyFields["USER7"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.USER6", m_ModifyFields["USER6"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.USER4", m_ModifyFields["USER4"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.USER2", m_ModifyFields["USER2"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.USER1", m_ModifyFields["USER1"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.BUSINESS_CITY", m_ModifyFields["BUSINESS_CITY"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.BUSINESS_LINE3", m_ModifyFields["BUSINESS_LINE3"], FieldType.String);
                    // ISPRIVATE is applied only when the record's type is ContactType.Contact.
                    if (m_ExistedContact.ContactType == ContactType.Contact)
                    {
                        UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.ISPRIVATE", m_ModifyFields["ISPRIVATE"], FieldType.Boolean);
                    }
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.USER9", m_ModifyFields["USER9"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.USER8", m_ModifyFields["USER8"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.HOME_STATE", m_ModifyFields["HOME_STATE"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.ALTERNATE_SUFFIX", m_ModifyFields["ALTERNATE_SUFFIX"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.JOBTITLE", m_ModifyFields["JOBTITLE"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.HOME_POSTALCODE", m_ModifyFields["HOME_POSTALCODE"], FieldType.String);
                    UpdateFieldValue(ref m_ExistedContact, "TBL_CONTACT.BUSINESS_POSTALCODE", m_ModifyFields["BUSINESS_POSTALCODE"], FieldType.String);
                    // Staged values stay in the table after this, so another UpdateModifiedContact
                    // for the same contact applies them again.
                    return true;
                }
                else
                {
                    SetErrorMessage(ACT9MSG_ErrorCode.MSG_MODIFY_CONTACT_ERROR);
                    return false;
                }
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                return false;
            }
        }

        /// <summary>
        /// Finds the size attribute by type name. Returns UInt16.MaxValue when the field has none,
        /// so FilterStringSize keeps the value whole.
        /// </summary>
        UInt16 GetSizeOfStringField(ref Act.Framework.Contacts.ContactFieldDescriptor field)
        {
            UInt16 returnValue = UInt16.MaxValue;
            for (int i = 0; i < field.Attributes.Count; i++)
            {
                if (field.Attributes[i].GetType().Name.Equals("StringSizeAttribute"))
                {
                    Act.Framework.MutableEntities.StringSizeAttribute stringSizeAttr = (Act.Framework.MutableEntities.StringSizeAttribute)field.Attributes[i];
                    returnValue = stringSizeAttr.Size;
                    break;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Cuts the value to the column's size; for example, a 40-character value for a field of
        /// size 32 returns its first 32 characters, and a field with no size attribute keeps the
        /// whole value. A null value throws. The caller's string is not changed.
        /// </summary>
        string FilterStringSize(string FieldName, ref string FieldValue)
        {
            Act.Framework.Contacts.ContactFieldDescriptor fieldDesc = m_ActFramework.Contacts.GetContactFieldDescriptor(FieldName, true);
            UInt16 sizeOfField = GetSizeOfStringField(ref fieldDesc);
            if (FieldValue.Length > sizeOfField)
            {
                return FieldValue.Substring(0, sizeOfField);
            }
            return FieldValue;
        }

        /// <summary>
        /// Same limit applied to a length: returns the smaller of StringLength and the column size,
        /// for use as the count in StringBuilder.ToString(0, n).
        /// </summary>
        int FilterStringSize(string FieldName, int StringLength)
        {
            Act.Framework.Contacts.ContactFieldDescriptor fieldDesc = m_ActFramework.Contacts.GetContactFieldDescriptor(FieldName, true);
            UInt16 sizeOfField = GetSizeOfStringField(ref fieldDesc);
            if (StringLength > sizeOfField)
            {
                return sizeOfField;
            }
            return StringLength;
        }

        /// <summary>
        /// Stages one string change for the cached contact, cut to the column size. Name and
        /// company go straight onto the contact object; address, plain field and picture values are
        /// held until UpdateModifiedContact. Opening a contact with a different GUID discards what
        /// was staged for the previous one.
        /// </summary>
        public bool ModifyStringFieldValue(ref Guid in_GUID, UInt64 in_FieldID, string in_FieldValue)
        {
            try
            {
                if (OpenExistedContact(ref in_GUID) == false)
                {
                    return false;
                }

                FieldID fieldID = (FieldID)in_FieldID;
                switch (fieldID)
                {
                    case FieldID.FULLNAME:
                        // Set directly on the cached contact object rather than in m_ModifyFields,
                        // and saved by the first Update in UpdateFields.
                        m_ExistedContact.FullName = FilterStringSize("TBL_CONTACT.FULLNAME", ref in_FieldValue);
                        break;
                    case FieldID.COMPANYNAME:
                        m_ExistedContact.Company = FilterStringSize("TBL_CONTACT.COMPANYNAME", ref in_FieldValue);
                        break;
                    case FieldID.BUSINESS_ADDR:
                        {
                            string[] strArray = in_FieldValue.Split(';');
                            int count = strArray.Length;
                            // Only exactly five parts are accepted here, unlike
                            // AddStringFieldValue, so the street part must be a single piece; four
                            // or six parts give MSG_ILLEGAL_ADDRESS_VALUE.
                            if (count == 5)
                            {
                                // Staged under the bare column names that UpdateFields looks up;
                                // LINE2 and LINE3 are staged as empty strings so the save blanks
                                // them.
                                m_ModifyFields["BUSINESS_COUNTRYNAME"] = FilterStringSize("TBL_CONTACT.BUSINESS_COUNTRYNAME", ref strArray[count - 1]);
                                m_ModifyFields["BUSINESS_POSTALCODE"] = FilterStringSize("TBL_CONTACT.BUSINESS_POSTALCODE", ref strArray[count - 2]);
                                m_ModifyFields["BUSINESS_STATE"] = FilterStringSize("TBL_CONTACT.BUSINESS_STATE", ref strArray[count - 3]);
                                m_ModifyFields["BUSINESS_CITY"] = FilterStringSize("TBL_CONTACT.BUSINESS_CITY", ref strArray[count - 4]);
                                if (count == 5)
                                {
                                    m_ModifyFields["BUSINESS_LINE1"] = FilterStringSize("TBL_CONTACT.BUSINESS_LINE1", ref strArray[count - 5]);
                                }
                                else if (count > 5)
                                {
                                    System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                                    for (int i = count; i > 4; i--)
                                    {
                                        strBuilder.Append(strArray[count - i]);
                                    }
                                    m_ModifyFields["BUSINESS_LINE1"] = strBuilder.ToString(0, FilterStringSize("TBL_CONTACT.BUSINESS_LINE1", strBuilder.Length));
                                }
                                m_ModifyFields["BUSINESS_LINE2"] = "";
                                m_ModifyFields["BUSINESS_LINE3"] = "";
                            }
                            else
                            {
                                SetErrorMessage(ACT9MSG_ErrorCode.MSG_ILLEGAL_ADDRESS_VALUE);
                                return false;
                            }
                        }
                        break;
                    case FieldID.HOME_ADDR:
                        {
                            // Same five-part rule and staging as the business address, under the
                            // HOME_ keys.
                            string[] strArray = in_FieldValue.Split(';');
                            int count = strArray.Length;
                            if (count == 5)
                            {
                                m_ModifyFields["HOME_COUNTRYNAME"] = FilterStringSize("TBL_CONTACT.HOME_COUNTRYNAME", ref strArray[count - 1]);
                                m_ModifyFields["HOME_POSTALCODE"] = FilterStringSize("TBL_CONTACT.HOME_POSTALCODE", ref strArray[count - 2]);
                                m_ModifyFields["HOME_STATE"] = FilterStringSize("TBL_CONTACT.HOME_STATE", ref strArray[count - 3]);
                                m_ModifyFields["HOME_CITY"] = FilterStringSize("TBL_CONTACT.HOME_CITY", ref strArray[count - 4]);
                                if (count == 5)
                                {
                                    m_ModifyFields["HOME_LINE1"] = FilterStringSize("TBL_CONTACT.HOME_LINE1", ref strArray[count - 5]);
                                }
                                else if (count > 5)
                                {
                                    System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                                    for (int i = count; i > 4; i--)
                                    {
                                        strBuilder.Append(strArray[count - i]);
                                    }
                                    m_ModifyFields["HOME_LINE1"] = strBuilder.ToString(0, FilterStringSize("TBL_CONTACT.HOME_LINE1", strBuilder.Length));
                                }
                                m_ModifyFields["HOME_LINE2"] = "";
                                m_ModifyFields["HOME_LINE3"] = "";
                            }
                            else
                            {
                                SetErrorMessage(ACT9MSG_ErrorCode.MSG_ILLEGAL_ADDRESS_VALUE);
                                return false;
                            }
                        }
                        break;
                    // Only the path is staged; UpdateModifiedContact loads the image from disk, so
                    // the file must still exist then.
                    case FieldID.CARD_FRONT:
                        m_Modify_CardFrontPath = in_FieldValue;
                        break;
                    case FieldID.CARD_BACK:
                        m_Modify_CardBackPath = in_FieldValue;
                        break;
                    case FieldID.LOGO:
                        m_Modify_LogoPath = in_FieldValue;
                        break;
                    default:
                        // Staged under the bare enum name, the form of key UpdateFields reads,
                        // while the size lookup uses the "TBL_CONTACT." form of the same name.
                        string tmpFieldName = fieldID.ToString();
                        string fieldName = string.Format("TBL_CONTACT.{0}", tmpFieldName);
                        m_ModifyFields[tmpFieldName] = FilterStringSize(fieldName, ref in_FieldValue);
                        break;
                }
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                return true;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                return false;
            }
        }

        /// <summary>
        /// Stages a date under the FieldID member's name; default(DateTime) is stored in the table
        /// but UpdateFieldValue skips it when the changes are written.
        /// </summary>
        public bool ModifyDateTimeFieldValue(ref Guid GUID, UInt64 defineFieldID, DateTime FieldValue)
        {
            try
            {
                if (OpenExistedContact(ref GUID) == false)
                {
                    return false;
                }
                FieldID fieldID = (FieldID)defineFieldID;
                m_ModifyFields[fieldID.ToString()] = FieldValue;
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                return true;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                return false;
            }
        }

        /// <summary>
        /// Stages a bool under the FieldID member's name; UpdateFields writes only the ISPRIVATE
        /// key with FieldType.Boolean.
        /// </summary>
        public bool ModifyBoolFieldValue(ref Guid GUID, UInt64 defineFieldID, bool FieldValue)
        {
            try
            {
                if (OpenExistedContact(ref GUID) == false)
                {
                    return false;
                }
                FieldID fieldID = (FieldID)defineFieldID;
                m_ModifyFields[fieldID.ToString()] = FieldValue;
                SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                return true;
            }
            catch (Exception Error)
            {
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                return false;
            }
        }

        /// <summary>
        /// Writes the staged changes and pictures for the cached contact. The GUID must match the
        /// contact opened by an earlier Get* or Modify* call. Field changes are applied before
        /// pictures. Pictures are stored even when UpdateFields returns false, and the staged
        /// picture paths are cleared.
        /// </summary>
        public bool UpdateModifiedContact(ref Guid GUID)
        {
            try
            {
                // A GUID other than the cached contact's fails here without writing anything; the
                // staged changes remain in place.
                if (m_ExistedContact == null || m_ExistedContact.ID != GUID)
                {
                    SetErrorMessage(ACT9MSG_ErrorCode.MSG_MODIFY_CONTACT_ERROR);
                    return false;
                }

                bool bResult = UpdateFields();

                // Each picture is loaded from disk, stored through SetImageToPictureField, which
                // saves the contact and reads the picture back, and then disposed.
                if (m_Modify_CardFrontPath.Length > 0 && System.IO.File.Exists(m_Modify_CardFrontPath))
                {
                    Image pic = Image.FromFile(m_Modify_CardFrontPath);
                    SetImageToPictureField(ref m_ExistedContact, ref m_DisplayName_CardFront, ref pic);
                    pic.Dispose();
                }
                if (m_Modify_CardBackPath.Length > 0 && System.IO.File.Exists(m_Modify_CardBackPath))
                {
                    Image pic = Image.FromFile(m_Modify_CardBackPath);
                    SetImageToPictureField(ref m_ExistedContact, ref m_DisplayName_CardBack, ref pic);
                    pic.Dispose();
                }
                if (m_Modify_LogoPath.Length > 0 && System.IO.File.Exists(m_Modify_LogoPath))
                {
                    Image pic = Image.FromFile(m_Modify_LogoPath);
                    SetImageToPictureField(ref m_ExistedContact, ref m_DisplayName_Logo, ref pic);
                    pic.Dispose();
                }
                m_Modify_CardFrontPath = string.Empty;
                m_Modify_CardBackPath = string.Empty;
                m_Modify_LogoPath = string.Empty;

                // A failed UpdateFields turns into MSG_MODIFY_CONTACT_ERROR here, and the
                // exception text stored by UpdateFields remains in m_ErrorMessage.
                if (bResult == false)
                {
                    SetErrorMessage(ACT9MSG_ErrorCode.MSG_MODIFY_CONTACT_ERROR);
                }
                else
                {
                    SetErrorMessage(ACT9MSG_ErrorCode.NONE);
                }

                // Posted after the save whether UpdateFields succeeded or not, as after deletes
                // and adds.
                ISWin32API win32 = new ISWin32API();
                win32.PostMessage();
                return bResult;
            }
            catch (Exception Error)
            {
                // A picture step threw: the staged paths are dropped, the text is kept and the
                // code is set to NONE, but field changes already written stay saved.
                m_Modify_CardFrontPath = string.Empty;
                m_Modify_CardBackPath = string.Empty;
                m_Modify_LogoPath = string.Empty;
                m_ErrorMessage = Error.Message;
                m_ErrorCode = ACT9MSG_ErrorCode.NONE;
                return false;
            }
        }

        #endregion

        #endregion
    }
}
