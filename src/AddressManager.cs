/*
 * Turns dialogue database variables into Mail objects and parses address identifiers into Address
 * objects. It takes each variable whose name contains "Addresses", reads its Lua value as a
 * comma-separated list of mail type ids, and makes one Mail per id. Both GetAddressesArticy and
 * StringToAddress split a name on '_' and '.', take the last part as the house number, and use
 * BuildStreetName to join the middle parts into the name of a Street enum member. Every generated
 * mail takes the next value of the shared static counter as its GUID.
 */
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using static PixelCrushers.DialogueSystem.SymbolExtensions;
using Lanmevia;

public class AddressManager : MonoBehaviour
{
    /// <summary>
    /// The counter starts at int.MinValue and is incremented after each mail takes its value.
    /// Because it is static, the ids keep rising across calls and across instances.
    /// </summary>
    public static int lastMailGeneratedID = int.MinValue;
    
    public DialogueDatabase Database
    {
        get { return DialogueManager.masterDatabase; }
    }

    /// <summary>
    /// Generate a List of all Addresses
    /// </summary>
    /// <returns>All addresses</returns>
    public List<Mail> GetAddressesArticy()
    {
        List<Mail> temp = new List<Mail>();
        char[] delimiterChars = { '_', '.' };

        foreach (var v in Database.variables)
        {
            string name = v.Name;
            if (name.Contains("Addresses"))
            {
                string streetName;
                int streetNumber = 0;
                string mailID = "0";
                mailID = DialogueLua.GetVariable(name).AsString;

                // A value of "0" means the address has no mail, so the variable is skipped.
                if (!mailID.Equals("0"))
                {

                    // For example, "Addresses.Aspen_Street_12" splits into
                    // ["Addresses","Aspen","Street","12"], and the last part, 12, becomes the
                    // number.
                    string[] words = name.Split(delimiterChars);
                    int.TryParse(words[words.Length - 1], out streetNumber);

                    // TryParse leaves 0 when it fails, so both a non-numeric last part and a
                    // literal 0 are rejected here.
                    if (streetNumber == 0) { Debug.LogError("StreetNumber is incorrect, Address may be wrong or is given in the wrong order"); continue; }

                    streetName = BuildStreetName(1, words);
                    // Enum.Parse throws if the joined name is not a member of Street.
                    Street Street = (Street)System.Enum.Parse(typeof(Street), streetName);
                    // For example, the value "2,5" gives two mails for the same address, with
                    // MailType values 2 and 5.
                    string[] ids = mailID.Split(',');
                    for (int j = 0; j < ids.Length; j++)
                    {
                        int Convertedid;
                        if (int.TryParse(ids[j], out Convertedid))
                        {
                            // The id is cast to MailType without a range check. Because the id
                            // argument is left at 0, non-package mails get BagID 0 and packages
                            // get BagID -1.
                            Mail CurrentMail = new Mail(new Address(streetNumber, Street), (Mail.MailType)Convertedid);
                            CurrentMail.GUID = lastMailGeneratedID;
                            lastMailGeneratedID++;
                            
                            temp.Add(CurrentMail);
                        }
                        else
                        {
                            Debug.LogError("Failed to parse string to int: " + ids[j]);
                        }
                        
                    }

                }

            }
        }

        // Sorts by street enum value and then by house number, which is the same order
        // Mail.CompareTo uses.
        temp = temp.OrderBy(x => x.Address.Street).ThenBy(x => x.Address.Number).ToList();

        return temp;
    }

	/// <summary>
	/// Recursive function for generateAddresses to combine street name parts.
	/// </summary>
	/// <returns>Combined street name</returns>
	/// <param name="startIndex">Start index.</param>
	/// <param name="addressParts">Address name split into individual terms.</param>
	/// <param name="currentString">Currently used street name.</param>
    private static string BuildStreetName(int StartIndex, string[] AddressParts, string CurrentString = "")
    {
        // Takes the part at StartIndex and appends "_" plus the rest, stopping at index Length-2,
        // so the first and last parts are left out. For ["Addresses","Aspen","Street","12"], index
        // 1 gives "Aspen", index 2 stops the recursion with "Street", and the result is
        // "Aspen_Street".
        CurrentString = AddressParts[StartIndex];

        if (StartIndex >= AddressParts.Length - 2)
        {
            return CurrentString;
        }

        return (CurrentString + "_" + BuildStreetName(StartIndex + 1, AddressParts, CurrentString));
    }

    /// <summary>
    /// Generate an Address object from its identifier.
    /// </summary>
    public static Address StringToAddress(string AddressName)
    {
        // Returns null for a null or empty name and for a missing or zero house number.
        if (string.IsNullOrEmpty(AddressName)) { return null; }

        char[] delimiterChars = { '_', '.' };
        int StreetNumber = 0;
        string[] words = AddressName.Split(delimiterChars);
        int.TryParse(words[(words.Length - 1)], out StreetNumber);
        if (StreetNumber == 0) { Debug.LogError("StreetNumber is incorrect, Address may be wrong or is given in the wrong order"); return null; }

        string StreetName = BuildStreetName(1, words);
        Street Street = (Street)System.Enum.Parse(typeof(Street), StreetName);

        Address NewAddress = new Address(StreetNumber, Street);
        return NewAddress;
    }
}
