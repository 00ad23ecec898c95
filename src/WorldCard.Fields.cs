using System;
using Act.Framework.Database;

namespace ACT12Addin
{
    public partial class WorldCard
    {
        /// <summary>
        /// Finds the contact field with this display name and data type, or null when there is
        /// none. exceptionOccurs tells the caller whether to retry.
        /// </summary>
        Act.Framework.Contacts.ContactFieldDescriptor GetCustomFieldDescriptorinACTDatabase(ref string in_DisplayName, FieldDataType in_FieldDataType, ref bool exceptionOccurs)
        {
            try
            {
                exceptionOccurs = false;
                foreach (Act.Framework.Contacts.ContactFieldDescriptor field in m_ActFramework.Contacts.GetContactFieldDescriptors())
                {
                    if (field.DisplayName == in_DisplayName && field.FieldDataType == in_FieldDataType)
                    {
                        return field;
                    }
                }
                return null;
            }
            catch (Exception Error)
            {
                logUtil.WriteLine("exception when GetCustomFieldDescriptorinACTDatabase: " + Error.Message);
                exceptionOccurs = true;
                return null;
            }
        }
    }
}
