/*
 * Represents a house location as a Street enum value plus a house number, with value equality,
 * hashing and ordering. Equals, GetHashCode and the == operator all look only at Street and
 * Number, so two separate instances for the same house compare equal and hash alike. CompareTo
 * sorts by street first and then by number.
 */
using System;
using Lanmevia;

[Serializable]
public class Address:IComparable
{
    public Street Street = Street.Aspen_Street;
    public int Number = 1;
    public Address(int nr, Street str)
    {
        Number = nr;
        Street = str;
    }

    public Address()
    {
    }

    public override string ToString()
    {
        return Number + " " + Street.Description();
    }
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        if (ReferenceEquals(this, obj))
        {
            return true;
        }
        
        Address addr = obj as Address;
        return addr.Street == this.Street &&
               addr.Number == this.Number;
    }

    public override int GetHashCode()
    {
        var hashCode = 1936779470;
        // Both fields are folded in with the multiply-and-add pattern, so addresses that are equal
        // under Equals give the same hash.
        hashCode = hashCode * -1521134295 + Street.GetHashCode();
        hashCode = hashCode * -1521134295 + Number.GetHashCode();
        return hashCode;
    }

    public int CompareTo(object obj)
    {
        if (obj == null)
        {
            return 1;
        }
        Address addr = obj as Address;
        if (addr != null)
        {
            // Street decides the order and the number only breaks ties. For example, 3
            // Aspen_Street against 10 Aspen_Street compares 3 with 10 and gives a negative result.
            if (this.Street.CompareTo(addr.Street) == 0)
            {
                return Number.CompareTo(addr.Number);
            }
            else
            {
                return Street.CompareTo(addr.Street);
            }
        }
        throw new ArgumentException("Object is not of type Address");
    }

    public static bool operator ==(Address a1, Address a2)
    {
        if (object.ReferenceEquals(a1, a2))
        {
            return true;
        }

        // The cast to object makes this a reference null check, so it does not call this operator
        // again.
        if ((object)a1 == null)
        {
            return false;
        }

        if ((object)a2 == null)
        {
            return false;
        }

        return a1.Equals(a2);
    }

    public static bool operator !=(Address a1, Address a2)
    {
        return !(a1 == a2);
    }
}
