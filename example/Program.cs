// The start: does the part of the card-scanning program that loads the add-in, which is not
// available here. It adds one scanned card as a contact and lists the database's contacts.
using System;
using ACT12Addin;

class Program
{
    /// <summary>
    /// Returns 2 when there are too few arguments and 1 when LogOn fails; once logged on it returns
    /// 0 even if later calls fail, since Check only prints those failures.
    /// </summary>
    static int Main(string[] args)
    {
        // Six arguments are needed; the seventh, the card-front image, is optional and adds a
        // fourth field only when present.
        if (args.Length < 6)
        {
            Console.Error.WriteLine("usage: PAD-file user password \"full name\" company \"line;city;state;postal code;country\" [card-front image]");
            return 2;
        }
        // A COM host sees only the interface.
        WorldCard_Interface addin = new WorldCard();
        // Only a failed LogOn ends the run; a failed Initialize is printed and the run goes on.
        if (Check(addin, "LogOn", addin.LogOn(args[0], args[1], args[2])) == false)
        {
            return 1;
        }
        Console.WriteLine("Logged on to {0} as {1}", args[0], args[1]);
        if (Check(addin, "Initialize", addin.Initialize(args[0])))
        {
            Console.WriteLine("Initialized");
        }

        // Each field is given before UpdateNewContact, and the address goes in as one string in
        // the usage's form, for example "1 Main St;Springfield;IL;62701;USA".
        Check(addin, "AddStringFieldValue FULLNAME", addin.AddStringFieldValue((ulong)FieldID.FULLNAME, args[3]));
        Check(addin, "AddStringFieldValue COMPANYNAME", addin.AddStringFieldValue((ulong)FieldID.COMPANYNAME, args[4]));
        Check(addin, "AddStringFieldValue BUSINESS_ADDR", addin.AddStringFieldValue((ulong)FieldID.BUSINESS_ADDR, args[5]));
        if (args.Length > 6)
        {
            Check(addin, "AddStringFieldValue CARD_FRONT", addin.AddStringFieldValue((ulong)FieldID.CARD_FRONT, args[6]));
        }
        Guid added;
        if (Check(addin, "UpdateNewContact", addin.UpdateNewContact(out added)))
        {
            Console.WriteLine("Added contact {0}", added);
        }
        // Called whether or not UpdateNewContact succeeded.
        addin.AfterAddContact();

        int count = 0;
        // If this call fails, count stays 0, so the heading says 0 and the loop below does not
        // run.
        Check(addin, "GetContactListCount", addin.GetContactListCount(ref count));
        Console.WriteLine("{0} contact(s):", count);
        // GetContactGuid is called only between this call and AfterGetContactGuid, and
        // AfterGetContactGuid runs only when this call succeeded.
        if (Check(addin, "BeforeGetContactGuid", addin.BeforeGetContactGuid()))
        {
            for (int i = 0; i < count; i++)
            {
                Guid id = Guid.Empty;
                string name, company, address;
                // The && chain stops at the first failed call, so Check prints only that call and
                // the row is skipped.
                if (Check(addin, "GetContactGuid", addin.GetContactGuid(i, ref id))
                    && Check(addin, "GetStringFieldValue FULLNAME", addin.GetStringFieldValue(ref id, (ulong)FieldID.FULLNAME, out name))
                    && Check(addin, "GetStringFieldValue COMPANYNAME", addin.GetStringFieldValue(ref id, (ulong)FieldID.COMPANYNAME, out company))
                    && Check(addin, "GetStringFieldValue BUSINESS_ADDR", addin.GetStringFieldValue(ref id, (ulong)FieldID.BUSINESS_ADDR, out address)))
                {
                    // A "+ " prefix marks the row whose GUID equals the one UpdateNewContact gave
                    // out.
                    Console.WriteLine("{0}{1} | {2} | {3} | {4}", id == added ? "+ " : "  ", id, name, company, address);
                }
                // Runs for every index, including those whose reads failed.
                addin.CloseExistedContact();
            }
            addin.AfterGetContactGuid();
        }
        addin.LogOff();
        return 0;
    }

    /// <summary>Prints the add-in's error code and message when the call failed.</summary>
    static bool Check(WorldCard_Interface addin, string call, bool result)
    {
        if (result)
        {
            return true;
        }
        int code = 0;
        string message;
        addin.GetErrorCode(ref code);
        addin.GetErrorMessage(out message);
        // The cast prints the code's enum name, for example 11 prints MSG_ILLEGAL_ADDRESS_VALUE,
        // while a code outside the enum prints as its number.
        Console.WriteLine("{0}: failed, error code {1} ({2}): {3}", call, code, (ACT9MSG_ErrorCode)code, message);
        return false;
    }
}
