/*
 * Declares the dual COM interface the add-in is called through, plus an empty source interface for
 * events. Most calls return a bool for success; on false, GetErrorCode and GetErrorMessage
 * describe the failure, which is how Program's Check reads them. Field IDs are UInt64 values
 * holding FieldID ordinals.
 */
using System;
using System.Runtime.InteropServices;

namespace ACT12Addin
{
    /// <summary>The COM interface through which the loading program calls WorldCard.</summary>
    [Guid("F10643A2-C009-4269-99BA-4BD5F5774965")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface WorldCard_Interface
    {
        /// <summary>
        /// When this fails, Program ends without calling LogOff; otherwise LogOff is its last call.
        /// </summary>
        bool LogOn(string in_XmlPADFile, string in_UserName, string in_Password);
        void LogOff();
        bool Initialize(string in_XmlPADFile);
        bool GetMD5Hash(out string out_Result, ref int in_Length);
        bool GetContactListCount(ref int out_Count);
        /// <summary>
        /// Program brackets GetContactGuid, called with each index from 0 to the count less one,
        /// between this and AfterGetContactGuid.
        /// </summary>
        bool BeforeGetContactGuid();
        bool GetContactGuid(int in_Index, ref Guid out_GUID);
        void AfterGetContactGuid();
        void GetErrorMessage(out string out_ErrorMessage);
        void GetErrorCode(ref int out_ErrorCode);
        bool DeleteContact(ref Guid in_GUID);
        bool GetContact(ref Guid GUID, ref ACT9ContactFields Fields);
        bool GetStringFieldValue(ref Guid in_GUID, UInt64 in_FieldID, out string out_FieldValue);
        bool GetDateTimeFieldValue(ref Guid GUID, UInt64 defineFieldID, out DateTime FieldValue);
        bool GetBoolFieldValue(ref Guid GUID, UInt64 defineFieldID, out bool FieldValue);
        void CloseExistedContact();
        bool AddContact(ref ACT9ContactFields Fields);
        /// <summary>
        /// In Program, several of these calls come before one UpdateNewContact, whose out GUID
        /// names the new contact.
        /// </summary>
        bool AddStringFieldValue(UInt64 in_FieldID, string in_FieldValue);
        bool AddDateTimeFieldValue(UInt64 defineFieldID, DateTime FieldValue);
        bool AddBoolFieldValue(UInt64 defineFieldID, bool FieldValue);
        bool UpdateNewContact(out Guid GUID);
        void AfterAddContact();
        bool IsAddingNewContact();
        bool ModifyStringFieldValue(ref Guid in_GUID, UInt64 in_FieldID, string in_FieldValue);
        bool ModifyDateTimeFieldValue(ref Guid GUID, UInt64 defineFieldID, DateTime FieldValue);
        bool ModifyBoolFieldValue(ref Guid GUID, UInt64 defineFieldID, bool FieldValue);
        bool UpdateModifiedContact(ref Guid GUID);
    }

    /// <summary>The event interface that WorldCard names as its COM source; it raises no event.</summary>
    [Guid("44443B4A-2017-4A4B-BEA5-554C486564A2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface WorldCard_Events
    {
    }
}
